/*
 * Builds the lesser bosses and minibosses one at a time, each on its own object, and returns the
 * parts a test drives or checks. Several of them run on a Corgi AIBrain whose states come from
 * State: one action each, with a TimeInState decision that moves to a named next state after fixed
 * seconds, so the brain cycles through attacks on a timer. Each enemy is built with its object
 * inactive and turned on only once every component and field is in place. Flyer is the shared body
 * that the Mec Defensor, the Mini Chaos and the queens start from, and Missile is the shared enemy
 * shot.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using static Tests.Scenes.BossArenaScene;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // The Corgi brain's time-in-state decision, as the minibosses' prefabs use it (the asset's own, not called by the game's code).
    public class TimeInState : AIDecision
    {
        /// <summary>
        /// Seconds in the current state. With 0, the decision is true on the first check.
        /// </summary>
        public float Duration;
        /// <summary>
        /// Uses &gt;=, so a state of Duration 1 passes once a full second has gone by, not after
        /// it.
        /// </summary>
        public override bool Decide() => _brain.TimeInThisState >= Duration;
    }

    // The lesser bosses and minibosses as their prefabs hold them, in the King's level. Short waits of their own settings.
    public static class BossLesserScene
    {
        // A brain state of one action that moves on to the next state after some seconds.
        public static AIState State(GameObject go, string name, AIAction action, float seconds, string next)
        {
            // The state holds exactly one action and one transition. Only TrueState is set, so
            // while the decision is false the brain stays where it is.
            var state = new AIState { StateName = name };
            state.Actions.Add(action);
            // The decision sits on its own child object named after the state, and TrueState names
            // the next state by string, so it has to match a StateName added to the same brain.
            state.Transitions.Add(new AITransition { Decision = Add<TimeInState>(Obj(name + "Decision", 0f, 0f, go), ("Duration", seconds)), TrueState = next });
            return state;
        }

        public static MissileController Missile(string name)
        {
            var m = EngineLoop.Prefab(name);
            // The layer is set by name, so the project has to define EnemyProjectiles.
            m.layer = LayerMask.NameToLayer("EnemyProjectiles");
            Box<CircleCollider2D>(m, 0.5f, 0.5f, true);
            // Speed 10, turning 90 degrees a second, living 2 seconds. Shared by the Titan Cow,
            // the skeleton queen's spit and the undersea miniboss's bullets.
            return Add<MissileController>(m, ("speed", 10f), ("rotationSpeed", 90f), ("timeAlive", 2f));
        }

        // The Spatial Titan Cow: a body that only its weak point's hits hurt, and a brain that aims and fires missiles, sweeps
        // its laser, sends electro shocks and turns around.
        public static (Health body, Health weak, GameObject shock) TitanCow()
        {
            // Kept inactive until all the states and controllers are added at the end.
            var cow = Obj("SpatialTitanCow", 8f, 2f, null, "Enemies");
            cow.SetActive(false);
            Box<BoxCollider2D>(cow, 4f, 3f);
            // The body is marked invulnerable; the weak point gets a Health with default values.
            var body = Add<Health>(cow, ("InitialHealth", 50), ("MaximumHealth", 50), ("Invulnerable", true));
            cow.AddComponent<Character>();
            var weak = Obj("WeakPoint", 11f, 4f, cow, "Enemies");
            Box<BoxCollider2D>(weak, 1f, 1f);
            weak.AddComponent<Health>();
            var shock = Obj("ElectroShock", 8f, 2f, cow);
            shock.SetActive(false);
            var laser = Obj("Laser", 8f, 3f, cow);
            laser.SetActive(false);
            var aim = Obj("AimLaser", 8f, 3f, cow);
            aim.SetActive(false);
            var brain = cow.AddComponent<AIBrain>();
            // Brain states in list order: Missile for 1 s, Laser for 1 s, ElectroShock for 2 s,
            // TurnAround for 0.1 s, then back to Missile, a 4.1 second loop.
            brain.States.Add(State(cow, "Missile", Add<SpatialTitanCowMissileController>(cow, ("aimTime", 0.3f), ("timeBetweenShots", 0.3f),
                ("rotationSpeed", 180f), ("barrel", Obj("Barrel", 8f, 3f, cow).transform), ("laser", aim.transform),
                ("missileSpawn", Obj("MissileSpawn", 8f, 4f, cow).transform), ("missilePrefab", Missile("TitanMissile"))), 1f, "Laser"));
            brain.States.Add(State(cow, "Laser", Add<SpatialTitanCowLaserController>(cow, ("timeBetweenAttacks", 0.1f), ("rotationSpeed", 400f),
                ("laser", laser.transform)), 1f, "ElectroShock"));
            brain.States.Add(State(cow, "ElectroShock", Add<SpatialTitanCowElectroShockController>(cow, ("timeBetweenAttacks", 0.2f),
                ("electroShock", shock)), 2f, "TurnAround"));
            brain.States.Add(State(cow, "TurnAround", cow.AddComponent<SpatialTitanCowTurnAroundController>(), 0.1f, "Missile"));
            cow.AddComponent<SpatialTitanCowHealthController>();
            cow.SetActive(true);
            // The weak point's Health is fetched again because its AddComponent result was not
            // kept.
            return (body, weak.GetComponent<Health>(), shock);
        }

        // A flying enemy's body: its health, animator, character (facing left), controller and fly ability.
        public static GameObject Flyer(string name, float x, float y, int health, float w = 2f, float h = 2f)
        {
            var go = Obj(name, x, y, null, "Enemies");
            // Left inactive on return. Each caller has to turn the object on after adding its own
            // parts.
            go.SetActive(false);
            Box<BoxCollider2D>(go, w, h);
            go.AddComponent<Animator>();
            Add<Health>(go, ("InitialHealth", health), ("MaximumHealth", health));
            Add<Character>(go, ("InitialFacingDirection", Character.FacingDirections.Left));
            go.AddComponent<CorgiController>();
            Add<CharacterFly>(go, ("FlySpeed", 2f));
            return go;
        }

        // The Mec Defensor: its line detector opens its shield when the King comes in sight, the shield's health takes his hits.
        public static MecDefensorController MecDefensor()
        {
            // 30 health, at x = 5 and y = 1.5. The shield below sits on the same point.
            var mec = Flyer("MecDefensor", 5f, 1.5f, 30);
            Add<DetectorLineAeternum>(mec, ("DetectionDistance", 8f));
            var shield = Obj("Shield", 5f, 1.5f, mec, "Enemies");
            Box<BoxCollider2D>(shield, 2.5f, 2.5f);
            // Added before the shield so that the shield's defensorController field can point to
            // it.
            var controller = mec.AddComponent<MecDefensorController>();
            Add<MecDefensorShield>(shield, ("shieldAnimator", shield.AddComponent<Animator>()),
                ("shieldHealth", Add<Health>(shield, ("Invulnerable", true))), ("impactTargetPivot", Obj("ImpactPivot", 5f, 1.5f, shield).transform),
                ("defensorController", controller), ("impactFeedbacks", Add<MMFeedbacks>(Obj("Impact", 5f, 1.5f, shield))));
            // The controller was added without field values, so its three fields are written here,
            // on the still inactive object, before it wakes.
            Set(controller, "shieldRecoveryTime", 1f);
            Set(controller, "animator", mec.GetComponent<Animator>());
            Set(controller, "shield", shield.GetComponent<MecDefensorShield>());
            mec.SetActive(true);
            return controller;
        }

        // A Cosmos Mini Chaos (the caster, or the melee one that throws itself at the King): a flyer on its path with its
        // gravity, line detector and respawn, its four elements enabled.
        public static GameObject MiniChaos(string name, float x, bool faceRight)
        {
            // 20 health at y = 1.5. Not turned on here; MiniChaos() turns both instances on.
            var go = Flyer(name, x, 1.5f, 20);
            // Not destroyed on death, so the object stays for the AutoRespawn added below.
            go.GetComponent<Health>().DestroyOnDeath = false;
            // Replaces the left-facing direction that Flyer set with the one asked for.
            Set(go.GetComponent<Character>(), "InitialFacingDirection", faceRight ? Character.FacingDirections.Right : Character.FacingDirections.Left);
            // The body type is written through its serialized field, so the rigidbody is kinematic
            // from the start.
            Add<Rigidbody2D>(go, ("m_BodyType", RigidbodyType2D.Kinematic));
            go.AddComponent<CharacterGravity>();
            // Two path points: a default one and one 3 units up.
            Add<MMPath>(go).PathElements.AddRange(new[] { new MMPathMovementElement(), new MMPathMovementElement { PathElementPosition = Vector3.up * 3f } });
            go.AddComponent<AutoRespawn>();
            Add<DetectorLineAeternum>(go, ("DetectionDistance", 8f));
            return go;
        }

        public static (CosmosMiniChaosEnemyController caster, CosmosMiniChaosMeleeEnemyController melee) MiniChaos()
        {
            // The ice shrapnel: a small trigger that bounces at speed 5 for 1 second. The caster's
            // shot and the melee enemy both use it, 3 pieces at a time.
            var shrapnel = EngineLoop.Prefab("IceShrapnel");
            Add<Rigidbody2D>(shrapnel);
            Box<CircleCollider2D>(shrapnel, 0.3f, 0.3f, true);
            Add<BouncingMissileController>(shrapnel, ("speed", 5f), ("timeAlive", 1f));
            var shot = EngineLoop.Prefab("MiniChaosShot");
            shot.layer = LayerMask.NameToLayer("EnemyProjectiles");
            Add<Rigidbody2D>(shot);
            Box<CircleCollider2D>(shot, 0.5f, 0.5f, true);
            shot.AddComponent<DamageOnTouch>();
            // Each element form is a hidden child of the shot.
            GameObject Form(string n) { var f = Obj(n, 0f, 0f, shot); f.SetActive(false); return f; }
            Add<CosmosMiniChaosProjectileController>(shot, ("speed", 10f), ("timeAlive", 0.5f), ("iceShrapnelCount", 3),
                ("iceShrapnelPrefab", shrapnel.GetComponent<BouncingMissileController>()),
                ("fireObject", Form("Fire")), ("iceObject", Form("Ice")), ("darknessObject", Form("Darkness")), ("lightObject", Form("Light")));
            // All four flags combined, so every element is enabled.
            var all = CosmosMiniChaosEnemyController.State.Fire | CosmosMiniChaosEnemyController.State.Ice
                | CosmosMiniChaosEnemyController.State.Darkness | CosmosMiniChaosEnemyController.State.Light;

            var caster = MiniChaos("MiniChaos", 6f, false);
            var c = Add<CosmosMiniChaosEnemyController>(caster, ("enabledStates", all), ("projectilePrefab", shot.GetComponent<CosmosMiniChaosProjectileController>()),
                ("projectileSpawn", Obj("Spawn", 5f, 1.5f, caster).transform), ("castingSpeed", 0.3f));
            var meleeGo = MiniChaos("MiniChaosMelee", -6f, true);
            // The melee projectile part starts disabled.
            Add<CosmosMiniChaosMeleeProjectileController>(meleeGo, ("speed", 6f)).enabled = false;
            var hurt = Obj("DamageArea", -6f, 1.5f, meleeGo);
            Box<BoxCollider2D>(hurt, 2f, 2f, true);
            // The damage area hits only the Player layer, for 10.
            Add<DamageOnTouch>(hurt, ("TargetLayerMask", (LayerMask)LayerMask.GetMask("Player")), ("DamageCaused", 10));
            // The melee controller has its own State enum, so the flags are converted through int
            // and keep the same bit values.
            var m = Add<CosmosMiniChaosMeleeEnemyController>(meleeGo, ("enabledStates", (CosmosMiniChaosMeleeEnemyController.State)(int)all),
                ("iceShrapnelCount", 3), ("iceShrapnelPrefab", shrapnel.GetComponent<BouncingMissileController>()));
            caster.SetActive(true);
            meleeGo.SetActive(true);
            return (c, m);
        }

        // A Mini Chaos light: a circle of light that kills the King when he is not wholly inside it.
        public static KillPlayerOnTouch MiniChaosLight(Vector3 at)
        {
            var light = Obj("MiniChaosLight", at.x, at.y);
            // Inactive while the collider, kill script and light script go on, then turned on at
            // once.
            light.SetActive(false);
            // A trigger circle 6 wide; the light's border is 0.5.
            Box<CircleCollider2D>(light, 6f, 6f, true);
            var kill = light.AddComponent<KillPlayerOnTouch>();
            Add<CosmosMiniChaosLight>(light, ("borderSize", 0.5f));
            light.SetActive(true);
            return kill;
        }

        // The flying queens: the new one (its line detector looks wide below it) lays eggs where it hovers and flies off; the
        // skeleton queen's brain lays an egg, then spits a shot at the King. Their eggs fall and hatch an enemy on landing.
        public static (NewFlyingQueenController queen, GameObject skeleton) FlyingQueens()
        {
            // One egg prefab shared by both queens. Its CorgiController is added inline and put
            // into _corgiController, and it hatches the EggEnemy prefab.
            var egg = EngineLoop.Prefab("QueenEgg");
            Box<BoxCollider2D>(egg, 0.5f, 0.5f, true);
            Add<EggFlyingQueenController>(egg, ("_corgiController", egg.AddComponent<CorgiController>()), ("eggEnemy", Prefab<Health>("EggEnemy").gameObject));

            var q = Flyer("FlyingQueen", 6f, 6f, 20);
            q.AddComponent<AIBrain>();
            // Detection reaches 12 and the ray is 14 wide.
            Add<DetectorLineAeternum>(q, ("DetectionDistance", 12f), ("RayWidth", 14f));
            var queen = Add<NewFlyingQueenController>(q, ("eggPrefab", egg), ("eggSpawnPosition", Obj("EggSpawn", 6f, 5f, q).transform), ("eggSpawnRate", 1f));

            var sk = Flyer("SkeletonQueen", -6f, 6f, 20);
            var brain = sk.AddComponent<AIBrain>();
            // The skeleton queen loops: DropEgg for 1.5 s, then Attack for 2 s, then DropEgg
            // again.
            brain.States.Add(State(sk, "DropEgg", Add<AIActionFlyingQueenDropEgg>(sk, ("eggPrefab", egg), ("eggSpawnPoint", Obj("EggSpawn", -6f, 5f, sk).transform),
                ("eggLayFeedbacks", Add<MMFeedbacks>(Obj("EggLay", 0f, 0f, sk))),
                ("preEggLayFeedbacks", Add<MMFeedbacks>(Obj("PreEggLay", 0f, 0f, sk)))), 1.5f, "Attack"));
            brain.States.Add(State(sk, "Attack", Add<AIActionFlyingEnemyAttack>(sk, ("maxMouthAngle", 45f), ("projectilePrefab", Missile("QueenSpit")),
                ("spawnPoint", Obj("Mouth", -6f, 5.5f, sk).transform)), 2f, "DropEgg"));
            q.SetActive(true);
            sk.SetActive(true);
            return (queen, sk);
        }

        // The undersea miniboss: a walker whose line detector stops it to attack with its laser, its rays and its bullet hell.
        public static UnderseaMiniBossEnemyController UnderseaMiniBoss()
        {
            var go = Obj("UnderseaMiniBoss", 6f, 1.5f, null, "Enemies");
            // Inactive until the controller and its laser parts are set up.
            go.SetActive(false);
            Box<BoxCollider2D>(go, 2f, 3f);
            go.AddComponent<Animator>();
            Add<Health>(go, ("InitialHealth", 30), ("MaximumHealth", 30), ("DestroyOnDeath", false));
            Add<Character>(go, ("InitialFacingDirection", Character.FacingDirections.Left));
            go.AddComponent<CorgiController>();
            go.AddComponent<CharacterHorizontalMovement>();
            go.AddComponent<AutoRespawn>();
            Add<DetectorLineAeternum>(go, ("DetectionDistance", 10f));
            var laser = Obj("Laser", 5f, 2f, go);
            Obj("ImpactParticles", 5f, 2f, laser).AddComponent<ParticleSystem>();
            var hit = Obj("LaserSprite", 5f, 2f, laser, "EnemyProjectiles");
            // The laser's collider starts disabled.
            var collider = Box<BoxCollider2D>(hit, 10f, 0.5f, true);
            collider.enabled = false;
            // A laser move speed of 0 keeps the laser still. The laser stops at the Platforms
            // layer up to 20 units away, and the bullet-hell shot is the shared Missile prefab's
            // object.
            var m = Add<UnderseaMiniBossEnemyController>(go, ("timeBetweenAttacks", 0.3f), ("patrolSpeed", 2f), ("laserMoveSpeed", 0f),
                ("laserPointingDuration", 0.2f), ("laserShotDuration", 0.3f), ("laserDisappearDuration", 0.2f), ("laserMaxDistance", 20f),
                ("laserHitLayers", (LayerMask)LayerMask.GetMask("Platforms")), ("laserSprite", hit.AddComponent<SpriteRenderer>()),
                ("laserAnimator", laser.AddComponent<Animator>()), ("laserCollider", collider), ("laserImpact", Obj("LaserImpact", 0f, 2f, go).transform),
                ("raysTimeBefore", 0.2f), ("raysTimeAfter", 0.2f), ("bhTimeBeforeShooting", 0.2f), ("bhTimeAfterShooting", 0.2f), ("bhBurstDuration", 0.5f),
                ("bhShotSpawner", Obj("ShotSpawner", 5f, 2f, go).transform), ("bhBulletPrefab", Missile("MiniBossBullet").gameObject));
            go.SetActive(true);
            return m;
        }
    }
}
