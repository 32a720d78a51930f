using Tests.Scenes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SignInTests : GameTest
    {
        [Fact]
        public void PlayFabWaitsForSteamThenLogsInWithItsIdAndName()
        {
            OnlineScene.ResetManagers();
            new GameObject("PlayFab").AddComponent<PlayFabManager>();
            // A full second without a Steam manager must not initialize PlayFab; login starts only
            // once Steam exists.
            EngineLoop.Run(1f);
            Assert.False(PlayFabManager.Initialized);
            new GameObject("Steam").AddComponent<SteamManager>();

            Assert.True(EngineLoop.RunUntil(() => PlayFabManager.Initialized, 2f));
            Assert.Equal("STEAM_76561197960265729", PlayFabManager.Instance.GetLoggedPlayerId());
            Assert.Equal("Player", PlayFabManager.Instance.GetLoggedPlayerNickName());
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void EpicLogsInAndPlayFabUsesItsAccount()
        {
            // With Steam left out, the PlayFab account has to come from the Epic login.
            OnlineScene.Managers(steam: false);

            Assert.True(EngineLoop.RunUntil(() => PlayFabManager.Initialized, 2f));
            Assert.NotNull(EpicGamesManager.UserId);
            Assert.Equal("EPIC_" + EpicGamesManager.UserId, PlayFabManager.Instance.GetLoggedPlayerId());
            Assert.Equal("Player", PlayFabManager.Instance.GetLoggedPlayerNickName());
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
