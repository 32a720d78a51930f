/*
 * Builds the Sword King fight inside an inactive room and wakes it all at once, so every
 * controller starts with its fields set. The gem loop builds one puzzle per gem and turns the
 * puzzles into the controller's PuzzleGem array by reflection. That array, the boundaries, the cut
 * prefab, the falling platforms and the room's points then go to SwordBossController in one call.
 * The flee trap is built last and takes nothing from the boss controller.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using static Tests.Scenes.BossArenaScene;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // The Sword King's tower top: the boss (its animator, health, body collider and the King's freezer) with its falling
    // indicator, cutting sides, whirlwind lasers, camera boundaries and its gems' puzzles; for Mythic its traps, its boss
    // rush cuts with their ceiling, its waves with the platforms that fall under the King (CustomFallingPlatform) and the
    // flee trap's sword. Short waits of the fight's own settings keep the test short.
    public class BossSwordScene
    {
        public SwordBossController Boss;
        public Health Health;
        public Animator Animator;
        /// <summary>
        /// Puzzle and Platform hold only the last gem's puzzle and platform.
        /// </summary>
        public Health[] Gems;
        public GameObject Puzzle;
        public CustomFallingPlatform Falling;
        public SwordBossPlatform Platform;
        public Animator FleeSword;

        public static BossSwordScene Build(int gems)
        {
            var b = new BossSwordScene();
            var room = Obj("SwordKingRoom", 0f, 0f);
            room.SetActive(false);
            var boss = Obj("SwordKing", 0f, 4f, room, "Enemies");
            b.Animator = boss.AddComponent<Animator>();
            var body = Box<BoxCollider2D>(boss, 2f, 4f);
            b.Health = Add<Health>(boss, ("InitialHealth", 100), ("MaximumHealth", 100), ("DestroyOnDeath", false));
            boss.AddComponent<FreezeKingScript>();
            // The camera's numeric boundaries must already be in the scene, for example added by
            // BossRushScene.Room; if there are none, both trigger boundaries get null.
            var cam = Object.FindObjectOfType<ProCamera2DNumericBoundaries>();
            var bounds = Add<ProCamera2DTriggerBoundaries>(Obj("Boundaries", 0f, 0f, room), ("NumericBoundaries", cam));
            var bossBounds = Add<ProCamera2DTriggerBoundaries>(Obj("BossBoundaries", 0f, 0f, room), ("NumericBoundaries", cam));

            // The gems: each puzzle (its platform, for boss rush its lights) with the gem the King must break in time.
            var t = typeof(SwordBossController);
            // With gems at 0 the arrays are empty, and Puzzle and Platform stay null.
            b.Gems = new Health[gems];
            var list = new object[gems];
            for (int i = 0; i < gems; i++)
            {
                // Every puzzle is placed at the same spot, x 20, and each pass overwrites Puzzle
                // and Platform.
                var puzzle = b.Puzzle = Obj("Puzzle" + i, 20f, 0f, room);
                var gem = Obj("Gem" + i, 20f, 6f, room, "Enemies");
                Box<BoxCollider2D>(gem, 1f, 1f);
                b.Gems[i] = Add<Health>(gem, ("InitialHealth", 10), ("MaximumHealth", 10), ("DestroyOnDeath", false));
                var platform = Obj("Platform", 20f, 3f, puzzle, "Platforms");
                b.Platform = Add<SwordBossPlatform>(platform, ("platformCollider", Box<BoxCollider2D>(platform, 3f, 0.5f)));
                var lights = Obj("Lights", 20f, 0f, puzzle);
                lights.SetActive(false);
                puzzle.SetActive(false);
                // Each entry is built from the controller's nested PuzzleGem type, looked up by
                // name, with the gem's health and animator, its inactive puzzle and lights, and a
                // 20 puzzle time.
                list[i] = New(t, "PuzzleGem", ("healthGem", b.Gems[i]), ("gemAnimator", gem.AddComponent<Animator>()), ("puzzle", puzzle),
                    ("puzzleTime", 20f), ("kingTpPosition", Obj("KingTp", 20f, 1f, room).transform), ("lightsFather", lights));
            }
            // The same array serves as both puzzleList and puzzleListBossRush.
            var puzzles = Array(t, "PuzzleGem", list);

            // Mythic's waves come with platforms that fall once the King stands on them.
            var destroying = Obj("DestroyingPlatforms", 0f, 0f, room);
            var piece = Obj("FallingPlatform", -8f, 3f, destroying, "Platforms");
            Box<BoxCollider2D>(piece, 3f, 0.5f);
            b.Falling = Add<CustomFallingPlatform>(piece, ("timeBeforeFall", 0.3f));
            // The falling platforms' parent starts inactive.
            destroying.SetActive(false);
            var cut = EngineLoop.Prefab("SwordCut");
            var cutCollider = Box<BoxCollider2D>(cut, 40f, 1f, true);
            // The cut's 40-wide damage collider starts disabled.
            cutCollider.enabled = false;
            var cutting = Add<SwordBossCuttingBossRushController>(cut, ("damageCollider", cutCollider),
                ("spriteRenderer", cut.AddComponent<SpriteRenderer>()), ("animator", cut.AddComponent<Animator>()));
            // Makes room objects that start inactive: the falling indicator, the cut ceiling and
            // the floor light.
            GameObject Off(string name, float y) { var go = Obj(name, 0f, y, room); go.SetActive(false); return go; }

            // Waits are cut to between 0.1 and 0.5, with counts of 2 and one wave pair;
            // healthCollider is the boss's body box.
            b.Boss = Add<SwordBossController>(boss, ("introTime", 0.2f), ("introKingAnimationTime", 0.2f), ("fallingKingTime", 0.2f),
                ("introSwordAnimationTime", 0.2f), ("kingInitPos", Obj("KingInit", -5f, 3f, room).transform), ("boundaries", bounds),
                ("introTopBoundaries", 20f), ("healthCollider", body), ("statesForPuzzle", 3), ("statesForWaves", 2),
                ("fallingCount", 2f), ("fallingCountBossRush", 2f), ("warningDuration", 0.1f), ("warningDurationBossRush", 0.1f),
                ("betweenAttacksDelay", 0.1f), ("betweenAttacksDelayBossRush", 0.1f), ("fallingIndicator", Off("FallingIndicator", 10f)),
                ("fallingTopLeftLimit", Obj("FallLeft", -10f, 10f, room).transform), ("fallingTopRightLimit", Obj("FallRight", 10f, 10f, room).transform),
                ("cuttingCount", 2f), ("cuttingWarningDuration", 0.1f), ("cuttingDuration", 0.1f), ("cuttingRecoverDuration", 0.1f),
                ("cuttingLeftPoint", Obj("CutLeft", -10f, 1f, room).transform), ("cuttingRightPoint", Obj("CutRight", 10f, 1f, room).transform),
                ("cuttingBossRushTimeBetweenAttacks", 0.2f), ("cuttingBossRushWarningTime", 0.1f), ("cuttingBossRushDamageTime", 0.1f),
                ("cuttingBossRushPrefab", cutting), ("cuttingBossRushTop", Obj("CutTop", 0f, 6f, room)), ("cuttingBossRushMid", Obj("CutMid", 0f, 3f, room)),
                ("cuttingBossRushBottom", Obj("CutBottom", 0f, 1f, room)), ("cuttingBossRushCeiling", Off("CutCeiling", 8f)),
                ("whirlwindPullForceUngrounded", 5f), ("whirlwindPullForceGrounded", 5f), ("whirlwindPullCounterForceGrounded", 2f),
                ("whirlwindDuration", 0.5f), ("whirlwindLaserAmount", 2f), ("timeBetweenLasers", 0.1f),
                ("whirlwindLaserPrefab", EngineLoop.Prefab("WhirlwindLaser")),
                ("whirlwindLaserLeftLimit", Obj("LaserLeft", -10f, 8f, room).transform), ("whirlwindLaserRightLimit", Obj("LaserRight", 10f, 8f, room).transform),
                ("bossGraceTime", 0.1f), ("puzzleList", puzzles), ("puzzleListBossRush", puzzles), ("bossBoundaries", bossBounds),
                ("timeBetweenTraps", 0.5f), ("trapTriggerChance", 1f), ("trapGameObject", Prefab<Animator>("SwordTrap")),
                ("waveAnimator", Prefab<Animator>("SwordWave")), ("waveRightToLeftInstantiatePosition", Obj("WaveRight", 15f, 1f, room)),
                ("waveLeftToRightInstantiatePosition", Obj("WaveLeft", -15f, 1f, room)), ("wavePairs", 1), ("wavePairDuration", 0.4f),
                ("waveTimeAlive", 0.2f), ("destroyingFather", destroying), ("floorLight", Off("FloorLight", 0f)),
                ("wavesSwordTransform", Obj("WavesSword", 0f, 4f, room).transform),
                ("startWavesFeedbacks", Add<MMFeedbacks>(Obj("StartWaves", 0f, 0f, room))), ("endWavesFeedbacks", Add<MMFeedbacks>(Obj("EndWaves", 0f, 0f, room))));

            // The flee trap over the floor: a sword that strikes when the King lingers there.
            var trap = Obj("FleeTrap", 0f, 2f, room);
            // Worked area: 30 by 4, centered at x 0 and y 2, covers x -15 to 15 and y 0 to 4.
            Box<BoxCollider2D>(trap, 30f, 4f, true);
            b.FleeSword = Obj("FleeSword", 0f, 6f, room).AddComponent<Animator>();
            Add<SwordBossFleeTrapsController>(trap, ("timer", 4.5f), ("timeToSheathe", 0.2f), ("bossSwordAnimator", b.FleeSword));
            // Waking the room wakes the boss, its boundaries and the flee trap together.
            room.SetActive(true);
            return b;
        }
    }
}
