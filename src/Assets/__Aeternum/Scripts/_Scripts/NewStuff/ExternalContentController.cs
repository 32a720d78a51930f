using System.Collections.Generic;
using Steamworks;

namespace _0___Telvitor.Scripts.Controller.ExternalContent
{
    /// <summary>
    /// Asks the platform whether the player owns a downloadable content, and keeps the answer in the global save
    /// (ValidatedContent{type}) for the menus that show it before the next check
    /// </summary>
    public class ExternalContentController
    {
        public static ExternalContentController Controller { get; private set; }

        /// <summary>
        /// The Steam app id of each content (0 stands for the store's id, which is not in the project: Steam owns no app 0)
        /// </summary>
        public static readonly Dictionary<ExternalContentType, uint> SteamAppIds = new()
        {
            { ExternalContentType.BossRush, 0 }
        };

        public void Initialize()
        {
            Controller = this;
        }

        public bool CheckContent(ExternalContentType contentType)
        {
            var owned = OwnedOnSteam(contentType);

            ESAsync.SaveGlobal($"ValidatedContent{contentType}", owned);

            return owned;
        }

        private static bool OwnedOnSteam(ExternalContentType contentType)
        {
            if (!SteamManager.Initialized || !SteamAppIds.TryGetValue(contentType, out var appId))
                return false;

            var app = new AppId_t(appId);

            return SteamApps.BIsSubscribedApp(app) && SteamApps.BIsDlcInstalled(app);
        }
    }
}
