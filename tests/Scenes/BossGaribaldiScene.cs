/*
 * Builds Garibaldi's three boss rooms for tests. Each builder returns a fresh scene object holding
 * the boss, its health and animator, the room animator where one exists, and the room's spears.
 * HeroRest and PitOfTheDamned share the Garibaldi helper, which makes the inactive body and stores
 * it in the scene. Each then adds its own controller with points, prefabs, feedbacks and short
 * timings, and only after that switches the boss on. Last builds its own body with enemy
 * references and a settings object, and BlockRun is the one value the flowchart blocks write back
 * into the scene.
 */
using System.Collections.Generic;
using System.Linq;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;
using static Tests.Scenes.BossArena;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // Garibaldi's rooms: the Heroes' Rest crypt, the Pit of the Damned arena with its minion portals, and the last fight.
    public class BossGaribaldiScene
    {
        /// <summary>
        /// Set by the Garibaldi helper for the crypt and the pit, and directly in Last; it holds
        /// the root object, not the controller.
        /// </summary>
        public GameObject Boss;
        public Health Health;
        public Animator Animator;
        /// <summary>
        /// Stays null for the last fight, whose room gets no animator.
        /// </summary>
        public Animator Room;
        /// <summary>
        /// The order depends on the builder: top and bottom pairs interleaved in the crypt, nine
        /// top then nine bottom in the pit, and nine bottom then five side in the last fight.
        /// </summary>
        public Animator[] Spears;
        /// <summary>
        /// Set true only by a flowchart block, Init in the crypt and AfterKill in the pit; the last
        /// fight never sets it.
        /// </summary>
        public bool BlockRun;

        // The crypt: Garibaldi (frozen until his flowchart's call starts the fight) with his nine floor and roof spears, the
        // spear wave, his three attack points, and the door whose flowchart he runs on his death.
        public static BossGaribaldiScene HeroRest()
        {
            var s = new BossGaribaldiScene();
            var room = Obj("HRCrypt");
            s.Room = Add<Animator>(room);
            // The door sits at x -30 with a trigger box. The flowchart is its child, and
            // DoorObrController is added to it and given to the boss as flowchartCollider.
            var door = Obj("Door", room, -30f, 1f);
            Add<BoxCollider2D>(door).isTrigger = true;
            var flowchart = Add<Flowchart>(Obj("GaribaldiFlowchart", door));
            Block(flowchart, "Init", () => s.BlockRun = true);
            // Eighteen animators, two for each spear number from 1 to 9, in the order Spear{i}Top
            // then Spear{i}Bot. So Spears[2k] is the top and Spears[2k+1] the bottom for number
            // k+1.
            s.Spears = Enumerable.Range(1, 9).SelectMany(i => new[] { Part<Animator>(room, $"Spear{i}Top"), Part<Animator>(room, $"Spear{i}Bot") }).ToArray();

            var boss = Garibaldi(s);
            // The right and left points sit at x ±15 on height 1, the top point at height 8, and
            // the sand ceiling at 12.
            var fields = new (string, object)[]
            {
                ("normalHealth", 500), ("timeBeforeFirstAttack", 0.1f), ("timeBeforeAppearFirstTime", 0.1f), ("vanishTime", 0.1f),
                ("baitTime", 0.2f), ("timeBetweenAttacks", 0.1f), ("timeBetweenSpearAttacks", 0.1f), ("horizontalAttackDisctance", 8),
                ("spearWavePos", Obj("SpearWavePos", room, 0f, 0f)), ("spearWave", Part<Animator>(room, "SpearWave").gameObject),
                ("sandCeilingPos", Obj("SandCeilingPos", room, 0f, 12f)), ("sandCeilingParticles", EngineLoop.Prefab("SandCeiling")),
                ("rockParticlePos", Obj("RockParticlePos", room, 0f, 0f)), ("rockParticle", EngineLoop.Prefab("RockParticle")),
                ("rightPosition", Obj("Right", room, 15f, 1f)), ("leftPosition", Obj("Left", room, -15f, 1f)), ("topPosition", Obj("Top", room, 0f, 8f)),
                ("baitCluePrefab", EngineLoop.Prefab("BaitClue")), ("_sprite", Part<SpriteRenderer>(boss, "Sprite")),
                ("_spriteGameObject", Obj("Sprite", boss)), ("_particleGameObject", Obj("Particles", boss)),
                ("fbAchievements", Fb(boss, "AchievementsFeedbacks")), ("roomAnimator", s.Room),
                ("downSpecialSpearsAttackMmFeedbacks", Fb(boss, "DownSpearsFeedbacks")), ("damageRageFeedbacks", Fb(boss, "RageDamageFeedbacks")),
                ("flowchartCollider", Add<DoorObrController>(door)),
            };
            // The spear slots are filled after the controller is added but before the boss is
            // switched on, so they are set by the time it starts.
            var c = Add<HeroRestBossController>(boss, fields);
            for (int i = 0; i < 9; i++)
            {
                // Trace for i = 4: position5Top gets Spears[8] (Spear5Top) and position5Bot gets
                // Spears[9] (Spear5Bot).
                Set(c, $"position{i + 1}Top", s.Spears[2 * i]);
                Set(c, $"position{i + 1}Bot", s.Spears[2 * i + 1]);
            }
            boss.SetActive(true);
            return s;
        }
        // The Pit of the Damned: Garibaldi with every feedback his attacks play, nine spears above and below, the minions and
        // their portals (plain and enraged) at two spawn points, the door that closes behind the King and the one lowered after.
        public static BossGaribaldiScene PitOfTheDamned()
        {
            var s = new BossGaribaldiScene();
            var room = Obj("PotDArena");
            s.Room = Add<Animator>(room);
            var flowchart = Add<Flowchart>(Obj("GaribaldiFlowchart", room));
            // Init does nothing in the pit; only AfterKill raises BlockRun.
            Block(flowchart, "Init", () => { });
            Block(flowchart, "AfterKill", () => s.BlockRun = true);
            // Nine TopSpear animators followed by nine BottomSpear animators. The controller's top
            // and bottom arrays below split this list at 9 with Take and Skip.
            s.Spears = Parts<Animator>(room, "TopSpear", 9).Concat(Parts<Animator>(room, "BottomSpear", 9)).ToArray();
            var door = Obj("Door", room, -30f, 1f);
            // The door collider starts disabled. The same collider goes to the controller as
            // doorCollider, and the door's animator is added there as doorAnimator.
            var doorCollider = Add<BoxCollider2D>(door);
            doorCollider.enabled = false;

            var boss = Garibaldi(s);
            // A list rather than an array, because the loops below append the feedback entries
            // before it becomes the array Add takes.
            var fields = new List<(string, object)>
            {
                ("normalHealth", 500), ("timeBetweenSpearAttacks", 0.3f), ("topSpearsAnimators", s.Spears.Take(9).ToArray()),
                ("bottomSpearsAnimators", s.Spears.Skip(9).ToArray()), ("spearsAttackAmount", 2), ("spearsAttackAmountEnrage", 3),
                ("minionsAttackDuration", 3f), ("minionsAttackRageDuration", 3f), ("minionPrefab", Minion("Minion")), ("minionRagePrefab", Minion("MinionRage")),
                ("minionPortalPrefab", Prefab<Animator>("MinionPortal").gameObject), ("minionPortalRagePrefab", Prefab<Animator>("MinionPortalRage").gameObject),
                ("minionsSpawnPoints", new[] { Point(room, "MinionSpawn1", -5f, 1f), Point(room, "MinionSpawn2", 5f, 1f) }),
                ("timeBeforeFirstAttack", 0.1f), ("vanishTime", 0.1f), ("baitTime", 0.2f), ("timeBetweenAttacks", 0.1f), ("horizontalAttackDisctance", 8),
                ("spearWavePos", Obj("SpearWavePos", room)), ("spearWave", Part<Animator>(room, "SpearWave")),
                ("sandCeilingPos", Obj("SandCeilingPos", room, 0f, 12f)), ("sandCeilingParticles", EngineLoop.Prefab("SandCeiling")),
                ("rockParticlePos", Obj("RockParticlePos", room)), ("rockParticle", EngineLoop.Prefab("RockParticle")),
                ("rightPosition", Obj("Right", room, 15f, 1f)), ("leftPosition", Obj("Left", room, -15f, 1f)), ("topPosition", Obj("Top", room, 0f, 8f)),
                ("baitClueRedPrefab", EngineLoop.Prefab("BaitClueRed")), ("baitClueBluePrefab", EngineLoop.Prefab("BaitClueBlue")),
                ("_sprite", Part<SpriteRenderer>(boss, "Sprite")), ("_spriteGameObject", Obj("Sprite", boss)), ("_particleGameObject", Obj("Particles", boss)),
                ("doorCollider", doorCollider), ("doorToLower", Inactive(room, "DoorToLower")), ("gemDodgeInvulnerable", Inactive(room, "Gem")),
                ("roomAnimator", s.Room), ("weightUpMelee", 1), ("weightRightMelee", 1), ("weightLeftMelee", 1), ("weightSpears", 1), ("weightAdds", 1),
                ("flowchart", flowchart), ("doorAnimator", Add<Animator>(door)), ("bossDeadDeco", Inactive(room, "DeadDeco")), ("bossAliveDeco", Obj("AliveDeco", room)),
            };
            // Each of these twelve names gets the suffix MmFeedbacks, so spearsAttack becomes
            // spearsAttackMmFeedbacks; the bare name is what is passed to Fb.
            foreach (var fb in new[] { "spearsAttack", "downSpecialSpearsAttack", "topAttackImpact", "topAttackImpactRage", "topAttack", "topPreAttack",
                "rightLeftBaitPreAttack", "rightLeftBaitAttack", "rightLeftAttack", "baitAlert", "patrol", "middleHealth" })
                fields.Add((fb + "MmFeedbacks", Fb(boss, fb)));
            // These five take the plain Feedbacks suffix; intro, for example, becomes
            // introFeedbacks.
            foreach (var fb in new[] { "damageRage", "intro", "afterIntro", "vanish", "minions" })
                fields.Add((fb + "Feedbacks", Fb(boss, fb)));
            fields.Add(("particlesClap", Fb(boss, "Clap")));
            fields.Add(("particlesClapRage", Fb(boss, "ClapRage")));
            // Every field and feedback is in the list before the controller is added, and the boss
            // stays inactive until the next line.
            Add<PitOfTheDamnedGaribaldiController>(boss, fields.ToArray());
            boss.SetActive(true);
            return s;
        }

        // Garibaldi's body in the crypt and the pit, inactive until his controller is added: his collider (off until he
        // appears), animator, character, health and the damage he does on touch.
        static GameObject Garibaldi(BossGaribaldiScene s)
        {
            // The body is stored as the scene's Boss at once, and its Animator and Health are
            // filled below, so both builders get them without reading the return value.
            var boss = s.Boss = new GameObject("Garibaldi");
            boss.SetActive(false);
            boss.transform.position = new Vector3(10f, 1f, 0f);
            Add<BoxCollider2D>(boss).size = new Vector2(2f, 4f);
            // The collider is added enabled and then switched off through GetComponent, which
            // finds the one just added.
            boss.GetComponent<BoxCollider2D>().enabled = false;
            s.Animator = Add<Animator>(boss);
            Add<Character>(boss);
            s.Health = Add<Health>(boss, ("DestroyOnDeath", false));
            // The touch damage is given a knockback force of (10, 5).
            Add<DamageOnTouch>(boss).DamageCausedKnockbackForce = new Vector2(10f, 5f);
            return boss;
        }

        // The last fight: Garibaldi (an enemy controller with its references, his animator off until he enters) in a room
        // 40 wide, his wall, ceiling and floor points, the charge's limits, nine floor and five side spears, short settings,
        // his flowchart (its Init block, after the talk, starts the fight) and the exit that his death takes the King through.
        public static BossGaribaldiScene Last(string nextLevel)
        {
            var s = new BossGaribaldiScene();
            var room = Obj("LastGaribaldiRoom");
            var flowchart = Add<Flowchart>(Obj("GaribaldiFlowchart", room));
            // Nine bottom spears then five side spears, fourteen in all; bottomSpears and
            // sideSpears below split them at 9.
            s.Spears = Parts<Animator>(room, "BottomSpear", 9).Concat(Parts<Animator>(room, "SideSpear", 5)).ToArray();
            // The exit carries the level name the caller passes in, and the controller gets it as
            // goToLevelEntryPoint.
            var exit = Add<GoToLevelEntryPoint>(Obj("Exit", room), ("LevelName", nextLevel));

            // Stored as the scene's Boss. This body does not come from the Garibaldi helper, so
            // its collider, animator and health are added here.
            var boss = s.Boss = new GameObject("LastGaribaldi");
            boss.SetActive(false);
            boss.transform.position = new Vector3(0f, 8f, 0f);
            Add<BoxCollider2D>(boss).size = new Vector2(2f, 4f);
            s.Animator = Add<Animator>(boss);
            // The animator starts disabled; it is the one given to EnemyReferences as
            // characterAnimator.
            s.Animator.enabled = false;
            var character = Add<Character>(boss);
            s.Health = Add<Health>(boss, ("DestroyOnDeath", false));
            // Code is a child of the boss that holds the model and the mask target; its transform
            // becomes the references' codeTransform.
            var code = Obj("Code", boss);
            // The rigidbody and touch damage are added inline here and grouped with the animator,
            // character and health made above.
            Add<EnemyReferences>(boss, ("model", Obj("Model", code)), ("codeTransform", code.transform), ("rigidBody", Add<Rigidbody2D>(boss)),
                ("characterAnimator", s.Animator), ("character", character), ("health", s.Health), ("damageOnTouch", Add<DamageOnTouch>(boss)));
            // One settings object is used for both easy and normal modes. The times are kept
            // short, and charges and sword swings each range from one to two attacks by their min
            // and max fields.
            var settings = new LastGaribaldiEnemySettings
            {
                timeBeforeEnterAnimation = 0.2f, timeBeforeStart = 0.2f, comboInitialChance = 50f, comboVarianceUpChance = 10f,
                comboVarianceDownChance = 20f, timeBetweenAttacks = 0.2f, timeTired = 1f, timeToTriggerSafeZoneSpears = 0.5f, warningTime = 0.2f,
                vanishAnimationTime = 0.2f, timeBeforeVanishChargeState = 0.2f, chargeAttackSpeed = 60f, timeBeforeFirstCharge = 0.2f,
                chargeMinAttacks = 1, chargeMaxAttacks = 2, timeBetweenCharges = 0.2f, chargeAttackSlamFeedbacks = Fb(boss, "SlamFeedbacks"),
                timeBeforeVanishTwoHands = 0.2f, timeBeforeTwoHandsAttack = 0.2f, timeBeforeVanishSwordAttack = 0.2f, swordDistanceToKing = 4f,
                timeBeforeSwordSwing = 0.2f, swordMinAttacks = 1, swordMaxAttacks = 2, timeBeforeWallAttack = 0.2f, wallAttackSpeed = 100f,
                timeBeforeVanishSafeZone = 0.2f, timeCastingBeforeSafeZone = 0.2f, timeBeforeVanishCastAsync = 0.2f, timeCastingBetweenAsync = 0.1f,
            };
            // The mask target under Code goes both to the material manager and to the controller
            // as maskPositionTarget.
            var mask = Obj("MaskTarget", code);
            var material = Add<LastGaribaldiMaterialManager>(Obj("Material", room), ("_maskPositionTarget", mask.transform));
            // The walls sit at x ±20, the ceiling at 14 and the floor at 1. Each side and up
            // charge finish point lies one unit inside its limit (-18 to -17, 18 to 17, 15 to 14);
            // the down one lies half a unit inside (0.5 to 1).
            var fields = new (string, object)[]
            {
                ("normalHealth", 1000), ("hardHealth", 1500), ("bossRushHealth", 2000), ("flowchart", flowchart), ("bossReferencesGameObject", Inactive(room, "BossReferences")),
                ("lastGaribaldiMaterialManager", material), ("appearGameObject", EngineLoop.Prefab("Appear")), ("goToLevelEntryPoint", exit),
                ("mythicChargeExplosion", Prefab<Animator>("ChargeExplosion").gameObject),
                ("leftWallUp", Point(room, "LeftWallUp", -20f, 12f)), ("leftWallDown", Point(room, "LeftWallDown", -20f, 4f)),
                ("rightWallUp", Point(room, "RightWallUp", 20f, 12f)), ("rightWallDown", Point(room, "RightWallDown", 20f, 4f)),
                ("ceilingLeft", Point(room, "CeilingLeft", -12f, 14f)), ("ceilingMiddle", Point(room, "CeilingMiddle", 0f, 14f)),
                ("ceilingRight", Point(room, "CeilingRight", 12f, 14f)), ("floorLeft", Point(room, "FloorLeft", -15f, 1f)),
                ("floorMiddle", Point(room, "FloorMiddle", 0f, 1f)), ("floorRight", Point(room, "FloorRight", 15f, 1f)),
                ("roomMiddle", Point(room, "RoomMiddle", 0f, 8f)), ("roomTiredPosition", Point(room, "Tired", 0f, 3f)),
                ("deathKingPosition", Point(room, "DeathKing", -10f, 1f)),
                ("chargeAttackLeftLimit", Point(room, "ChargeLeft", -18f, 0f)), ("chargeAttackRightLimit", Point(room, "ChargeRight", 18f, 0f)),
                ("chargeAttackUpLimit", Point(room, "ChargeUp", 0f, 15f)), ("chargeAttackDownLimit", Point(room, "ChargeDown", 0f, 0.5f)),
                ("chargeAttackLeftLimitFinish", Point(room, "ChargeLeftEnd", -17f, 0f)), ("chargeAttackRightLimitFinish", Point(room, "ChargeRightEnd", 17f, 0f)),
                ("chargeAttackUpLimitFinish", Point(room, "ChargeUpEnd", 0f, 14f)), ("chargeAttackDownLimitFinish", Point(room, "ChargeDownEnd", 0f, 1f)),
                ("twoHandsLeft", Point(room, "TwoHandsLeft", -10f, 3f)), ("twoHandsRight", Point(room, "TwoHandsRight", 10f, 3f)),
                ("maskPositionTarget", mask.transform), ("easyModeSettings", settings), ("normalModeSettings", settings),
                ("bottomSpears", s.Spears.Take(9).ToArray()), ("sideSpears", s.Spears.Skip(9).ToArray()),
            };
            var c = Add<LastGaribaldiEnemyController>(boss, fields);
            // Init is bound after the controller exists because it calls that controller's
            // StartBoss; the other three blocks get empty actions.
            Block(flowchart, "Init", c.StartBoss);
            foreach (var block in new[] { "GaribaldiLastWords", "UltimaVsGaribaldi", "UltimaBlock" }) Block(flowchart, block, () => { });
            boss.SetActive(true);
            return s;
        }

        /// <summary>
        /// A minion prefab with a box collider and 20 health, both initial and maximum; it is used
        /// for both the plain and the enraged minion.
        /// </summary>
        static GameObject Minion(string name)
        {
            var minion = EngineLoop.Prefab(name);
            Add<BoxCollider2D>(minion);
            Add<Health>(minion, ("InitialHealth", 20), ("MaximumHealth", 20));
            return minion;
        }

        /// <summary>
        /// Makes a named child and switches it off at once, for the objects that start hidden in
        /// the pit and the last fight.
        /// </summary>
        static GameObject Inactive(GameObject parent, string name)
        {
            var go = Obj(name, parent);
            go.SetActive(false);
            return go;
        }
    }
}
