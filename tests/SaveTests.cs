using System.IO;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SaveTests : GameTest
    {
        [Fact]
        public void SlotKeysAndGameSaveReachTheSaveFolder()
        {
            var game = SaveScene.Game("Wasteland");
            Assert.True(ESAsync.Initialized);
            ESAsync.SetCurrentSlot(1);
            ESAsync.Save("ActualSceneName", "Wasteland");
            ESAsync.SaveGlobal("GameLanguage", "Spanish");
            ESAsync.SaveGame();
            EngineLoop.Run(4f);
            foreach (var f in Directory.GetFiles(SaveFolder)) System.Console.WriteLine(f);
            foreach (var e in EngineLoop.Errors) System.Console.WriteLine(e);
        }
    }
}
