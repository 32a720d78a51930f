using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Tests.Scenes.EnemyScene;
using static Tests.Scenes.KingScene;

namespace Tests
{
    public class EnemyTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public EnemyTests(ITestOutputHelper o) { _out = o; }

        void NoErrors() => AssertNoErrors(_out);

        // The flying piranha of the glitch levels, as its prefab holds it: a bat patrol in its brain, the line detector on
        // its body, its controller, touch damage and a blood drop.
        static (GameObject go, FlyingPiranhaController piranha, MoreMountains.Feedbacks.MMFeedbacks attack) Piranha(Vector3 at)
        {
            var go = Body("Piranha", at, flies: true);
            Set(go.GetComponent<Character>(), "InitialFacingDirection", Character.FacingDirections.Left);
            Add<MMPath>(go);
            var patrol = Add<AIActionFlyPatrolBatEnemy>(go);
            var detector = Add<DetectorLineAeternum>(go, ("DetectionDistance", 10f));
            Brain(go, State("Patrol", new AIAction[] { patrol }, (detector, "Attack", null)),
                State("Attack", new AIAction[0], (detector, null, "Patrol")));
            var attack = Feedbacks(go, "AttackFeedbacks");
            var piranha = Add<FlyingPiranhaController>(go, ("attackFeedBacks", attack), ("goHome", true));
            var blood = EngineLoop.Prefab("HealingShard");
            Add<Rigidbody2D>(blood);
            Add<DropItemOnDeath>(go, ("itemPrefab", blood), ("dropChancePercent", 100f), ("cantDropPotion", true), ("cantDropDarkPortal", true));
            go.SetActive(true);
            return (go, piranha, attack);
        }

        // An IController enemy: the line detector sees the King and tells the piranha, which wakes, flies at him with its
        // attack playing and bites; the King out of the line, it idles and its brain goes back to patrolling.
        [Fact]
        public void LineDetectorDrivesAnIControllerEnemy()
        {
            var s = King();
            var (go, piranha, attack) = Piranha(new Vector3(6f, 1.5f, 0f));
            var brain = go.GetComponent<AIBrain>();
            var animator = go.GetComponent<Animator>();
            var character = go.GetComponent<Character>();

            EngineLoop.Step(2);
            Assert.Equal("Attack", brain.CurrentState.StateName);
            Assert.Same(s.King.transform, brain.Target);
            Assert.False(character.FlipModelOnDirectionChange);
            Assert.Equal(3, animator.GetInteger("status"));
            Assert.Equal(1, Plays(attack));
            Assert.True(attack.IsPlaying);
            Assert.True(EngineLoop.RunUntil(() => s.Health.CurrentHealth < 120, 3f));

            // The King leaves the line: the piranha drops its attack pose, idles and patrols again.
            s.King.transform.position = new Vector3(-30f, 1f, 0f);
            EngineLoop.Step(2);
            Assert.Equal("Patrol", brain.CurrentState.StateName);
            Assert.Equal(2, animator.GetInteger("status"));
            var at = go.transform.position;
            EngineLoop.Run(1.2f);
            Assert.True(character.FlipModelOnDirectionChange);
            Assert.NotEqual(at, go.transform.position);
            NoErrors();
        }

