using System;
using System.IO;
using UnityEngine;
using Xunit;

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

        public void Dispose()
        {
            EngineLoop.Reset();
            try { Directory.Delete(SaveFolder, true); } catch (IOException) { }
        }
    }
}
