/*
 * Saving through ESAsync is checked against the files it leaves in SaveFolder. The tests cover
 * slot and global files, the thumbnail and fog PNGs, and the backup the main menu makes. They also
 * cover save and delete feedbacks whose keys level scripts read on re-entry, and enemy-respawn
 * records that a throne rest clears. EngineLoop.Reset followed by a new SaveScene.Game stands in
 * for restarting the game. Raw files are opened with ES3File so values are checked as they reached
 * disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Pngcs.Unity;
using Tests.Scenes;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class SaveTests : GameTest
    {
        /// <summary>
        /// NoErrors hands this to AssertNoErrors.
        /// </summary>
        readonly ITestOutputHelper _out;
        public SaveTests(ITestOutputHelper o) { _out = o; }
        void NoErrors() => AssertNoErrors(_out);

        /// <summary>
        /// Every file check goes under the save folder that GameTest provides.
        /// </summary>
        string FilePath(string name) => Path.Combine(SaveFolder, name);

        [Fact]
        public void SaveGameWritesTheSlotTheGlobalFileAndTheirPictures()
        {
            SaveScene.Game("WOTFTown");
            ESAsync.SetCurrentSlot(1);
            SaveScene.Map("WOTFTown");
            EngineLoop.Run(0.5f);
            ESAsync.Save("ActualSceneName", "WOTFTown");
            ESAsync.SaveGlobal("GameLanguage", "Spanish");

            ESAsync.SaveGame();
            Assert.True(SaveScene.Saved());
            // Opening the file directly, not through ESAsync, confirms that the key reached disk.
            Assert.Equal("WOTFTown", new ES3File(FilePath("savefile1.save"), true).Load("ActualSceneName", ""));
            Assert.Equal("Spanish", new ES3File(FilePath("globalfile.save"), true).Load("GameLanguage", ""));
            Assert.Equal(32, PNG.ReadImageInfo(FilePath("SaveThumbnail1.png")).Cols);
            var fog = PNG.Read(FilePath("WOTFTownFog1.png"));
            // The fog picture has alpha 0 at pixel (50,50) and alpha 1 at (5,5).
            Assert.Equal((0f, 1f), (fog.GetPixel(50, 50).a, fog.GetPixel(5, 5).a));

            // After the reset, loading the main menu without a King leaves "savefile1-bck.save", a
            // copy holding slot 1's key.
            EngineLoop.Reset();
            var game = SaveScene.Game("MainMenuV2", king: false);
            Assert.Equal("WOTFTown", new ES3File(FilePath("savefile1-bck.save"), true).Load("ActualSceneName", ""));
            // Only slot 1 was written, so slot 2 does not exist.
            Assert.Equal((true, false), (ESAsync.SlotExists(1), ESAsync.SlotExists(2)));
            Assert.Equal("WOTFTown", ESAsync.LoadFromSlot(1, "ActualSceneName", ""));
            Assert.Equal("Spanish", ESAsync.LoadGlobal("GameLanguage", ""));

            // The assertions right after need no further frames. This means the deletion happens
            // before the coroutine first yields.
            game.StartCoroutine(ESAsync.DeleteSlot(1));
            Assert.False(ESAsync.SlotExists(1));
            Assert.False(new ES3File(FilePath("savefile1.save"), true).KeyExists("ActualSceneName"));
            NoErrors();
        }

        [Fact]
        public void ACorruptSlotComesBackFromItsBackup()
        {
            SaveScene.Game("WOTFTown");
            ESAsync.SetCurrentSlot(2);
            ESAsync.Save("ActualSceneName", "EntranceForge");
            ESAsync.SaveGame();
            Assert.True(SaveScene.Saved());
            EngineLoop.Reset();
            var game = SaveScene.Game("MainMenuV2", king: false);
            Assert.False(game.corruptSave);

            // A truncated JSON object makes slot 2 unreadable on the next start.
            File.WriteAllText(FilePath("savefile2.save"), "{ \"ActualSceneName\": ");
            EngineLoop.Reset();
            game = SaveScene.Game("MainMenuV2", king: false);
            Assert.True(game.corruptSave);
            // The menu flags the save as corrupt, yet the key still reads from the backup made on
            // the previous start.
            Assert.Equal("EntranceForge", ESAsync.LoadFromSlot(2, "ActualSceneName", ""));
            NoErrors();
        }

        // An EasySaveFeedback's list of variables, as the inspector fills it.
        static IList Variables(params (string key, string type, string field, object value)[] entries)
        {
            // Variable is a private nested type of EasySaveFeedback, so the list is a List of that
            // type built by reflection.
            var variableType = typeof(EasySaveFeedback).GetNestedType("Variable", BindingFlags.NonPublic);
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(variableType));
            foreach (var (key, type, field, value) in entries)
            {
                var variable = Activator.CreateInstance(variableType);
                variableType.GetField("key").SetValue(variable, key);
                // The type name is parsed into the nested VariableType enum. The value then goes
                // into the field named for that type, e.g. "IntIncrement" with intIncrementValue
                // 1.
                variableType.GetField("type").SetValue(variable, Enum.Parse(variableType.GetNestedType("VariableType"), type));
                variableType.GetField(field).SetValue(variable, value);
                list.Add(variable);
            }
            return list;
        }

        [Fact]
        public void SaveFeedbacksWriteKeysThatTheLevelReadsWhenEnteredAgain()
        {
            SaveScene.Game("WOTFTown");
            ESAsync.SetCurrentSlot(1);
            ESAsync.Save("GateHint", true);
            var lever = new GameObject("LeverFeedbacks");
            // Set assigns a serialized field by name and returns the component, which allows the
            // chaining below.
            lever.AddComponent<EasySaveFeedback>().Set("variables", Variables(("GateWOTFTown", "Bool", "boolValue", false),
                ("Quest.Quest4", "IntIncrement", "intIncrementValue", 1)));
            lever.AddComponent<EasySaveDeleteFeedback>().Set("variables", new List<string> { "GateHint" });
            var feedbacks = lever.AddComponent<MMFeedbacks>();
            // Initialization runs before the first play.
            feedbacks.Initialization();
            feedbacks.PlayFeedbacks();
            // Playing twice shows the difference between entries. The Bool stays false, the
            // IntIncrement counts 0 → 1 → 2, and deleting an absent key again causes no error.
            feedbacks.PlayFeedbacks();
            Assert.Equal((false, 2, false), (ESAsync.Load("GateWOTFTown", true), ESAsync.Load("Quest.Quest4", 0), ESAsync.KeyExists("GateHint")));

            // The level is entered again over the same slot.
            SaveScene.Level("WOTFTown");
            int closedEvents = 0;
            var closed = new UnityEvent();
            closed.AddListener(() => closedEvents++);
            var gate = new GameObject("Gate");
            // The gate stays inactive while its events are set. Awake and OnEnable then run on
            // SetActive(true) with the fields already filled.
            gate.SetActive(false);
            gate.AddComponent<EasySaveScript>().Set("onKeyUnsaved", new UnityEvent()).Set("onKeySaved", new UnityEvent())
                .Set("onKeyTrue", new UnityEvent()).Set("onKeyFalse", closed);
            gate.SetActive(true);
            var questGiver = QuestChecked(2);
            var oldQuestGiver = QuestChecked(1);
            // The key is saved as false, so onKeyFalse fires exactly once and the gate ends up
            // inactive.
            Assert.Equal((false, 1), (gate.activeSelf, closedEvents));
            // Quest4 is at stage 2, so only the checker for stage 2 stays active.
            Assert.Equal((true, false), (questGiver.activeSelf, oldQuestGiver.activeSelf));
            NoErrors();
        }

        /// <summary>
        /// Builds the checker with the same inactive-then-activate order as the gate, so its fields
        /// are set before it wakes.
        /// </summary>
        static GameObject QuestChecked(int stage)
        {
            var go = new GameObject($"QuestGiverStage{stage}");
            go.SetActive(false);
            go.AddComponent<EasySaveQuestStageChecker>().Set("questId", QuestManager.QuestId.Quest4).Set("stage", stage);
            go.SetActive(true);
            return go;
        }

        [Fact]
        public void KilledEnemiesStayDeadUntilTheThroneRevivesThem()
        {
            SaveScene.Game("WOTFTown");
            ESAsync.SetCurrentSlot(1);
            new GameObject("EnemyRespawnManager").AddComponent<EnemyRespawnManager>();
            var enemy = Enemy();
            // Two frames let the manager and the enemy start before the kill.
            EngineLoop.Step(2);
            enemy.GetComponent<Health>().Kill();
            // Killing the enemy saves true under its fileKey.
            Assert.True(ESAsync.Load("EnemyRespawn.WOTFTown-7", false));

            SaveScene.Level("WOTFTown");
            enemy = Enemy();
            EngineLoop.Step(2);
            // With the key saved, the re-entered level's enemy deactivates itself.
            Assert.False(enemy.activeSelf);

            Assert.True(RestAtThrone("Throne of the Town"));
            Assert.True(enemy.activeSelf);
            // After the rest, the enemy's key reads false and "EnemyRespawn.EntranceForge" reads
            // true.
            Assert.Equal((false, true), (ESAsync.Load("EnemyRespawn.WOTFTown-7", true), ESAsync.Load("EnemyRespawn.EntranceForge", false)));
            NoErrors();
        }

        static GameObject Enemy()
        {
            var go = new GameObject("Skeleton");
            go.SetActive(false);
            // Health keeps the object on death, so the same GameObject can be checked and revived.
            go.AddComponent<Health>().DestroyOnDeath = false;
            go.AddComponent<EnemyRespawn>().fileKey = "EnemyRespawn.WOTFTown-7";
            go.SetActive(true);
            return go;
        }
    }
}
