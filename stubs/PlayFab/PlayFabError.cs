// Stand-in for the PlayFab SDK's PlayFabError and PlayFabErrorCode: what the stand-in server answers on a refused call.
namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        Unknown,
        NotAuthenticated,
        InvalidParams,
        AccountNotFound,
        StatisticVersionInvalid
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        public override string ToString() => Error + ": " + ErrorMessage;
    }
}
