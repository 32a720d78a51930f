// Stand-in for Epic Online Services' sign-in (Epic.OnlineServices.Auth): the machine's one Epic account signs in; the
// answer comes on the platform's next Tick.
using Epic.OnlineServices.Logging;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.Auth
{
    public enum LoginCredentialType
    {
        ExchangeCode,
        AccountPortal
    }

    public struct Credentials
    {
        public Utf8String Id { get; set; }

        public Utf8String Token { get; set; }

        public LoginCredentialType Type { get; set; }
    }

    public struct LoginOptions
    {
        public Credentials? Credentials { get; set; }
    }

    public struct LoginCallbackInfo : ICallbackInfo
    {
        public Result ResultCode { get; set; }

        public object ClientData { get; set; }

        public EpicAccountId LocalUserId { get; set; }

        public Result? GetResultCode() => ResultCode;
    }

    public delegate void OnLoginCallback(ref LoginCallbackInfo data);

    public sealed class AuthInterface
    {
        readonly PlatformInterface platform;

        internal AuthInterface(PlatformInterface platform)
        {
            this.platform = platform;
        }

        // The account signed in on this platform, or null.
        internal EpicAccountId LoggedIn { get; private set; }

        // The account portal signs the user in; an exchange code must be given (the launcher passes one).
        public void Login(ref LoginOptions options, object clientData, OnLoginCallback completionDelegate)
        {
            var credentials = options.Credentials;
            Result result = Result.Success;
            if (credentials == null ||
                credentials.Value.Type == LoginCredentialType.ExchangeCode && string.IsNullOrEmpty(credentials.Value.Token))
                result = Result.InvalidParameters;
            platform.Answer(() =>
            {
                var info = new LoginCallbackInfo { ResultCode = result, ClientData = clientData };
                if (result == Result.Success)
                {
                    LoggedIn = new EpicAccountId(EpicAccount.Id);
                    info.LocalUserId = LoggedIn;
                    LoggingInterface.Write(LogLevel.Info, "LogEOSAuth", "Login succeeded");
                }
                else
                {
                    LoggingInterface.Write(LogLevel.Warning, "LogEOSAuth", "Login failed: " + result);
                }
                completionDelegate?.Invoke(ref info);
            });
        }
    }
}
