// Stand-in for Epic Online Services' user info (Epic.OnlineServices.UserInfo): the signed-in account's own name, which a
// copy finds once a query for it has been answered.
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.UserInfo
{
    public struct QueryUserInfoOptions
    {
        public EpicAccountId LocalUserId { get; set; }

        public EpicAccountId TargetUserId { get; set; }
    }

    public struct CopyUserInfoOptions
    {
        public EpicAccountId LocalUserId { get; set; }

        public EpicAccountId TargetUserId { get; set; }
    }

    public struct QueryUserInfoCallbackInfo : ICallbackInfo
    {
        public Result ResultCode { get; set; }

        public object ClientData { get; set; }

        public EpicAccountId LocalUserId { get; set; }

        public EpicAccountId TargetUserId { get; set; }

        public Result? GetResultCode() => ResultCode;
    }

    public delegate void OnQueryUserInfoCallback(ref QueryUserInfoCallbackInfo data);

    public struct UserInfoData
    {
        public EpicAccountId UserId { get; set; }

        public Utf8String DisplayName { get; set; }

        public Utf8String DisplayNameSanitized { get; set; }
    }

    public sealed class UserInfoInterface
    {
        readonly PlatformInterface platform;
        EpicAccountId queried;

        internal UserInfoInterface(PlatformInterface platform)
        {
            this.platform = platform;
        }

        public void QueryUserInfo(ref QueryUserInfoOptions options, object clientData, OnQueryUserInfoCallback completionDelegate)
        {
            var info = new QueryUserInfoCallbackInfo
            {
                ClientData = clientData,
                LocalUserId = options.LocalUserId,
                TargetUserId = options.TargetUserId
            };
            platform.Answer(() =>
            {
                info.ResultCode = Check(info.LocalUserId, info.TargetUserId);
                if (info.ResultCode == Result.Success) queried = info.TargetUserId;
                completionDelegate?.Invoke(ref info);
            });
        }

        // The signed-in user's own info is known once queried; no other account is known here.
        public Result CopyUserInfo(ref CopyUserInfoOptions options, out UserInfoData? outUserInfo)
        {
            outUserInfo = null;
            var result = Check(options.LocalUserId, options.TargetUserId);
            if (result != Result.Success) return result;
            if (queried == null || !queried.Is(options.TargetUserId)) return Result.NotFound;
            // DisplayNameSanitized repeats the plain display name in this stub, whereas Epic
            // supplies a separately sanitized form.
            outUserInfo = new UserInfoData
            {
                UserId = options.TargetUserId,
                DisplayName = EpicAccount.DisplayName,
                DisplayNameSanitized = EpicAccount.DisplayName
            };
            return Result.Success;
        }

        Result Check(EpicAccountId localUserId, EpicAccountId targetUserId)
        {
            var signedIn = platform.GetAuthInterface().LoggedIn;
            if (signedIn == null || !signedIn.Is(localUserId)) return Result.InvalidUser;
            // Any account but the signed-in one gives NotFound here, whereas Epic's service can
            // also query other accounts, such as friends.
            return signedIn.Is(targetUserId) ? Result.Success : Result.NotFound;
        }
    }
}
