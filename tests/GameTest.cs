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
            SaveFolder = Path.Combine(Path.GetTempPath(), "kinggame-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(SaveFolder);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveFolder);
            Debug.PrintMessages = false;
            EngineLoop.Reset();
        }

        // Fails when the game logged an error or an exception, and writes their first lines to the test's output.
        public static void AssertNoErrors(ITestOutputHelper output)
        {
            foreach (var e in EngineLoop.Errors.Select(x => string.Join("\n", x.Split('\n').Take(6))).Distinct()) output.WriteLine(e);
            Assert.Empty(EngineLoop.Errors);
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(SaveFolder, true); } catch (IOException) { }
        }
    }
}
