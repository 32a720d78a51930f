/*
 * Builds the slime boss rooms and returns handles to the parts tests act on. QueenRoom wires three
 * SlimeBossController bodies that share the room's points and prefabs. The two halves are built
 * first, because the queen's split settings and each half's leftBoss and rightBoss all point at
 * them. OldRoom builds walls, doors and the finish, then either the first slime boss or the
 * splitting one, whose split prefabs must exist before it. SlimeBody gives each old-room boss an
 * inactive Corgi body, and Bodies copies that body's components into the controller's fields and
 * wakes it, except for split prefabs.
 */
using DG.Tweening;
using Fungus;
using MoreMountains.CorgiEngine;
using UnityEngine;
using static Tests.Scenes.BossArena;
using static Tests.Scenes.KingScene;

namespace Tests.Scenes
{
    // The slime rooms: the Slime Queen's, and the old slime room with its doors and its end.
    public class BossSlimeScene
    {
        /// <summary>
        /// Set only by QueenRoom; Left and Right are the two halves.
        /// </summary>
        public SlimeBossController Queen, Left, Right;
        /// <summary>
        /// Set by both rooms.
        /// </summary>
        public Transform KingPosition;
        /// <summary>
        /// Turns true once the queen's flowchart runs its After block.
        /// </summary>
        public bool AfterRun;

        // The Slime Queen's room: the queen (tag BossSlime, moving by her jumps) and her two halves (inactive until she
        // splits) sharing the room's points, spit, drop and small slime prefabs; short settings; her flowchart's After block.
        public static BossSlimeScene QueenRoom()
        {
            var s = new BossSlimeScene();
            var room = Obj("SlimeQueenRoom");
            var flowchart = Add<Flowchart>(Obj("SlimeFlowchart", room));
            Block(flowchart, "After", () => s.AfterRun = true);
            s.KingPosition = Point(room, "KingPosition", -12f, 1f);
            // Worked layout: the outer points are at x -15 and 15 and the inner ones at -8 and 8,
            // all at y 2, with the split point at the center. The King's point, at x -12, lies
            // between the left pair.
            Transform left = Point(room, "Left", -15f, 2f), left2 = Point(room, "Left2", -8f, 2f), right = Point(room, "Right", 15f, 2f),
                right2 = Point(room, "Right2", 8f, 2f), split = Point(room, "Split", 0f, 2f);
            // One small slime, one spit and one drop serve every role below, on both sides and for
            // Mythic too.
            var small = SmallSlime("SmallSlime");
            var spit = Slime("Spit", "Untagged");
            var drop = EngineLoop.Prefab("AcidDrop");

            SlimeBossController Boss(string name, bool main)
            {
                // Each boss stays inactive while its controller is added and filled, so it wakes
                // with every config already set.
                var go = Obj(name, room, 0f, 2f);
                go.SetActive(false);
                go.tag = "BossSlime";
                Add<BoxCollider2D>(go).size = new Vector2(4f, 4f);
                Add<Animator>(go);
                Add<Health>(go, ("DestroyOnDeath", false));
                Add<FeedbacksUtils>(go);
                // Every state jumps with a linear ease, force 5 and duration 0.3. The jump and
                // spit states each repeat twice, and the waits are 0.1, so a test fight runs
                // quickly.
                return Add<SlimeBossController>(go, ("enemyBody", Obj("Body", go, 0f, 2f)), ("codeTransform", go.transform), ("normalHealth", 600),
                    ("bossRushHealth", 2000), ("mainBoss", main), ("deathParticles", new ParticleSystem[0]), ("leftPosition", left), ("leftPosition2", left2),
                    ("rightPosition", right), ("rightPosition2", right2), ("flowchart", flowchart),
                    ("spawnStateConfig", new SlimeBossController.SpawnStateConfig { jumpEase = Ease.Linear, jumpForce = 5f, jumpDuration = 0.3f, timeAfter = 0.1f }),
                    ("jumpsStateConfig", new SlimeBossController.JumpsStateConfig { jumpEase = Ease.Linear, jumpForce = 5f, jumpDuration = 0.3f, jumpsAmount = 2,
                        timeBetweenJumps = 0.1f, timeAfter = 0.1f, mythicWavePrefab = EngineLoop.Prefab("SlimeWave"), mythicFloorLevelReference = room.transform }),
                    ("spitStateConfig", new SlimeBossController.SpitStateConfig { jumpEase = Ease.Linear, jumpForce = 5f, jumpDuration = 0.3f, spitAmount = 2,
                        spitForce = 10f, timeBetweenSpits = 0.1f, timeAfter = 0.1f, rightSpitPrefab = spit, leftSpitPrefab = spit, spitSpawn = go.transform }),
                    ("acidRainStateConfig", new SlimeBossController.AcidRainStateConfig { jumpEase = Ease.Linear, jumpForce = 5f, jumpDuration = 0.3f,
                        rainDuration = 0.6f, timeBetweenDrops = 0.1f, timeAfter = 0.1f, dropPrefab = drop, dropPrefabMythic = drop, leftPosition = left, rightPosition = right }),
                    ("deathStateConfig", new SlimeBossController.DeathStateConfig { spawnHorizontalForce = 5f, spawnVerticalForce = 5f,
                        slimeToLeft = small, slimeToRight = small }),
                    ("hitConfig", new SlimeBossController.HitConfig { spawnHorizontalForce = 5f, spawnVerticalForce = 5f, chanceDropEnemy = 100,
                        slimeToLeft = small, slimeToRight = small, slimeToLeftMythic = small, slimeToRightMythic = small }));
            }

            s.Left = Boss("SlimeLeft", false);
            s.Right = Boss("SlimeRight", false);
            // Each half gets references to both halves, itself included, which can only be done
            // once both exist.
            foreach (var half in new[] { s.Left, s.Right }) { Set(half, "leftBoss", s.Left); Set(half, "rightBoss", s.Right); }
            s.Queen = Boss("SlimeQueen", true);
            // Only the queen gets the split and main death settings. They are set while she is
            // still inactive, so she wakes with them.
            Set(s.Queen, "splitStateConfig", new SlimeBossController.SplitStateConfig { jumpEase = Ease.Linear, jumpForce = 5f, jumpDuration = 0.3f,
                leftBoss = s.Left, rightBoss = s.Right, splitPosition = split });
            Set(s.Queen, "mainDeathStateConfig", new SlimeBossController.MainDeathStateConfig { kingPosition = s.KingPosition });
            // Only the queen is woken here; the halves stay inactive.
            s.Queen.gameObject.SetActive(true);
            return s;
        }