        // Hits, death, respawn and reset reach the piranha's hooks: a hit knocks it back from the King, death stops its
        // attack, drops its blood and puts it away; the King's respawn brings it back at its place, calm; one still alive
        // then is healed and put back too.
        [Fact]
        public void HitsDeathAndRespawnReachTheEnemysHooks()
        {
            var s = King();
            var (go, piranha, attack) = Piranha(new Vector3(5f, 1.5f, 0f));
            var health = go.GetComponent<Health>();
            var animator = go.GetComponent<Animator>();
            EngineLoop.Step(5);

            health.Damage(10, s.King, 0.2f, 0.2f);
            EngineLoop.Step(2);
            float x = go.transform.position.x;
            EngineLoop.Step(10);
            Assert.True(go.transform.position.x > x + 0.1f);

            health.Damage(30, s.King, 0.2f, 0.2f);
            Assert.False(go.activeSelf);
            Assert.False(attack.IsPlaying);
            EngineLoop.Step(5);
            var drops = Named("HealingShard(");
            Assert.NotEmpty(drops);
            Assert.All(drops, d => Assert.True(d.GetComponent<Rigidbody2D>().velocity.y > 0f
                && (d.transform.position - go.transform.position).magnitude < 3f));

            // The King dies and comes back at a checkpoint out of the piranha's line.
            s.Spawn.transform.position = new Vector3(-20f, 1f, 0f);
            s.LevelManager.KillPlayer(s.Character);
            Assert.True(EngineLoop.RunUntil(() => go.activeSelf, 4f));
            Assert.Equal(new Vector3(5f, 1.5f, 0f), go.transform.position);
            Assert.Equal(30, health.CurrentHealth);
            EngineLoop.Step(3);
            Assert.Equal(2, animator.GetInteger("status"));

            // Alive and hurt when the King comes back again: healed and put back.
            go.transform.position = new Vector3(8f, 3f, 0f);
            health.Damage(10, s.King, 0f, 0f);
            s.LevelManager.KillPlayer(s.Character);
            Assert.True(EngineLoop.RunUntil(() => health.CurrentHealth == 30, 4f));
            Assert.Equal(new Vector3(5f, 1.5f, 0f), go.transform.position);
            NoErrors();
        }

        // An enemy that switches its brain off while it attacks is told nothing by its detector until it switches it on:
        // the skull warrior guards once, strikes once, and only then looks for the King again.
        [Fact]
        public void AnEnemyWithItsBrainOffIsNotToldAgain()
        {
            var s = King();
            var go = Body("SkullWarrior", new Vector3(4f, 1f, 0f));
            Set(go.GetComponent<Character>(), "InitialFacingDirection", Character.FacingDirections.Left);
            var detector = Add<DetectorLineAeternum>(go, ("DetectionDistance", 8f));
            var brain = Brain(go, State("Patrol", new AIAction[] { Add<AIActionPatrol>(go) }, (detector, "Guard", null)),
                State("Guard", new AIAction[0], (detector, null, "Patrol")));
            var attack = Feedbacks(go, "AttackFeedbacks");
            Add<SkullWarriorController>(go, ("_health", go.GetComponent<Health>()), ("_aiBrain", brain),
                ("_characterHorizontalMovement", go.GetComponent<CharacterHorizontalMovement>()), ("speed", 1f),
                ("shieldTime", 0.5f), ("guardAnimationTime", 0.3f), ("timeAfterAttack", 0.3f), ("idleTimeAfterAttack", 0.3f),
                ("attackFeedbacks", attack));
            go.SetActive(true);
            var health = go.GetComponent<Health>();
            var animator = go.GetComponent<Animator>();

            Assert.True(EngineLoop.RunUntil(() => !brain.enabled, 1f));
            Assert.True(health.Invulnerable);
            Assert.True(EngineLoop.RunUntil(() => Plays(attack) > 0, 2f));
            Assert.False(health.Invulnerable);
            Assert.True(EngineLoop.RunUntil(() => brain.enabled, 2f));
            Assert.Equal(1, Plays(attack));
            Assert.Equal(1, animator.GetInteger("status"));
            NoErrors();
        }

