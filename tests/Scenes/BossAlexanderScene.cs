/*
 * Builds a boss-rush room with the shared helpers: Obj and Box from BossArenaScene, plus Add and
 * Prefab. Build loads the boss prefab and gives it a trigger box, 100 health and child spawn
 * points. It fills AlexanderController with state durations of 0.2–0.4 s, so a test sees state
 * changes within a few seconds. Last, it wraps the boss in an activated StartFight trigger and
 * returns that.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;
using static Tests.Scenes.BossArenaScene;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // Alexander's boss rush room: the StartFight trigger where the King stands, holding Alexander's prefab (his punches, and
    // the grenades and mines he throws once fallen, bodies that fly until they hit the floor). Short waits of its own.
    public static class BossAlexanderScene
    {
        public static StartFight Build()
        {
            var alex = EngineLoop.Prefab("Alexander");
            // The "Enemies" layer is one of those in the target mask of BossArenaScene.Hit's
            // sword, so test hits land.
            alex.layer = LayerMask.NameToLayer("Enemies");
            Box<BoxCollider2D>(alex, 3f, 4f, true);
            alex.AddComponent<Animator>();
            Add<Health>(alex, ("InitialHealth", 100), ("MaximumHealth", 100));
            // Obj sets world positions, so the point sits at (0, 6) wherever the prefab stands.
            var punch = Obj("PunchPoint", 0f, 6f, alex);
            // Counts are kept at two per attack. Grenades and mines share the 20–60 angle and 5–8
            // force ranges, with hitsForSwitch 2 and statesForSwitch 5.
            Add<AlexanderController>(alex, ("idleStateDuration", 0.2f), ("punchAimDuration", 0.2f), ("punchAmount", 2),
                ("punchInstantiatePoint", punch.transform), ("punchPrefab", Prefab<Animator>("AlexanderPunch").gameObject),
                ("fallIdleStateDuration", 0.2f), ("grenadeStateDuration", 0.4f), ("grenadesAmount", 2), ("grenadesAngleMin", 20f),
                ("grenadesAngleMax", 60f), ("grenadesForceMin", 5f), ("grenadesForceMax", 8f),
                ("grenadesInstantiatePoint", Obj("GrenadePoint", 0f, 3f, alex).transform),
                ("grenadePrefab", Thrown("AlexanderGrenade").AddComponent<AlexanderGrenadeController>()), ("mineStateDuration", 0.4f),
                ("minesAmount", 2), ("minesAngleMin", 20f), ("minesAngleMax", 60f), ("minesForceMin", 5f), ("minesForceMax", 8f),
                ("minesInstantiatePoint", Obj("MinePoint", 0f, 3f, alex).transform), ("minePrefab", Mine()), ("laserStateDuration", 0.4f),
                ("hitsForSwitch", 2), ("statesForSwitch", 5));

            // The trigger stays inactive until StartFight holds its boss reference, so StartFight
            // wakes with it set. The 16×4 box at x = 6 spans x from -2 to 14.
            var trigger = Obj("StartFight", 6f, 1f);
            trigger.SetActive(false);
            Box<BoxCollider2D>(trigger, 16f, 4f, true);
            var start = Add<StartFight>(trigger, ("bossAlexander", alex));
            trigger.SetActive(true);
            return start;
        }

        // A thrown body: a small trigger box that falls under the Corgi controller's gravity.
        static GameObject Thrown(string name)
        {
            var go = EngineLoop.Prefab(name);
            // "EnemyProjectiles" puts these bodies on their own layer.
            go.layer = LayerMask.NameToLayer("EnemyProjectiles");
            Box<BoxCollider2D>(go, 0.5f, 0.5f, true);
            go.AddComponent<Animator>();
            go.AddComponent<CorgiController>();
            return go;
        }

        static AlexanderMineController Mine()
        {
            var mine = Thrown("AlexanderMine");
            var hurt = Obj("Damage", 0f, 0f, mine);
            Box<BoxCollider2D>(hurt, 1f, 1f, true);
            // The damage child targets the Player layer for 10 damage. It starts disabled, so
            // spawning a mine does no harm by itself.
            Add<DamageOnTouch>(hurt, ("TargetLayerMask", (LayerMask)LayerMask.GetMask("Player")), ("DamageCaused", 10)).enabled = false;
            // The controller is added last, after its damage child exists.
            return mine.AddComponent<AlexanderMineController>();
        }
    }
}