        /// <summary>
        /// Boss, Room and the doors are set only by OldRoom.
        /// </summary>
        public GameObject Boss;
        public Animator Room;
        public MovingPlatform LeftDoor, RightDoor;

        // The old slime room: walls at both ends, its corners (found by name), doors that close behind the King, the doors'
        // controller and the room's end that waits for the last BossSlime. With `oldBoss` the room holds the first slime boss
        // (driven by its animator's events); else the slime that splits in two, and then into small slimes.
        public static BossSlimeScene OldRoom(bool oldBoss)
        {
            var s = new BossSlimeScene();
            var room = Obj("SlimeRoom");
            s.Room = Add<Animator>(room);
            // Worked size: each wall is centered at y 5 and 12 high, so it spans y -1 to 11 at x
            // -20 and 20. The doors sit one unit inside them, at x -19 and 19.
            foreach (var x in new[] { -20f, 20f })
            {
                var wall = Obj("Wall" + x, room, x, 5f);
                wall.layer = LayerMask.NameToLayer("Platforms");
                Add<BoxCollider2D>(wall).size = new Vector2(1f, 12f);
            }
            Transform left = Point(room, "LeftPosition", -15f, 1.5f), right = Point(room, "RightPosition", 15f, 1.5f);
            s.KingPosition = Point(room, "KingPosition", -10f, 1f);
            s.LeftDoor = Add<MovingPlatform>(Obj("LeftDoor", room, -19f, 3f));
            s.RightDoor = Add<MovingPlatform>(Obj("RightDoor", room, 19f, 3f));
            Add<BossSlimeDoorsController>(Obj("Doors", room), ("rigthDoor", s.RightDoor), ("leftDoor", s.LeftDoor));
            Add<BossSlimeFinish>(Obj("Finish", room), ("bossRoom", s.Room), ("kingPosition", s.KingPosition.gameObject));

            // Both spits and the falling ball are shared by whichever boss is built.
            var spitRight = Slime("BallSpitRight", "Untagged").gameObject;
            var spitLeft = Slime("BallSpitLeft", "Untagged").gameObject;
            var ball = EngineLoop.Prefab("FallingBall");
            var impact = EngineLoop.Prefab("JumpImpact");
            if (oldBoss)
            {
                // The first boss stands at x 10 and gets the side points as fixed Vector3
                // positions, while the splitting boss below gets the Transforms themselves.
                var boss = s.Boss = SlimeBody(Obj("BossSlime", room, 10f, 1.5f));
                var c = Add<BossSlimeController>(boss, ("fallingBall", ball), ("ballSpit", spitLeft), ("spitSpeed", 10f), ("jumpForce", 6f),
                    ("maxHorizontalForce", 5f), ("leftPosition", left.position), ("rightPosition", right.position), ("numberOfShots", 2));
                // Bodies wakes the first boss, and the room returns early without building any
                // split prefabs.
                Bodies(c, boss);
                Add<BossSlimeAnimatorController>(Obj("Model", boss), ("_BossSlimeController", c));
                return s;
            }
            // The same small slime goes to both sides of each split.
            var smallSlime = SmallSlime("SmallSlime").gameObject;
            GameObject Split(string name)
            {
                var split = SlimeBody(EngineLoop.Prefab(name));
                // Only a prefab name ending in Right turns to face right; any other keeps the left
                // facing that SlimeBody gives.
                if (name.EndsWith("Right")) Set(split.GetComponent<Character>(), "InitialFacingDirection", Character.FacingDirections.Right);
                Bodies(Add<SplitBossSlimeController>(split, ("splitSlimeToRight", smallSlime), ("splitSlimeToLeft", smallSlime),
                    ("JumpImpactPosition", Obj("ImpactPosition", split)), ("fallingBall", ball), ("ballSpitRight", spitRight), ("ballSpitLeft", spitLeft),
                    ("JumpImpact", impact), ("SlimeExplosion", EngineLoop.Prefab("SlimeExplosion"))), split);
                return split;
            }
            // The splitting boss is built after both split prefabs, because its splitSlimeToLeft
            // and splitSlimeToRight fields take them.
            var go = s.Boss = SlimeBody(Obj("NewBossSlime", room, 0f, 1.5f));
            var slime = Add<NewBossSlimeController>(go, ("fallingBall", ball), ("ballSpitRight", spitRight), ("ballSpitLeft", spitLeft),
                ("splitSlimeToLeft", Split("SplitBossSlimeFacingLeft")), ("splitSlimeToRight", Split("SplitBossSlimeFacingRight")), ("jumpImpact", impact),
                ("spriteRenderer", go.GetComponent<SpriteRenderer>()), ("jumpMaterial", new Material((Shader)null)), ("leftPosition", left),
                ("rightPosition", right), ("splitPosition", Point(room, "SplitPosition", 0f, 1.5f)), ("jumpImpactPosition", Point(go, "ImpactPosition", 0f, 0f)),
                ("childRightPos", Point(go, "ChildRight", 2f, 1.5f)), ("childLeftPos", Point(go, "ChildLeft", -2f, 1.5f)));
            Bodies(slime, go);
            return s;
        }

