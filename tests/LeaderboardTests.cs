/*
 * Exercises the time-trial leaderboard through scripted scenes: other players' scores are seeded
 * online, a trial scene is built, and the engine loop runs for set spans of game time before the
 * board's UI is read back. Rows come back as flat strings of rank, name and time, so one assertion
 * checks ranking order and formatting together. The second test repeats one setup for three
 * sign-in and age-restriction combinations, resetting the loop between them, and checks that the
 * board and the trial's board zone follow those flags. Each test ends by requiring an empty error
 * log.
 */
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LeaderboardTests : GameTest
    {
        // Two players ran the first trial before; the King runs it in 11.94 s.
        [Fact]
        public void TrialTimeIsSentAndBoardShowsTopRowsAndPlayersRow()
        {
            // Seeded scores are negative, and the assertions read -1000 as 00:10.00 and -2500 as
            // 00:25.00, so a shorter time sorts higher and the player's 11.94 s lands between them
            // at rank 2.
            OnlineScene.OtherPlayer("Alice", LeaderboardId.WotFTrial, -1000);
            OnlineScene.OtherPlayer("Bob", LeaderboardId.WotFTrial, -2500);
            TimeTrialScene.Build();
            var trial = TimeTrialScene.Trial(0);
            EngineLoop.Run(2f);
            trial.StartTimeTrial();
            EngineLoop.Run(13f);
            trial.EndTimeTrial();
            EngineLoop.Run(7f);

            var board = TimeTrialScene.Get<UILeaderboard>(trial, "uiLeaderboard");
            Assert.True(board.enabled);
            Assert.Equal(1f, TimeTrialScene.Get<CanvasGroup>(trial, "leaderBoardCanvasGroup").alpha);
            // The player's own row ends with an asterisk, and the same row is repeated on its own
            // in the player container checked next.
            Assert.Equal(new[] { "1 Alice 00:10.00", "2 Player 00:11.94 *", "3 Bob 00:25.00" }, OnlineScene.Rows(board, "itemsContainer"));
            Assert.Equal(new[] { "2 Player 00:11.94 *" }, OnlineScene.Rows(board, "playerItemContainer"));
            Assert.Empty(EngineLoop.Errors);
        }
    
        // The wheel shows the board of a discovered trial only to a signed-in player who is not age-restricted; the
        // trial hides its board's zone from an age-restricted one.
        [Fact]
        public void BoardIsHiddenWhenAgeRestrictedOrSignedOut()
        {
            foreach (var (signedIn, restricted) in new[] { (false, false), (true, true), (true, false) })
            {
                // Each case starts from a reset loop so a scene, score or flag from the previous
                // case cannot leak into it.
                EngineLoop.Reset();
                OnlineScene.OtherPlayer("Alice", LeaderboardId.WotFTrial, -1000);
                TimeTrialScene.Build(signedIn, new Dictionary<string, object> { ["Trial0Discovered"] = true });
                GameManager.Instance.ageRestricted = restricted;
                var trial = TimeTrialScene.Trial(0);
                var board = OnlineScene.Board(null, LeaderboardId.WotFTrial);
                var wheel = TimeTrialScene.Wheel(board);
                EngineLoop.Step();
                wheel.OpenWheel();
                EngineLoop.Run(1f);

                // Only the (true, false) case shows the board; the signed-in but restricted case
                // must hide it just like the signed-out one.
                bool shown = signedIn && !restricted;
                Assert.Equal(shown, board.gameObject.activeSelf);
                Assert.Equal(shown ? new[] { "1 Alice 00:10.00" } : new string[0], OnlineScene.Rows(board, "itemsContainer"));
                // The zone depends only on the restriction flag, so in the signed-out case it
                // stays active even though the board is hidden.
                Assert.Equal(!restricted, TimeTrialScene.Get<GameObject>(trial, "leaderBoardCollider").activeSelf);
            }
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