        // The line's reach: the King is seen ahead within the detection distance and inside the ray's width, not beyond
        // it, above it or behind the enemy; a turned enemy looks the other way.
        [Fact]
        public void TheLineSeesOnlyAheadWithinItsReach()
        {
            var s = King();
            var go = Body("Guard", new Vector3(5f, 1f, 0f));
            var character = go.GetComponent<Character>();
            Set(character, "InitialFacingDirection", Character.FacingDirections.Left);
            var detector = Add<DetectorLineAeternum>(go, ("DetectionDistance", 6f), ("RayWidth", 1f));
            var brain = Brain(go, State("Idle", new AIAction[0], (detector, "Seen", null)),
                State("Seen", new AIAction[0], (detector, null, "Idle")));
            go.SetActive(true);
            EngineLoop.Step(3);
            bool Seen(float x, float y)
            {
                s.King.transform.position = new Vector3(x, y, 0f);
                EngineLoop.Step(2);
                return brain.CurrentState.StateName == "Seen";
            }

            Assert.True(Seen(0f, 1f));
            Assert.False(Seen(-2f, 1f));
            Assert.False(Seen(1f, 3.5f));
            Assert.False(Seen(8f, 1f));
            character.Face(Character.FacingDirections.Right);
            Assert.True(Seen(8f, 1f));
            NoErrors();
        }

        // An enemy on Corgi's AI, the ghost mace: it patrols until its line sees the King, swings (its attack feedbacks
        // play) and sends its wave, which hits him; then it patrols again. Hit from behind, it turns round and swings back.
        [Fact]
        public void CorgiBrainMovesTheGhostMaceThroughItsStates()
        {
            var s = King();
            var go = Body("GhostMace", new Vector3(9f, 0.5f, 0f));
            Set(go.GetComponent<Character>(), "InitialFacingDirection", Character.FacingDirections.Left);
            go.GetComponent<CharacterHorizontalMovement>().MovementSpeed = 2f;
            var patrol = Add<AIActionPatrolGhostMace>(go);
            var turn = Add<AIActionPatrolDirectionToPlayerWithTurnGhostMace>(go, ("turnAnimationTime", 0.3f));
            var wave = Prefab<MissileController>("MaceWave");
            Set(wave, "speed", 8f);
            Add<BoxCollider2D>(wave.gameObject).isTrigger = true;
            Add<DamageOnTouch>(wave.gameObject, ("TargetLayerMask", (LayerMask)LayerMask.GetMask("Player")), ("DamageCaused", 20));
            var feedbacks = Feedbacks(go, "AttackFeedbacks");
            var attack = Add<AIActionGhostMaceAttack>(go, ("waitAfterAttack", 0.4f), ("waitBeforeRecover", 0.2f),
                ("waitAfterRecover", 0.2f), ("waveSpawnPoint", Child(go, "WaveSpawn").transform), ("wavePrefab", wave),
                ("attackFeedbacks", feedbacks));
            Child(go, "WaveSpawn").transform.localPosition = new Vector3(-1f, 0.5f, 0f);
            var detector = Add<DetectorLineAeternum>(go, ("DetectionDistance", 6f));
            var ends = Add<AIDecisionStateEnds>(go);
            var damaged = Add<AIDecisionDamagedBy>(go);
            var brain = Brain(go, State("Patrol", new AIAction[] { patrol }, (detector, "Turn", null), (damaged, "Turn", null)),
                State("Turn", new AIAction[] { turn }, (ends, "Attack", null)),
                State("Attack", new AIAction[] { attack }, (ends, "Patrol", null)));
            go.SetActive(true);

            EngineLoop.Step(5);
            Assert.Equal("Patrol", brain.CurrentState.StateName);
            Assert.True(go.transform.position.x < 9f);
            Assert.True(EngineLoop.RunUntil(() => brain.CurrentState.StateName == "Attack", 3f));
            Assert.Equal(1, Plays(feedbacks));
            Assert.Equal(1, go.GetComponent<Animator>().GetInteger("status"));
            Assert.True(EngineLoop.RunUntil(() => s.Health.CurrentHealth < 120, 2f));
            Assert.True(EngineLoop.RunUntil(() => brain.CurrentState.StateName == "Patrol", 2f));
            Assert.Equal(0, go.GetComponent<Animator>().GetInteger("status"));

            int hp = s.Health.CurrentHealth;
            s.King.transform.position = go.transform.position + new Vector3(3f, 0.5f, 0f);
            EngineLoop.Run(1.5f);
            go.GetComponent<Health>().Damage(5, s.King, 0f, 0f);
            EngineLoop.Step(2);
            Assert.Equal("Turn", brain.CurrentState.StateName);
            Assert.Equal(2, go.GetComponent<Animator>().GetInteger("status"));
            Assert.True(EngineLoop.RunUntil(() => brain.CurrentState.StateName == "Attack", 2f));
            Assert.True(go.GetComponent<Character>().IsFacingRight);
            Assert.True(EngineLoop.RunUntil(() => s.Health.CurrentHealth < hp, 2f));
            NoErrors();
        }