        // A slime boss's Corgi body (tag BossSlime), facing left as it comes, with its four sounds.
        static GameObject SlimeBody(GameObject go)
        {
            // Kept inactive so that all of its components are in place before any of them wakes;
            // Bodies activates it later.
            go.SetActive(false);
            go.tag = "BossSlime";
            go.layer = LayerMask.NameToLayer("Enemies");
            Add<BoxCollider2D>(go).size = new Vector2(3f, 3f);
            Add<CorgiController>(go);
            Add<Character>(go, ("InitialFacingDirection", Character.FacingDirections.Left));
            Add<CharacterHorizontalMovement>(go, ("MovementSpeed", 3f));
            Add<CharacterJump>(go);
            Add<Health>(go, ("InitialHealth", 200), ("MaximumHealth", 200), ("DestroyOnDeath", false));
            Add<Animator>(go);
            Add<SpriteRenderer>(go);
            for (int i = 0; i < 4; i++) go.AddComponent<AudioSource>();
            return go;
        }

        // The controller's references to its own body's parts, as its prefab holds them.
        static void Bodies(MonoBehaviour c, GameObject go)
        {
            // Worked names: for a split or first boss controller, "character" becomes
            // "_character", while the splitting boss keeps "character". The animator field is
            // never prefixed, and health is not set on the first boss's controller.
            bool split = c is SplitBossSlimeController, old = c is BossSlimeController;
            string P(string name) => split || old ? "_" + name : name;
            Set(c, P("character"), go.GetComponent<Character>());
            Set(c, P("characterJump"), go.GetComponent<CharacterJump>());
            Set(c, P("characterHorizontalMovement"), go.GetComponent<CharacterHorizontalMovement>());
            Set(c, P("corgiController"), go.GetComponent<CorgiController>());
            if (!old) Set(c, P("health"), go.GetComponent<Health>());
            Set(c, "animator", go.GetComponent<Animator>());
            // Split prefabs stay inactive here.
            if (!split) go.SetActive(true);
        }

        // A body of slime thrown out by the bosses: a Corgi body that falls and slides.
        static CorgiController Slime(string name, string tag)
        {
            // Built from a prefab rather than a scene object, with its tag chosen by the caller.
            var go = EngineLoop.Prefab(name);
            go.tag = tag;
            Add<BoxCollider2D>(go).size = new Vector2(1f, 1f);
            return Add<CorgiController>(go);
        }

        // The small slimes that the bosses leave: enemies with a health, tagged for the queen's death to kill them.
        static CorgiController SmallSlime(string name)
        {
            var c = Slime(name, "BossSlimeEnemy");
            // Small slimes have 10 health, against 200 for a boss body.
            Add<Health>(c.gameObject, ("InitialHealth", 10), ("MaximumHealth", 10));
            return c;
        }
    }
}
