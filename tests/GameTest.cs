using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Every test starts from a reset engine and a fresh, empty save folder.
    public abstract class GameTest : IDisposable
    {
        protected readonly string SaveFolder;

        protected GameTest()
        {
            // The "N" format gives 32 hex digits with no dashes. Each test gets a folder of its
            // own, so no test sees another's saves.
            SaveFolder = Path.Combine(Path.GetTempPath(), "kinggame-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(SaveFolder);
            // Points the game's persistent data path at this test's folder.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveFolder);
            Debug.PrintMessages = false;
            EngineLoop.Reset();
        }

        // Fails when the game logged an error or an exception, and writes their first lines to the test's output.
        public static void AssertNoErrors(ITestOutputHelper output)
        {
            // Keeps the first 6 lines of each error and drops repeats, so one error logged every
            // frame is written once.
            foreach (var e in EngineLoop.Errors.Select(x => string.Join("\n", x.Split('\n').Take(6))).Distinct()) output.WriteLine(e);
            Assert.Empty(EngineLoop.Errors);
        }

        // Walks the King (right, or left with `direction` -1) until `done`, `seconds` at most; then he stops.
        public static bool WalkUntil(Func<bool> done, float direction = 1f, float seconds = 3f)
        {
            Rewired.RewiredInput.SetAxis("Horizontal", direction);
            bool reached = EngineLoop.RunUntil(done, seconds);
            // The axis goes back to 0 whether or not `done` was reached, so a failed walk doesn't
            // carry into the next step.
            Rewired.RewiredInput.SetAxis("Horizontal", 0f);
            return reached;
        }

        // The level's throne a few steps to the King's right; he walks until he rests at it.
        public static bool RestAtThrone(string throneName)
        {
            // Placed 3 units to the right of the King, at his height.
            Scenes.KingScene.ThroneAt(throneName, KingVariables._theKing.transform.position + new Vector3(3f, 0f));
            return WalkUntil(() => MoreMountains.CorgiEngine.GameManager.Instance.inThrone);
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            // An IOException during cleanup is ignored, so a failed delete never fails the test.
            try { Directory.Delete(SaveFolder, true); } catch (IOException) { }
        }
    }
}
