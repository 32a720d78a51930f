using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace Tests.Scenes
{
    // The flowchart's call of a method of the boss (Fungus's Call Method command, as the scene's blocks end with it).
    public class CallCommand : Fungus.Command
    {
        public System.Action Call;
        /// <summary>
        /// Continue returns control to the block after the callback, so each block's single command
        /// ends it. A null Call is skipped.
        /// </summary>
        public override void OnEnter()
        {
            Call?.Invoke();
            Continue();
        }
    }

    // Small pieces that the boss rooms share: points, feedbacks, parts of prefabs, the boss rush run, and what a fight leaves.
    public static class BossArena
    {
        public static GameObject Obj(string name, GameObject parent = null, float x = 0f, float y = 0f)
        {
            // The position is set after parenting, so x and y are world coordinates even under a
            // parent.
            var go = parent != null ? KingScene.Child(parent, name) : new GameObject(name);
            go.transform.position = new Vector3(x, y, 0f);
            return go;
        }

        public static Transform Point(GameObject parent, string name, float x, float y) => Obj(name, parent, x, y).transform;

        // An MMFeedbacks on a child; with a prefab, it instantiates it where the feedbacks stand (as the scene's ones do).
        public static MMFeedbacks Fb(GameObject parent, string name, GameObject spawn = null)
        {
            var go = KingScene.Child(parent, name);
            var fb = go.AddComponent<MMFeedbacks>();
            if (spawn != null)
            {
                var inst = go.AddComponent<MMFeedbackInstantiateObject>();
                inst.GameObjectToInstantiate = spawn;
                inst.instantiateOnThisPosition = true;
            }
            return fb;
        }

        public static T Part<T>(GameObject parent, string name, bool active = true) where T : Component
        {
            // The child is switched off before the component goes on, so an inactive part's Awake
            // and OnEnable wait until something activates it.
            var go = KingScene.Child(parent, name);
            go.SetActive(active);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Children are numbered from zero: count 3 with "LeftLaser" gives LeftLaser0, LeftLaser1
        /// and LeftLaser2. Count 0 gives an empty array.
        /// </summary>
        public static T[] Parts<T>(GameObject parent, string name, int count, bool active = true) where T : Component =>
            Enumerable.Range(0, count).Select(i => Part<T>(parent, name + i, active)).ToArray();

        // A block of a flowchart that calls back into the boss.
        public static Fungus.Block Block(Fungus.Flowchart flowchart, string name, System.Action call)
        {
            // The command and the block both live on the flowchart's own GameObject, with one
            // command per block.
            var command = flowchart.gameObject.AddComponent<CallCommand>();
            command.Call = call;
            var block = flowchart.gameObject.AddComponent<Fungus.Block>();
            block.BlockName = name;
            block.CommandList.Add(command);
            return block;
        }

        // A hit on the boss as the King's weapons give it.
        public static void Hit(Health health, int damage) => health.Damage(damage, KingVariables._theKing, 0f, 0f);

        /// <summary>
        /// Each boss owns one bit of the saved "Bosses.Defeated" mask, which reads as 0 when
        /// absent. Boss 3 tests the value 8. C# masks the shift count to five bits, so boss 32
        /// tests the same bit as boss 0.
        /// </summary>
        public static bool BossDefeated(int boss) => (ESAsync.Load("Bosses.Defeated", 0) & (1 << boss)) != 0;

        // The game's story difficulty for bosses (the game manager's prefab value) or a boss rush run of one boss, as the
        // boss rush manager leaves it when its portal takes the King into the fight.
        public static void Story(KingScene s) => s.Game.BossDifficulty = BossDifficulty.Normal;

        public static BossRushManager BossRush(KingScene s, BossId id, BossDifficulty diff)
        {
            var run = new BossRush { id = id.ToString(), mode = BossRushMode.Single, canHeal = true, playerInfo = new PlayerInfo(),
                bossList = new List<BossRushBossInfo> { new BossRushBossInfo { id = id, diff = diff, config = new SingleBossDiffConfig
                    { bossDifficulty = diff, levelName = KingScene.Level } } } };
            // The slot is switched before saving so the run is written to RunSlot.
            ESAsync.SetCurrentSlot(BossRushESAsync.RunSlot);
            ESAsync.Save("BossRush", run.ToByteArray());
            s.Game.BossDifficulty = diff;
            s.LevelManager.IsBossRushScene = true;
            // The manager goes on last, after the run is saved, the difficulty set and the level
            // flagged as a Boss Rush scene.
            return s.Game.gameObject.AddComponent<BossRushManager>();
        }
    }
}
