// Stand-in for Epic Online Services' core types (Epic.OnlineServices): results, strings and account ids. No EOS SDK here.
namespace Epic.OnlineServices
{
    public enum Result
    {
        /// <summary>
        /// Only Success keeps the EOS SDK's number; the SDK numbers the other results differently.
        /// </summary>
        Success = 0,
        InvalidParameters,
        InvalidUser,
        NotFound,
        AlreadyConfigured,
        NotConfigured,
        OperationWillRetry
    }

    public static class Common
    {
        // False only for a result that says the SDK is still trying and will call back again.
        public static bool IsOperationComplete(Result result) => result != Result.OperationWillRetry;
    }

    public interface ICallbackInfo
    {
        object ClientData { get; }

        Result? GetResultCode();
    }

    // The SDK's string type: converts to and from string.
    public sealed class Utf8String
    {
        readonly string value;

        Utf8String(string value)
        {
            this.value = value;
        }

        public static implicit operator Utf8String(string value) => value == null ? null : new Utf8String(value);

        public static implicit operator string(Utf8String value) => value?.value;

        public override string ToString() => value;
    }

    public sealed class EpicAccountId
    {
        readonly string id;

        internal EpicAccountId(string id)
        {
            this.id = id;
        }

        internal bool Is(EpicAccountId other) => other != null && other.id == id;

        public override string ToString() => id;
    }

    // The one Epic account that signs in on this machine.
    internal static class EpicAccount
    {
        internal const string Id = "0000000000000000000000000000e01c";
        internal const string DisplayName = "Player";
    }
}
