// Stand-in for Epic Online Services' logging (Epic.OnlineServices.Logging): the stand-in's own messages go to the
// callback set, at or under the level set.
using UnityEngine;

namespace Epic.OnlineServices.Logging
{
    /// <summary>
    /// One level and one callback serve every category. Write passes a message on only when its
    /// level is neither Off nor above the level set, and a reset restores Info with no callback.
    /// </summary>
    public enum LogCategory
    {
        AllCategories
    }

    public enum LogLevel
    {
        Off,
        Fatal,
        Error,
        Warning,
        Info,
        Verbose,
        VeryVerbose
    }

    public struct LogMessage
    {
        public Utf8String Category { get; set; }

        public Utf8String Message { get; set; }

        public LogLevel Level { get; set; }
    }

    public delegate void LogMessageFunc(ref LogMessage message);

    public static class LoggingInterface
    {
        static LogLevel level;
        static LogMessageFunc callback;

        static LoggingInterface()
        {
            EngineLoop.ResetHooks.Add(() =>
            {
                level = LogLevel.Info;
                callback = null;
            });
            level = LogLevel.Info;
        }

        public static Result SetLogLevel(LogCategory logCategory, LogLevel logLevel)
        {
            level = logLevel;
            return Result.Success;
        }

        public static Result SetCallback(LogMessageFunc callback)
        {
            LoggingInterface.callback = callback;
            return Result.Success;
        }

        internal static void Write(LogLevel messageLevel, string category, string text)
        {
            if (callback == null || messageLevel == LogLevel.Off || messageLevel > level) return;
            var message = new LogMessage { Category = category, Message = text, Level = messageLevel };
            callback(ref message);
        }
    }
}