        // A flying chaser on Corgi's AI: seen, the King is chased (erratically) with the chase feedbacks playing; out of
        // sight, the feedbacks stop and the patrol takes over.
        [Fact]
        public void CorgiBrainChasesTheKing()
        {
            var s = King();
            var go = Body("FlyingSkull", new Vector3(8f, 3f, 0f), flies: true);
            Set(go.GetComponent<Character>(), "InitialFacingDirection", Character.FacingDirections.Left);
            Add<MMPath>(go);
            var patrol = Add<AIActionFlyPatrol>(go);
            var chase = Add<AIActionGoToPlayerFlyErratic>(go, ("flySpeed", 5f), ("maxErraticAngle", 30f), ("erraticAngleSpeed", 60f));
            var feedbacks = Feedbacks(go, "ChaseFeedbacks");
            var chaseFeedbacks = Add<AIActionFeedbacks>(go, ("onEnterStateFeedbacks", feedbacks), ("stopEnterFeedbacksOnExitState", true));
            var detector = Add<DetectorLineAeternum>(go, ("DetectionDistance", 10f), ("RayWidth", 6f));
            var brain = Brain(go, State("Patrol", new AIAction[] { patrol }, (detector, "Chase", null)),
                State("Chase", new AIAction[] { chase, chaseFeedbacks }, (detector, null, "Patrol")));
            go.SetActive(true);

            Assert.True(EngineLoop.RunUntil(() => brain.CurrentState?.StateName == "Chase", 1f));
            Assert.True(feedbacks.IsPlaying);
            float far = Vector3.Distance(go.transform.position, s.King.transform.position);
            EngineLoop.Run(0.5f);
            Assert.True(Vector3.Distance(go.transform.position, s.King.transform.position) < far - 1.5f);

            s.King.transform.position = new Vector3(-40f, 1f, 0f);
            EngineLoop.Step(2);
            Assert.Equal("Patrol", brain.CurrentState.StateName);
            Assert.False(feedbacks.IsPlaying);
            NoErrors();
        }

