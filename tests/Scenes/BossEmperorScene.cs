/*
 * Builds the Emperor boss room for tests: a room holding an intro trigger with the flowchart, the
 * death point for the King, and the boss as the room's child. One config object is filled with the
 * room's points, the boss's wave and sword origin points, the wave prefabs and short timings, and
 * it is used for all three phases. The boss is kept inactive while its controller is added and two
 * flowchart blocks are bound to its methods. It is then switched on, so its scripts start with the
 * config and blocks in place.
 */
using DG.Tweening;
using Fungus;
using MoreMountains.CorgiEngine;
using UnityEngine;
using static Tests.Scenes.BossArena;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // The Emperor's throne room: the boss (a child of the room, as it places itself by local position) with its three phase
    // configs sharing the room's points and prefabs, short timings, and its flowchart (under the intro trigger) whose blocks
    // call back into the boss as the scene's do.
    public class BossEmperorScene
    {
        public EmperorBossController Boss;
        public Health Health;
        public Animator Animator;
        /// <summary>
        /// A child of the intro trigger; the controller is given the same flowchart.
        /// </summary>
        public Flowchart Flowchart;
        /// <summary>
        /// A point in the room at (-5, 1), given to the controller as deathKingPosition.
        /// </summary>
        public Transform DeathKing;

        public static BossEmperorScene Build()
        {
            var s = new BossEmperorScene();
            var room = Obj("EmperorRoom");
            var trigger = Obj("IntroTrigger", room);
            Add<BoxCollider2D>(trigger).isTrigger = true;
            s.Flowchart = Add<Flowchart>(Obj("EmperorFlowchart", trigger));
            s.DeathKing = Point(room, "DeathKingPosition", -5f, 1f);

            var boss = new GameObject("Emperor");
            boss.SetActive(false);
            // With worldPositionStays false, the boss keeps its local position of zero, so it sits
            // where the room is rather than at the world origin.
            boss.transform.SetParent(room.transform, false);
            Add<BoxCollider2D>(boss).size = new Vector2(2f, 4f);
            s.Animator = Add<Animator>(boss);
            s.Health = Add<Health>(boss, ("DestroyOnDeath", false));

            var wave = Prefab<Animator>("SlashWave");
            var impact = Prefab<Animator>("ImpactWave");
            // min and max, from (-15, 1) to (15, 8), are given to the configs as
            // minPossiblePosition and maxPossiblePosition. wavePoint and origin are children of
            // the boss, so they move with it.
            Transform min = Point(room, "Min", -15f, 1f), max = Point(room, "Max", 15f, 8f), wavePoint = Point(boss, "WavePoint", 1f, 1f);
            Transform origin = Point(boss, "SwordOrigin", 0f, 2f), left = Point(room, "LeftWall", -20f, 3f), right = Point(room, "RightWall", 20f, 3f);
            // The nailed sword point has the same coordinates as the left wall point, (-20, 3).
            var nailed = Point(room, "NailedSword", -20f, 3f);
            var config = new EmperorBossConfig
            {
                easyHealth = 300, normalHealth = 300, hardHealth = 300, bossRushHealth = 600, minAttacksToSwitchToMelee = 2, minAttacksToSwitchToSword = 2,
                enabledAttacks = (EmperorBossController.Attack)1023,
                swordSlashConfig = new SwordSlashConfig { slashesAmount = new Vector2(1f, 2f), timeBeforeFirstSlash = 0.1f, timeBetweenSlashes = 0.1f,
                    clueDuration = 0.1f, distanceFromKing = 4f, enableSlashWave = true, slashWaveSpeed = 50f, slashWaveTimeAlive = 0.2f,
                    slashWavePrefab = wave, waveInstantiatePoint = wavePoint, minPossiblePosition = min, maxPossiblePosition = max },
                swordVerticalAttackConfig = new SwordVerticalAttackConfig { timeBeforeAppear = 0.1f, clueDuration = 0.1f, timeBeforeDisappear = 0.1f },
                swordTrowWallConfig = new SwordTrowWallConfig { timeBeforeAppear = 0.1f, clueDuration = 0.1f, swordMoveSpeed = 100f,
                    swordMoveEase = Ease.Linear, swordProjectilePrefab = EngineLoop.Prefab("SwordWall"), swordOrigin = origin,
                    leftSwordDestination = left, rightSwordDestination = right, nailedSword = nailed },
                swordThrowProjectileConfig = new SwordThrowProjectileConfig { timeBeforeAppear = 0.1f, clueDuration = 0.1f,
                    swordProjectilePrefab = SwordProjectilePrefab(), swordOrigin = origin, leftSwordDestination = left, rightSwordDestination = right },
                swordRecoverNormalConfig = new SwordRecoverNormalConfig { timeBeforeAppear = 0.1f, clueDuration = 0.1f, timeBeforeSwordMove = 0.1f,
                    swordMoveSpeed = 100f, swordMoveEase = Ease.Linear, swordDestination = Point(room, "SwordDestination", 0f, 6f), swordNailed = nailed },
                swordRecoverAttackConfig = new SwordRecoverAttackConfig { timeBeforeAppear = 0.1f, clueDuration = 0.1f, timeBeforeSlash = 0.1f,
                    enableSlashWave = true, slashWaveSpeed = 50f, slashWaveTimeAlive = 0.2f, slashWavePrefab = wave, waveInstantiatePoint = wavePoint },
                meleeVerticalFingerConfig = new MeleeVerticalFingerConfig { timeBeforeAppear = 0.1f, clueDuration = 0.1f, timeAfterAttack = 0.1f,
                    distanceFromKing = 4f, impactWavePrefab = impact, impactInstantiatePoint = wavePoint, maxPossiblePosition = max },
                meleeHorizontalFingerConfig = new MeleeHorizontalFingerConfig { timeBeforeAppear = 0.1f, clueDuration = 0.1f, timeAfterAttack = 0.1f,
                    distanceFromKing = 4f, impactWavePrefab = impact, impactInstantiatePoint = wavePoint, minPossiblePosition = min, maxPossiblePosition = max },
                meleeVerticalKickConfig = new MeleeVerticalKickConfig { timeBeforeAppear = 0.1f, clueDuration = 0.1f, timeAfterAttack = 0.1f,
                    distanceFromKing = 4f, impactWavePrefab = impact, impactInstantiatePoint = wavePoint, maxPossiblePosition = max },
                meleeHorizontalKickConfig = new MeleeHorizontalKickConfig { timeBeforeAppear = 0.1f, clueDuration = 0.1f, timeAfterAttack = 0.1f,
                    distanceFromKing = 4f, impactWavePrefab = impact, impactInstantiatePoint = wavePoint, minPossiblePosition = min, maxPossiblePosition = max },
            };
            // The same config fills all three phases, so each phase has the same attacks, points
            // and timings.
            s.Boss = Add<EmperorBossController>(boss, ("phases", new[] { config, config, config }), ("deathKingPosition", s.DeathKing),
                ("talismanParticles", Obj("Talisman", boss).transform), ("flowchart", s.Flowchart));
            // These are bound after the controller exists, because they take its ContinueIntro and
            // ContinueDeath methods; both are bound before the boss is switched on.
            Block(s.Flowchart, "AfterTransformation", s.Boss.ContinueIntro);
            Block(s.Flowchart, "Death", s.Boss.ContinueDeath);
            boss.SetActive(true);
            return s;
        }

        /// <summary>
        /// The throw config's sword projectile: a rigidbody with a trigger circle, and a bouncing
        /// missile controller given speed 20.
        /// </summary>
        static BouncingMissileController SwordProjectilePrefab()
        {
            var p = EngineLoop.Prefab("SwordProjectile");
            Add<Rigidbody2D>(p);
            Add<CircleCollider2D>(p).isTrigger = true;
            return Add<BouncingMissileController>(p, ("speed", 20f));
        }
    }
}
