using Tests.Scenes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SignInTests : GameTest
    {
        [Fact]
        public void PlayFabLogsInWithSteamIdAndName()
        {
            OnlineScene.Managers(steam: true);

            Assert.True(EngineLoop.RunUntil(() => PlayFabManager.Initialized, 2f));
            Assert.Equal("STEAM_76561197960265729", PlayFabManager.Instance.GetLoggedPlayerId());
            Assert.Equal("Player", PlayFabManager.Instance.GetLoggedPlayerNickName());
        }

        [Fact]
        public void EpicLogsInOnItsTicksAndPlayFabUsesItsAccount()
        {
            OnlineScene.Managers(steam: false);

            EngineLoop.Step(3);
            Assert.False(EpicGamesManager.Initialized);
            Assert.True(EngineLoop.RunUntil(() => PlayFabManager.Initialized, 2f));
            Assert.NotNull(EpicGamesManager.UserId);
            Assert.Equal("EPIC_" + EpicGamesManager.UserId, PlayFabManager.Instance.GetLoggedPlayerId());
            Assert.Equal("Player", PlayFabManager.Instance.GetLoggedPlayerNickName());
        }
    }
}