        // The blue dragon slime, from its own Update: it walks the ceiling leaving its crystal trail there, drops to the
        // floor when the ceiling ends under it and walks on, and at half health stops, swells and explodes into its shrapnel.
        [Fact]
        public void DragonSlimeWalksTheCeilingLeavesItsTrailAndExplodesAtHalfHealth()
        {
            var s = King();
            var ceiling = new GameObject("Ceiling") { layer = LayerMask.NameToLayer("Platforms") };
            ceiling.transform.position = new Vector3(10f, 6f, 0f);
            Add<BoxCollider2D>(ceiling).size = new Vector2(10f, 1f);
            var go = Body("DragonSlimeBlue", new Vector3(10f, 5f, 0f), health: 40);
            go.GetComponent<CharacterHorizontalMovement>().MovementSpeed = 2f;
            var patrol = Add<AIActionPatrolAeternum>(go, ("AvoidFalling", true));
            Brain(go, State("Patrol", new AIAction[] { patrol }));
            var model = Child(go, "Model");
            var trail = EngineLoop.Prefab("CrystalTrail");
            var ceilingTrail = EngineLoop.Prefab("CrystalTrailCeiling");
            var shrapnel = Prefab<BouncingMissileController>("Shrapnel");
            Add<Rigidbody2D>(shrapnel.gameObject);
            Add<CircleCollider2D>(shrapnel.gameObject).isTrigger = true;
            Set(shrapnel, "speed", 6f);
            var slime = Add<DragonSlimeBlueController>(go, ("ceilingWalking", true), ("model", model.transform),
                ("projectilePrefab", shrapnel), ("shrapnelCount", 6), ("timeToExplode", 1f),
                ("_crystalInstantiationPos", Child(go, "CrystalPos").transform), ("_crystalTrail", trail),
                ("_crystalTrailCeiling", ceilingTrail), ("_smokeSlime", Child(go, "Smoke")),
                ("deathFeedbacks", Feedbacks(go, "DeathFeedbacks")), ("explosionFeedbacks", Feedbacks(go, "ExplosionFeedbacks")));
            go.SetActive(true);
            var controller = go.GetComponent<CorgiController>();
            var health = go.GetComponent<Health>();

            EngineLoop.Run(2f);
            Assert.True(controller.State.IsCollidingAbove);
            Assert.True(model.transform.localScale.y < 0f);
            var trails = Named("CrystalTrailCeiling(");
            Assert.NotEmpty(trails);
            Assert.All(trails, t => Assert.True(t.transform.position.y > 5f));
            Assert.NotEqual(10f, go.transform.position.x);

            ceiling.SetActive(false);
            Assert.True(EngineLoop.RunUntil(() => controller.State.IsGrounded, 2f));
            Assert.True(model.transform.localScale.y > 0f);
            float x = go.transform.position.x;
            EngineLoop.Run(2f);
            Assert.NotEqual(x, go.transform.position.x);
            Assert.Contains(Named("CrystalTrail("), t => t.transform.position.y < 1f);

            health.Damage(20, s.King, 0f, 0f);
            EngineLoop.Step(10);
            Assert.False(go.GetComponent<AIBrain>().BrainActive);
            Assert.True(go.GetComponent<Animator>().GetBool("Explosion"));
            x = go.transform.position.x;
            Assert.True(EngineLoop.RunUntil(() => !health.IsAlive, 2f));
            Assert.Equal(x, go.transform.position.x, 2);
            EngineLoop.Step(5);
            Assert.Equal(6, Object.FindObjectsOfType<BouncingMissileController>().Length);
            NoErrors();
        }

        // A slime that splits (once): hit, it gives way to two small slimes that jump out of it, safe from hits for a
        // moment, then to be hit, and gone if the King dies for good.
        [Fact]
        public void SlimeSplitsInTwo()
        {
            var s = King();
            GameObject Small(string name)
            {
                var small = EngineLoop.Prefab(name);
                Add<BoxCollider2D>(small).size = new Vector2(0.5f, 0.5f);
                Add<CorgiController>(small);
                Add<Health>(small, ("InitialHealth", 10), ("MaximumHealth", 10));
                Add<AutoRespawn>(small, ("AutoRespawnDuration", 5f));
                Add<DestroyIfKingDie>(small).enabled = false;
                return small;
            }
            var go = Body("Slime", new Vector3(6f, 0.5f, 0f));
            go.GetComponent<Health>().DelayBeforeDestruction = 0.5f;
            var slime = Add<SlimeController>(go, ("splitSlimeToRight", Small("SlimeRight")), ("splitSlimeToLeft", Small("SlimeLeft")),
                ("jumpHeight", 8f));
            go.SetActive(true);
            EngineLoop.Step(3);

            // No script calls the split: the slime's prefab wires it to its hit, with the slime's health.
            slime.splitSlime(go.GetComponent<Health>());
            slime.splitSlime(go.GetComponent<Health>());
            Assert.False(go.GetComponent<Health>().IsAlive);
            var smalls = Named("SlimeRight(").Concat(Named("SlimeLeft(")).Select(g => g.GetComponent<Health>()).ToList();
            Assert.Equal(2, smalls.Count);
            EngineLoop.Step(5);
            Assert.All(smalls, h => Assert.True(h.transform.position.y > 1f && h.Invulnerable && h.GetComponent<AutoRespawn>().AutoRespawnDuration == 0f));
            EngineLoop.Run(0.3f);
            Assert.All(smalls, h => Assert.True(!h.Invulnerable && h.GetComponent<DestroyIfKingDie>().enabled));

            s.LevelManager.KillPlayer(s.Character);
            EngineLoop.Step(2);
            Assert.Empty(Named("SlimeRight(").Concat(Named("SlimeLeft(")));
            NoErrors();
        }

