using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Epic.OnlineServices.Auth;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Tests.Scenes
{
    // The time trials' objects as their scenes hold them: the trials' table on the game manager, the monolith with its
    // prompt and the wheel in the town, and the trial's controller with its start and finish lines, ghost, HUD and board.
    public static class TimeTrialScene
    {
        // Thirteen trials, as the wheel turns through; the first one's rules and medal times.
        public static TimeTrial[] Trials()
        {
            var trials = new TimeTrial[13];
            for (int i = 0; i < trials.Length; i++)
                trials[i] = new TimeTrial
                {
                    timeTrialName = "Trial" + i, leaderBoardId = LeaderboardId.WotFTrial + i,
                    platinumMedalTime = 10f, goldMedalTime = 15f, silverMedalTime = 20f, bronzeMedalTime = 30f, minTime = 2f,
                    dashCooldown = 0.5f, shotCooldown = 1.5f, numberOfJumps = 2, shotAmount = 1,
                    wallClinging = true, lightArrowPermitted = true
                };
            return trials;
        }

        // The King's scene with the trials' table and the online managers; the King's prefab parts that KingScene lacks
        // and the trial reaches: his coin spawner (the quest's rewards; KingTransform would have found it) and the
        // high fall feedbacks that the trial's portal stops.
        public static KingScene Build(bool signedIn = true, Dictionary<string, object> save = null)
        {
            var king = KingScene.Build(save);
            king.Game.timeTrials = Trials();
            // Signed out: the Epic launcher passed no exchange code, so Epic's sign-in fails and PlayFab waits.
            var managers = OnlineScene.Managers(signedIn, king.Game.timeTrials.Select(t => t.leaderBoardId).ToArray());
            if (!signedIn) managers.GetComponent<EpicGamesManager>().m_LoginCredentialType = LoginCredentialType.ExchangeCode;
            var spawner = Child(king.King, "DarkMatterSpawner").AddComponent<DarkMatterSpawner>();
            OnlineScene.Set(spawner, "coinSpawnPoints", new Transform[0]);
            KingVariables._darkMatterSpawner = spawner;
            king.Character.highFallStartFeedbacks = Child(king.King, "HighFallStart").AddComponent<MMFeedbacks>();
            EngineLoop.RunUntil(() => PlayFabManager.Initialized, 1f);
            return king;
        }

        public static TimeTrialMonolithController Monolith(int index, int entryPoint)
        {
            var go = new GameObject("Monolith");
            go.SetActive(false);
            var monolith = go.AddComponent<TimeTrialMonolithController>();
            monolith.TimeTrialIndex = index;
            OnlineScene.Set(monolith, "entryPointIndex", entryPoint);
            Fill(monolith);
            go.SetActive(true);
            return monolith;
        }

        public static TimeTrialPromptController Prompt(TimeTrialMonolithController monolith)
        {
            var go = new GameObject("Prompt");
            go.SetActive(false);
            var prompt = go.AddComponent<TimeTrialPromptController>();
            OnlineScene.Set(prompt, "_timeTrialMonolithController", monolith);
            Fill(prompt);
            go.SetActive(true);
            return prompt;
        }

        // The wheel; its board is hidden until the wheel shows it.
        public static TimeTrialWheelController Wheel(UILeaderboard board)
        {
            var go = new GameObject("Wheel");
            go.SetActive(false);
            var wheel = go.AddComponent<TimeTrialWheelController>();
            OnlineScene.Set(wheel, "uiLeaderboard", board);
            OnlineScene.Set(wheel, "timeForEachWheelMovement", 0.3f);
            Fill(wheel);
            board.gameObject.SetActive(false);
            go.SetActive(true);
            return wheel;
        }

        // The trial's course: the controller, its lines (their zones call StartTimeTrial and EndTimeTrial), and the
        // HUD's canvas with the board under it.
        public static TimeTrialController Trial(int index, float readyTime = 1f)
        {
            var go = new GameObject("TimeTrial");
            go.SetActive(false);
            var trial = go.AddComponent<TimeTrialController>();
            OnlineScene.Set(trial, "timeTrialIndex", index);
            OnlineScene.Set(trial, "readyTime", readyTime);
            var hud = Child(go, "Hud");
            hud.AddComponent<Canvas>();
            Child(hud, "Panel").AddComponent<CanvasGroup>();
            OnlineScene.Set(trial, "dashCooldownText", Child(hud, "DashCooldown").AddComponent<TextMeshProUGUI>());
            var boardPanel = Child(hud, "BoardPanel");
            OnlineScene.Set(trial, "leaderBoardCanvasGroup", boardPanel.AddComponent<CanvasGroup>());
            OnlineScene.Set(trial, "uiLeaderboard", OnlineScene.Board(boardPanel.transform, GameManager.Instance.timeTrials[index].leaderBoardId));
            OnlineScene.Set(trial, "resetCheckPoint", Child(go, "ResetCheckPoint").AddComponent<CheckPoint>());
            Fill(trial);
            go.SetActive(true);
            return trial;
        }

        // Gives each UI and scene reference that the scene would hold an object of its own under the component.
        static void Fill(MonoBehaviour owner)
        {
            foreach (var field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                if (field.GetValue(owner) != null && !(field.GetValue(owner) is Array a && a.Length == 0)) continue;
                var type = field.FieldType;
                object value;
                if (type == typeof(GameObject[])) value = new[] { Child(owner.gameObject, field.Name + "0"),
                    Child(owner.gameObject, field.Name + "1"), Child(owner.gameObject, field.Name + "2") };
                else if (type == typeof(GameObject)) value = Child(owner.gameObject, field.Name);
                else if (type == typeof(Transform)) value = Child(owner.gameObject, field.Name).transform;
                else if (type == typeof(TextMeshProUGUI) || type == typeof(Animator) || type == typeof(BoxCollider2D) ||
                         type == typeof(MMFeedbacks) || type == typeof(Image) || type == typeof(CanvasGroup))
                    value = Child(owner.gameObject, field.Name).AddComponent(type);
                else continue;
                field.SetValue(owner, value);
            }
        }

        public static T Get<T>(object owner, string field) => (T)OnlineScene.Get(owner, field);

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
