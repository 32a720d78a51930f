using Tests.Scenes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LeaderboardTests : GameTest
    {
        [Fact]
        public void BoardShowsTopRowsAndPlayersRow()
        {
            OnlineScene.OtherPlayer("Alice", LeaderboardId.WotFTrial, -2500);
            OnlineScene.OtherPlayer("Bob", LeaderboardId.WotFTrial, -4000);
            OnlineScene.Managers(true, LeaderboardId.WotFTrial);
            EngineLoop.RunUntil(() => PlayFabManager.Initialized, 2f);
            var board = OnlineScene.Board(null, LeaderboardId.WotFTrial);
            EngineLoop.Run(2f);

            System.Console.WriteLine(string.Join("\n", EngineLoop.Errors) + " loading=" + ((Transform)OnlineScene.Get(board,"itemsLoading")).gameObject.activeSelf+ " err=" + ((Transform)OnlineScene.Get(board,"itemsError")).gameObject.activeSelf+ " empty=" + ((Transform)OnlineScene.Get(board,"itemsEmpty")).gameObject.activeSelf + " pf=" + PlayFabManager.Initialized);
            Assert.Equal(new[] { "1 Alice 00:25.00", "2 Bob 00:40.00" }, OnlineScene.Rows(board, "itemsContainer"));
        }
    }
}