        // The enemy optimizer: an enemy far from the camera is switched off (its brain, controller, body and scripts) and
        // comes back on when the camera reaches it.
        [Fact]
        public void OptimizerTurnsFarEnemiesOffAndBackOn()
        {
            var s = King();
            Add<MainCameraUtilities>(Camera.main.gameObject);
            var (go, piranha, attack) = Piranha(new Vector3(40f, 1.5f, 0f));
            var optimizer = Child(go, "Optimizer");
            optimizer.AddComponent<EnemyOptimizer>();
            var brain = go.GetComponent<AIBrain>();
            EngineLoop.Run(0.5f);
            Assert.False(piranha.enabled);
            Assert.False(brain.BrainActive);
            Assert.False(go.GetComponent<Character>().enabled || go.GetComponent<CorgiController>().enabled);
            Assert.False(go.GetComponent<DetectorLineAeternum>().enabled);

            // The King walks up to it: the camera follows him and the piranha wakes, sees him and comes.
            s.King.transform.position = new Vector3(34f, 1f, 0f);
            Assert.True(EngineLoop.RunUntil(() => piranha.enabled, 2f));
            Assert.True(brain.BrainActive && go.GetComponent<DetectorLineAeternum>().enabled && go.GetComponent<CorgiController>().enabled);
            EngineLoop.Run(0.5f);
            Assert.True(go.transform.position.x < 39.5f);
            NoErrors();
        }

        // The zone optimizers show their objects while the King is in the zone and hide them a while after he leaves,
        // though an enemy walks in meanwhile.
        [Fact]
        public void OptimizerZonesHideTheirObjectsAfterTheKingLeaves()
        {
            var s = King();
            var one = new GameObject("Decor");
            var many = new GameObject("Decors");
            GameObject Zone(float x)
            {
                var zone = BossArenaScene.Obj("Zone", x, 1f);
                BossArenaScene.Box<BoxCollider2D>(zone, 4f, 4f, true);
                return zone;
            }
            Add<OptimizeGameobject>(Zone(40f), ("gameobject", one));
            Add<OptimizeArrayGameobject>(Zone(50f), ("gameobjectArray", new[] { many }));
            foreach (var x in new[] { 40f, 50f })
            {
                s.King.transform.position = new Vector3(x, 1f, 0f);
                EngineLoop.Run(0.2f);
                s.King.transform.position = new Vector3(x + 6f, 1f, 0f);
                EngineLoop.Run(0.2f);
                Body("Walker", new Vector3(x, 1f, 0f)).SetActive(true);
            }
            Assert.True(one.activeSelf && many.activeSelf);
            EngineLoop.Run(5.5f);
            Assert.False(one.activeSelf || many.activeSelf);
            NoErrors();
        }

