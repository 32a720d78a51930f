using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using static Tests.Scenes.BossArena;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // A feedback that counts its plays (what the room's sounds and effects would show).
    public class CountFeedback : MMFeedback
    {
        public int Plays;
        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1f) => Plays++;
    }

    // The worm's cave: the floor the worm crawls along, its limits, the doors (moving platforms that open back to their
    // first point), the reset feedback tagged for the King's death, the tongue and dark shield items, and the worm (its
    // object woken by the room when the King comes in) with a round per hit and short settings; its eggs are laid on the
    // floor and hatch worms (or, in Mythic, explosions).
    public class BossWormScene
    {
        public WormBossController Worm;
        public GameObject Room, Tongue, Shield;
        public Transform End;
        public CountFeedback Reset;
        public MovingPlatform Door;
        public WormBossRushGlobalController Rush;

        public static BossWormScene Build(int rounds = 2)
        {
            var s = new BossWormScene();
            Arena(s);
            var root = Obj("WormBoss", s.Room, 12f, 0.5f);
            root.SetActive(false);
            s.Worm = WormBoss(s, rounds, root);
            return s;
        }

        // The Mythic boss rush's room: the global controller with the two worms' prefabs (each worm a child of its root).
        public static BossWormScene BossRush()
        {
            var s = new BossWormScene();
            Arena(s);
            s.Rush = Add<WormBossRushGlobalController>(Obj("WormsController", s.Room), ("wormBossPrefab", WormBoss(s, 5, EngineLoop.Prefab("WormBoss")).transform.parent.gameObject),
                ("wormBossPrefab2nd", WormBoss(s, 5, EngineLoop.Prefab("WormBoss2nd")).transform.parent.gameObject), ("wormBossSpawnPosition", Point(s.Room, "WormSpawn", 12f, 0.5f)));
            return s;
        }

        static void Arena(BossWormScene s)
        {
            s.Room = Obj("WormCave");
            s.End = Point(s.Room, "EndBossPosition", 15f, 1f);
            s.Tongue = Obj("TongueItem", s.Room);
            s.Shield = Obj("DarkShieldItem", s.Room);
            s.Tongue.SetActive(false);
            s.Shield.SetActive(false);
            // The door comes down once as the fight starts, and goes back up to its first point when it ends.
            s.Door = Add<MovingPlatform>(Obj("Door", s.Room, 20f, 9f), ("CycleOption", MovingPlatform.CycleOptions.OnlyOnce), ("MovementSpeed", 20f),
                ("PathElements", new List<MMPathMovementElement> { new MMPathMovementElement(), new MMPathMovementElement { PathElementPosition = new Vector3(0f, -6f, 0f) } }));
            var reset = Obj("ResetBossFB", s.Room);
            reset.tag = "ResetBossFB";
            Add<EventOnKingDie>(reset, ("feedbacks", Add<MMFeedbacks>(reset)));
            s.Reset = Add<CountFeedback>(reset);
        }

        static WormBossController WormBoss(BossWormScene s, int rounds, GameObject root)
        {
            var worm = Obj("Worm", root, root.transform.position.x, root.transform.position.y);
            worm.layer = LayerMask.NameToLayer("Enemies");
            Add<BoxCollider2D>(worm).size = new Vector2(6f, 2f);
            Add<Animator>(worm);
            Add<Health>(worm, ("DestroyOnDeath", false));
            Add<FreezeKingScript>(worm);
            var round = new WormBossController.WormBossConfig
            {
                spawnDuration = 0.5f, crawlSpeed = 15f, leftCrawlLimit = Point(s.Room, "CrawlLeft", -15f, 0.5f),
                rightCrawlLimit = Point(s.Room, "CrawlRight", 15f, 0.5f), maxAttacks = new Vector2(1f, 2f), timeBeforeAttack = new Vector2(0.2f, 0.4f),
                waitTimeBeforeBite = 0.2f, maxDistanceToAttackX = 5f, maxDistanceToAttackY = 3f, waitTimeBeforeAttack = 0.2f, hardAttackWaitTime = 2f,
                minionsDuration = 0.5f, minionsDurationBossRush = 0.5f, maxMinions = 2, timeBetweenMinion = 0.2f, minionsPrefab = Egg("WormEgg", false),
                minionsBossRushPrefab = Egg("WormBomb", true), leftInstantiateLimit = Point(s.Room, "EggsLeft", -10f, 0.4f),
                rightInstantiateLimit = Point(s.Room, "EggsRight", 10f, 0.4f), leftMinionCrawlLimit = Point(s.Room, "MinionsLeft", -15f, 0.5f),
                rightMinionCrawlLimit = Point(s.Room, "MinionsRight", 15f, 0.5f), timeToDestroy = 1f,
            };
            return Add<WormBossController>(worm, ("roundsConfig", Enumerable.Repeat(round, rounds).ToList()), ("deathPrefab", EngineLoop.Prefab("WormDeath")),
                ("deathPrefabSpawn", Point(s.Room, "DeathSpawn", 12f, 1f)), ("endBossPosition", s.End), ("tongueItem", s.Tongue),
                ("darkShieldItem", s.Shield));
        }

        // An egg: a falling body that hatches a worm (or explodes) where it lands on the floor.
        static WormBossEgg Egg(string name, bool bomb)
        {
            var egg = EngineLoop.Prefab(name);
            Add<Rigidbody2D>(egg);
            Add<CircleCollider2D>(egg).radius = 0.5f;
            var point = Point(egg, "WormPoint", 0f, 0f);
            return Add<WormBossEgg>(egg, ("itemPrefab", EngineLoop.Prefab("Blood")), ("waitTimeBeforeInstantiateWorm", 0.2f),
                ("wormEnemyPrefab", WormEnemy()), ("wormExplosionPrefabBossRush", EngineLoop.Prefab("WormExplosion")), ("wormInstantiatePoint", point),
                ("wormInstantiatePointBossRush", point), ("destroyAfterTime", 10f), ("_sprite", Add<SpriteRenderer>(egg)));
        }

        // The little worm that hatches: it crawls a path between the boss's minion limits.
        static WormEnemy WormEnemy()
        {
            var worm = EngineLoop.Prefab("WormEnemy");
            Add<Animator>(worm);
            Add<CapsuleCollider2D>(worm);
            Add<Health>(worm);
            Add<DamageOnTouch>(worm);
            Add<CharacterFly>(worm);
            Add<AIBrain>(worm);
            Add<DetectorLineAeternum>(worm);
            Add<MMPath>(worm, ("PathElements", new List<MMPathMovementElement> { new MMPathMovementElement(), new MMPathMovementElement() }));
            return Add<WormEnemy>(worm);
        }
    }
}