        // 1-3. The patrol turns at a wall and, avoiding falls, at the end of its ground, on a floor or (gravity turned up, as
        // the slimes walk) on a ceiling; it never walks off.
        [Fact]
        public void PatrolTurnsAtWallsAndHoles()
        {
            King();
            foreach (bool ceiling in new[] { false, true })
            {
                float y = ceiling ? 20f : 10f;
                var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Platforms") };
                ground.transform.position = new Vector3(45f, y, 0f);
                Add<BoxCollider2D>(ground).size = new Vector2(10f, 1f);
                var wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("Platforms") };
                wall.transform.position = new Vector3(40.5f, ceiling ? y - 2f : y + 2f, 0f);
                Add<BoxCollider2D>(wall).size = new Vector2(1f, 3f);
                var go = Body("Walker", new Vector3(44f, ceiling ? y - 1f : y + 1f, 0f));
                go.GetComponent<CharacterHorizontalMovement>().MovementSpeed = 4f;
                if (ceiling) go.GetComponent<CorgiController>().Parameters.Gravity = 30f;
                var patrol = Add<AIActionPatrolAeternum>(go, ("AvoidFalling", true));
                Brain(go, State("Patrol", new AIAction[] { patrol }));
                go.SetActive(true);

                float min = float.MaxValue, max = float.MinValue;
                for (int i = 0; i < 200; i++)
                {
                    EngineLoop.Step();
                    min = Mathf.Min(min, go.transform.position.x);
                    max = Mathf.Max(max, go.transform.position.x);
                }
                Assert.True(max > 48.5f && max < 50f, $"ceiling {ceiling}: {max}");
                Assert.True(min < 42.5f && min > 41.4f, $"ceiling {ceiling}: {min}");
                Assert.Equal(ceiling ? y - 1f : y + 1f, go.transform.position.y, 1);
                Object.Destroy(go);
                Object.Destroy(ground);
                Object.Destroy(wall);
                EngineLoop.Step();
            }
            NoErrors();
        }

        // An enemy dies once: hits and kills while it is dying (its death takes a moment) neither kill it again nor drop
        // more blood; revived, it can die again.
        [Fact]
        public void AnEnemyDiesOnlyOnce()
        {
            var s = King();
            var (go, piranha, attack) = Piranha(new Vector3(5f, 1.5f, 0f));
            var health = go.GetComponent<Health>();
            health.DelayBeforeDestruction = 0.5f;
            int deaths = 0;
            health.OnDeath += () => deaths++;
            EngineLoop.Step(3);

            health.Damage(40, s.King, 0f, 0f);
            health.Damage(40, s.King, 0f, 0f);
            health.Kill();
            EngineLoop.Run(1f);
            Assert.False(go.activeSelf);
            Assert.Equal(1, deaths);
            Assert.Equal(2, Named("HealingShard(").Count);

            go.GetComponent<AutoRespawn>().Revive();
            EngineLoop.Step(3);
            health.Damage(40, s.King, 0f, 0f);
            EngineLoop.Run(1f);
            Assert.Equal(2, deaths);
            Assert.Equal(4, Named("HealingShard(").Count);
            NoErrors();
        }

        // A dragon egg with one kind of enemy hatches it while the King is in its line, and hatches it again.
        [Fact]
        public void ADragonEggWithOneKindOfEnemyHatchesItAgain()
        {
            King();
            var hatchling = Add<Health>(EngineLoop.Prefab("Hatchling"), ("InitialHealth", 10), ("MaximumHealth", 10));
            Add<AIActionPatrolAeternum>(hatchling.gameObject);
            var go = Body("DragonEgg", new Vector3(5f, 1f, 0f));
            Set(go.GetComponent<Character>(), "InitialFacingDirection", Character.FacingDirections.Left);
            Add<DetectorLineAeternum>(go, ("DetectionDistance", 8f), ("RayWidth", 1f));
            Brain(go, State("Idle", new AIAction[0]));
            var config = System.Activator.CreateInstance(typeof(DragonEggSpawnerController).GetNestedType("EnemyConfig", System.Reflection.BindingFlags.NonPublic));
            Set(config, "enemy", hatchling);
            var enemies = System.Array.CreateInstance(config.GetType(), 1);
            enemies.SetValue(config, 0);
            Add<DragonEggSpawnerController>(go, ("maxEnemiesAlive", 3f), ("spawnCoolDown", 0.1f), ("trackingRadius", 5f),
                ("spawnPoint", go.transform), ("enemies", enemies));
            go.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => Named("Hatchling").Count == 2, 6f));
            NoErrors();
        }
    }
}
