/*
 * Exercises the level puzzles in a built world scene, each through its real components. Static
 * helpers build each puzzle's objects in code and set their private fields through Add, Place and
 * Set. They also wire the puzzles' Unity events to the objects they open or to play counters. The
 * tests drive the puzzles with flying shots, Rewired input or direct method calls. They advance
 * the engine with Step, Run, RunUntil and WalkUntil, and check both the scene and the ESAsync
 * keys. Several tests rebuild the scene to check that a saved state is restored on the next start.
 */
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using Rewired;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Tests.Scenes.KingScene;
using static Tests.Scenes.WorldScene;

namespace Tests
{
    public class PuzzleTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public PuzzleTests(ITestOutputHelper o) { _out = o; }

        /// <summary>
        /// Every test ends with this check, which hands the xunit output helper to AssertNoErrors.
        /// </summary>
        void NoErrors() => AssertNoErrors(_out);

        // Something the King throws or swings, flying at a speed through the level.
        static GameObject Shot(string name, Vector3 from, Vector2 velocity, string tag = "Untagged", string layer = "Default")
        {
            // The shot's box is 0.3 × 0.3. Its tag, layer and velocity are all set before it is
            // switched on, so it enters the scene already marked and moving.
            var go = Thing(name, from, true, new Vector2(0.3f, 0.3f));
            go.tag = tag;
            go.layer = LayerMask.NameToLayer(layer);
            go.AddComponent<Rigidbody2D>().velocity = velocity;
            go.SetActive(true);
            return go;
        }

        // A light switch of two lamps, both needed, that opens a gate.
        static LightSwitch LightSwitch(GameObject gate, bool timer)
        {
            // The root stays inactive while the lamps and the switch are added, so none of their
            // components starts until the fields and the event are set. It is switched on last.
            var root = new GameObject("GateSwitch");
            root.SetActive(false);
            for (int i = 0; i < 2; i++)
            {
                // The lamps sit at (4, 3) and (10, 3), on the path of a shot fired along y = 3.
                // Each lamp is given the timer flag and a 0.5 s time.
                var lamp = Thing("Lamp" + i, new Vector3(4f + 6f * i, 3f, 0f));
                lamp.transform.SetParent(root.transform);
                Add<Animator>(Child(lamp, "Sprite"));
                Add<LightSwitchTrigger>(lamp, ("timer", timer), ("time", 0.5f));
                lamp.SetActive(true);
            }
            // allRequired makes both lamps needed. With save on, the test reads the state back
            // under "GateSwitch", the root's name, plus the level.
            var lightSwitch = Add<LightSwitch>(root, ("allRequired", true), ("save", true), ("nameGO", "Gate"));
            // Opening the gate means the enable actions deactivate the gate object.
            Event(lightSwitch, "enableActions").AddListener(() => gate.SetActive(false));
            root.SetActive(true);
            return lightSwitch;
        }

        // Light arrows light the lamps: lamps lit by a timer go out again, so they must be lit together; lit together, the
        // gate opens and the switch is saved, and the next time the level starts it is open.
        [Fact]
        public void LightArrowsLightTheSwitchThatOpensTheGateAndIsSaved()
        {
            WorldScene.Build();
            var gate = new GameObject("Gate");
            var timed = LightSwitch(gate, true);
            // At 5 units/s from x = 2, the arrow reaches the lamps at about 0.4 s and 1.6 s. The
            // 1.2 s between them is longer than the 0.5 s time, so the timed pair is never lit
            // together and the gate stays shut.
            Shot("LightArrow", new Vector3(2f, 3f, 0f), new Vector2(5f, 0f), "LightArrow");
            EngineLoop.Run(3f);
            Assert.True(gate.activeSelf);
            // The timed switch is removed so its lamps cannot react to the second arrow.
            Object.Destroy(timed.gameObject);

            LightSwitch(gate, false);
            Shot("LightArrow", new Vector3(2f, 3f, 0f), new Vector2(5f, 0f), "LightArrow");
            EngineLoop.Run(3f);
            Assert.False(gate.activeSelf);
            Assert.True(ESAsync.Load("GateSwitch" + Level, false));

            // The scene is rebuilt but the saved key remains. With no arrow at all, the new switch
            // is expected open and Used within 0.5 s.
            WorldScene.Build();
            var gate2 = new GameObject("Gate");
            var saved = LightSwitch(gate2, false);
            EngineLoop.Run(0.5f);
            Assert.False(gate2.activeSelf);
            Assert.True(saved.Used);
            NoErrors();
        }

        // Feedbacks that count their plays.
        static MMFeedbacks Counted(string name, System.Action played)
        {
            var go = new GameObject(name);
            // The listener is on MMFeedbackEvents, which is added before MMFeedbacks. It calls
            // played on every play of the returned feedbacks.
            Add<MMFeedbackEvents>(go).PlayEvents.AddListener(() => played());
            return Add<MMFeedbacks>(go);
        }

        // The light switch code 4-1-9-3-6 (each number from its switch's event): right, the correct feedback; one wrong
        // number, the wrong one at the end; the King's respawn starts the code again.
        [Fact]
        public void TheLightSwitchCodeIsCheckedAndResetOnRespawn()
        {
            var s = WorldScene.Build();
            int right = 0, wrong = 0;
            var puzzle = Place<LightSwitchPuzzle>("LightSwitchPuzzle", Vector3.zero, ("correctFeedBack", Counted("Correct", () => right++)),
                ("wrongFeedBack", Counted("Wrong", () => wrong++)));
            // Four numbers including a wrong one are entered, then the King respawns. Without the
            // respawn clearing them, the five numbers that follow would be added after these and
            // the right code would not be recognised.
            foreach (var n in new[] { 4, 1, 7, 3 }) puzzle.SetNextNumber(n);
            s.Spawn.SpawnPlayer(s.Character);
            foreach (var n in new[] { 4, 1, 9, 3, 6 }) puzzle.SetNextNumber(n);
            // The unfinished 4-1-7-3 played neither feedback, and the full right code played the
            // correct one once.
            Assert.Equal((1, 0), (right, wrong));
            s.Spawn.SpawnPlayer(s.Character);
            // After another respawn, a wrong last number plays the wrong feedback once, at the
            // fifth number.
            foreach (var n in new[] { 4, 1, 9, 3, 5 }) puzzle.SetNextNumber(n);
            Assert.Equal((1, 1), (right, wrong));
            NoErrors();
        }

        // The bells rung in their order (the second, the third, the first, the fourth) open the door with its cinematic, and
        // the door is saved once shown; three of them do not.
        [Fact]
        public void TheBellsRungInOrderOpenTheDoor()
        {
            WorldScene.Build();
            // The cinematic targets a separate Door object, and the puzzle objects sit at y = 50,
            // out of the King's path.
            var cinematics = Add<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DCinematics>(GameObject.Find("Main Camera"));
            cinematics.AddCinematicTarget(new GameObject("Door").transform, 0.5f, 0.5f);
            // The door's parent is named BellsDoor, and the save is read back under that name plus
            // the level.
            var doorway = new GameObject("BellsDoor");
            var door = Place<CinematicDoorDefinitive>("DoorCinematic", new Vector3(0f, 50f, 0f), ("cinematicDoor", cinematics),
                ("dontUseCollider", true), ("save", true));
            door.transform.SetParent(doorway.transform);
            // CanSave is wired to the cinematic's finish, so the test waits up to 3 s for the key
            // after the cinematic has started.
            cinematics.OnCinematicFinished.AddListener(door.CanSave);
            var bells = new BellController[4];
            int[] order = { 2, 0, 1, 3 };
            // Bell i stands at x = 2 + 2 × order[i]: bell 1 at 2, bell 2 at 4, bell 0 at 6 and
            // bell 3 at 8. Walking right therefore rings them 1, 2, 0, 3, which is the second,
            // third, first and fourth.
            for (int i = 0; i < 4; i++)
                bells[i] = Place<BellController>("Bell" + i, new Vector3(2f + 2f * order[i], 1f, 0f), ("_animator", Add<Animator>(new GameObject("BellSprite" + i))));
            Place<BellGlobalController>("Bells", new Vector3(0f, 50f, 0f), ("bellControllers", bells), ("cinematic", door));

            RewiredInput.SetAxis("Horizontal", 1f);
            // The first walk stops once bell 2 rings. Bell 1, passed before it, is rung, and the
            // two bells further right are not.
            Assert.True(EngineLoop.RunUntil(() => bells[2].bellPressed, 2f));
            Assert.True(bells[1].bellPressed);
            Assert.False(bells[0].bellPressed || bells[3].bellPressed);
            // The King walks left for a second, then stands for three. No cinematic may play with
            // only part of the order rung.
            RewiredInput.SetAxis("Horizontal", -1f);
            EngineLoop.Run(1f);
            RewiredInput.SetAxis("Horizontal", 0f);
            EngineLoop.Run(3f);
            Assert.False(cinematics.IsPlaying);
            // Walking right again passes bells 0 and 3, which completes the order and starts the
            // cinematic.
            RewiredInput.SetAxis("Horizontal", 1f);
            Assert.True(EngineLoop.RunUntil(() => cinematics.IsPlaying, 4f));
            Assert.True(bells[3]._animator.GetBool("Ring"));
            Assert.True(EngineLoop.RunUntil(() => ESAsync.KeyExists("BellsDoor" + Level), 3f));
            // The default is true, so reading false means the key was stored with the value false.
            Assert.False(ESAsync.Load("BellsDoor" + Level, true));
            NoErrors();
        }

        // A switch that the King's sword hits, its actions opening and closing a door.
        static void Toggle(GameObject door, params (string field, object value)[] fields)
        {
            // The toggle stands at (3, 1), in the path of shots fired along y = 1 from x = 1. The
            // given fields are passed straight to HitToggle.
            var toggle = Thing("Toggle", new Vector3(3f, 1f, 0f));
            var hit = Add<HitToggle>(toggle, fields);
            // Enable actions hide the door and disable actions show it again, so the door's active
            // state shows the toggle's state.
            Event(hit, "enableActions").AddListener(() => door.SetActive(false));
            Event(hit, "disableActions").AddListener(() => door.SetActive(true));
            toggle.SetActive(true);
        }

        // A switch hit by the King's sword opens its door and is saved: the next time the level starts the door is open; hit
        // again, it closes.
        [Fact]
        public void AHitToggleOpensItsDoorAndIsSaved()
        {
            WorldScene.Build();
            var door = new GameObject("Door");
            Toggle(door, ("save", true), ("toggleWaitTime", 0.5f));
            // An attack shot on the Attack layer and a plain arrow both fly at the toggle. After
            // 0.5 s the door is expected open, which means it toggled once.
            Shot("AttackCollider", new Vector3(1f, 1f, 0f), new Vector2(10f, 0f), layer: "Attack");
            Shot("Arrow", new Vector3(1f, 1.2f, 0f), new Vector2(10f, 0f));
            EngineLoop.Run(0.5f);
            Assert.False(door.activeSelf);
            // The save is stored under "Toggle", the toggle object's name, plus the level.
            Assert.True(ESAsync.Load("Toggle" + Level, false));
            // This waits out the 0.5 s toggleWaitTime before a second attack shot, which closes
            // the door.
            EngineLoop.Run(0.5f);
            Shot("AttackCollider", new Vector3(1f, 1f, 0f), new Vector2(10f, 0f), layer: "Attack");
            EngineLoop.Run(0.5f);
            Assert.True(door.activeSelf);

            // In the rebuilt scene the door opens within 0.3 s with no hit, from the saved key.
            WorldScene.Build();
            door = new GameObject("Door");
            Toggle(door, ("save", true), ("toggleWaitTime", 0.5f));
            EngineLoop.Run(0.3f);
            Assert.False(door.activeSelf);
            NoErrors();
        }

        // A switch that is put back when the King respawns can be hit again though he died while it waited to be.
        [Fact]
        public void AHitTogglePutBackOnRespawnCanBeHitAgain()
        {
            var s = WorldScene.Build();
            var door = new GameObject("Door");
            // A 10 s toggleWaitTime would block any second hit for the rest of this test, so only
            // resetPositionWhenPlayerRespawns can make the second hit work.
            Toggle(door, ("resetPositionWhenPlayerRespawns", true), ("toggleWaitTime", 10f));
            Shot("AttackCollider", new Vector3(1f, 1f, 0f), new Vector2(10f, 0f), layer: "Attack");
            EngineLoop.Run(0.5f);
            Assert.False(door.activeSelf);
            s.Health.Kill();
            // The 3.5 s run covers the death and the respawn. The toggle is put back and the door
            // is shown again.
            EngineLoop.Run(3.5f);
            Assert.True(door.activeSelf);
            // The second hit opens the door even though the 10 s wait has not run out.
            Shot("AttackCollider", new Vector3(1f, 1f, 0f), new Vector2(10f, 0f), layer: "Attack");
            EngineLoop.Run(0.5f);
            Assert.False(door.activeSelf);
            NoErrors();
        }
    
        // The elevator's key-locked button: without the key it is denied and the keeper's chat opens; with the key the
        // King calls the elevator, which takes him up, turning its gears, and frees him at the top.
        [Fact]
        public void TheKeyLockedButtonCallsTheGearElevator()
        {
            var s = WorldScene.Build();
            int denied = 0;
            var chat = new GameObject("KeeperChat");
            chat.SetActive(false);
            // The elevator sits at y = -0.5 on the MovingPlatforms layer. Its path rises 8 units
            // from there, so the top stop is -0.5 + 8 = 7.5, the height checked later.
            var elevator = Thing("Elevator", new Vector3(3f, -0.5f, 0f), false, new Vector2(4f, 1f));
            elevator.layer = LayerMask.NameToLayer("MovingPlatforms");
            var platform = Add<MovingPlatform>(elevator, ("MovementSpeed", 5f), ("CycleOption", MovingPlatform.CycleOptions.StopAtBounds),
                ("PathElements", new List<MoreMountains.Tools.MMPathMovementElement> { new() { PathElementPosition = Vector3.zero },
                    new() { PathElementPosition = new Vector3(0f, 8f, 0f) } }));
            Add<FreezeKingScript>(elevator);
            var gear = Add<CFX_AutoRotate>(Child(elevator, "Gear"));
            Add<ActiveRotation>(elevator);
            // The button at x = 3 overlaps the elevator, and the King interacts once he is past x
            // = 2.8.
            var button = Thing("ElevatorButton", new Vector3(3f, 1f, 0f));
            var elevatorAnimator = Add<Animator>(Child(button, "ElevatorAnimator"));
            var called = Add<MMFeedbacks>(Child(button, "Called"));
            // Playing the Called feedbacks calls GoUpElevator through the event. The key script
            // reaches the elevator through its private field.
            var goUp = Add<SetGlobalElevatorVariables>(elevator, ("extraTimeWaiting", 0.5f));
            Add<MMFeedbackEvents>(called.gameObject).PlayEvents.AddListener(goUp.GoUpElevator);
            // The button needs one ElevatorKey. On denial it plays the counted Denied feedbacks
            // and shows the chat object; on success it plays Called.
            var key = Add<KeyRequiredScript>(button, ("KeyID", "ElevatorKey"), ("RequiredKeys", 1), ("flowchart", chat), ("_animElevator", elevatorAnimator),
                ("ActivationFeedback", called), ("DeniedFeedback", Counted("Denied", () => denied++)));
            Set(goUp, "_keyRequiredScript", key);
            elevator.SetActive(true);
            button.SetActive(true);
            platform.GoToPathIndex(0);   // resting at the bottom
            // The key pickup lies left of the button at x = -3. The test expects the first visit
            // to the button to happen without it.
            var pick = Thing("ElevatorKey", new Vector3(-3f, 1f, 0f));
            Add<MoreMountains.InventoryEngine.ItemPicker>(pick).Item.ItemID = "ElevatorKey";
            pick.SetActive(true);

            Assert.True(WalkUntil(() => s.King.transform.position.x > 2.8f, seconds: 2f));
            EngineLoop.Step(2);
            RewiredInput.Press("Interact");
            EngineLoop.Step(2);
            Assert.Equal(1, denied);
            Assert.True(chat.activeSelf);
            key.SendMessage("UnFreeze");   // the chat's end
            // The King walks back left (-1) until the pickup object is destroyed, which Unity's ==
            // null reports as true.
            Assert.True(WalkUntil(() => pick == null, -1f, 2f));
            Assert.True(WalkUntil(() => s.King.transform.position.x > 2.8f, seconds: 2f));
            EngineLoop.Step(2);
            RewiredInput.Press("Interact");
            EngineLoop.Step(2);
            // On success the elevator animator's Active flag is set and the King is held while the
            // ride starts.
            Assert.True(elevatorAnimator.GetBool("Active"));
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, s.Character.ConditionState.CurrentState);
            EngineLoop.Run(1f);
            // One second in, the gear is turning and the platform has passed y = 2.
            Assert.True(gear.enabled);
            Assert.True(elevator.transform.position.y > 2f);
            Assert.True(EngineLoop.RunUntil(() => s.Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal, 3f));
            // The top stop of 7.5 is checked to one decimal place. The King stands above it, and
            // the gear has stopped.
            Assert.Equal(7.5f, elevator.transform.position.y, 1);
            Assert.True(s.King.transform.position.y > 7.5f);
            Assert.False(gear.enabled);
            NoErrors();
        }
    
        static void Turn(float axis)
        {
            // One step at full axis followed by zero makes a single flick of the stick. The 0.3 s
            // wait lets the dial finish its turn.
            RewiredInput.SetAxis("Move Horizontal", axis);
            EngineLoop.Step();
            RewiredInput.SetAxis("Move Horizontal", 0f);
            EngineLoop.Run(0.3f);
        }

        // The star gate's dial: turned with the stick and pressed with Attack; a wrong star puts out the lit ones and spins
        // the dial; all the stars of the password open the portal and the gate is saved.
        [Fact]
        public void TheStarGateOpensOnItsPasswordAndResetsOnAWrongStar()
        {
            var s = WorldScene.Build();
            var gate = new GameObject("StarGate");
            gate.SetActive(false);
            // The gate is built inactive. Each star gets an inactive Light child, and the test
            // reads that child's active state as the star being lit.
            var circle = Child(gate, "Circle");
            var stars = new Transform[4];
            for (int i = 0; i < 4; i++)
            {
                stars[i] = Child(circle, "Star" + i).transform;
                Child(stars[i].gameObject, "Light").SetActive(false);
            }
            var portal = Add<Animator>(Child(gate, "Portal"));
            var flowchartCollider = Add<BoxCollider2D>(Child(gate, "Flowchart"));
            flowchartCollider.enabled = false;
            // There are four stars, one per quarter turn of the circle, and passwordIndexes 1 and
            // 3 are the stars to press.
            var starGate = Add<StarGateController>(gate, ("buttons", stars), ("rotateSpeed", 720f), ("passwordIndexes", new[] { 1, 3 }),
                ("circle", circle.transform), ("flowchartCollider", flowchartCollider), ("dustParticles", Add<ParticleSystem>(Child(gate, "Dust"))),
                ("portalAnimator", portal));
            gate.SetActive(true);
            EngineLoop.Step();

            // The star the dial points at, turned to with the stick, then pressed.
            void Press(int star)
            {
                // The star the dial points at is its z angle in quarter turns; for example, z =
                // 270 gives 3. The cap of four turns ends the loop even if the dial never points
                // at the star.
                for (int turns = 0; Mathf.RoundToInt(circle.transform.eulerAngles.z / 90f) % 4 != star && turns < 4; turns++) Turn(1f);
                RewiredInput.Press("Attack");
                EngineLoop.Step(2);
            }
            // Enable holds the King in ControlledMovement while he works the dial.
            starGate.Enable();
            EngineLoop.Step(2);
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, s.Character.ConditionState.CurrentState);
            Press(1);
            Assert.True(stars[1].GetChild(0).gameObject.activeSelf);
            // Pressing star 2, which is not in the password, puts out star 1. The 2.5 s run lets
            // the dial's spin end before the next press.
            Press(2);
            Assert.False(stars[1].GetChild(0).gameObject.activeSelf);
            EngineLoop.Run(2.5f);
            Press(1);
            Assert.False(portal.GetBool("Open"));
            // Star 1 alone leaves the portal shut. Adding star 3 completes the password, opens the
            // portal and saves "StarGate", the gate's name.
            Press(3);
            Assert.True(portal.GetBool("Open"));
            Assert.True(ESAsync.Load("StarGate", false));
            NoErrors();
        }

        // The Wiseman: he is only where the save puts him; talked to, he leaves for another place, saved with his jumps.
        [Fact]
        public void TheWisemanJumpsToAnotherPlaceWhenTalkedTo()
        {
            // The seeded save puts the Wiseman at position 1 of 3.
            WorldScene.Build(new Dictionary<string, object> { ["WisemanPosition1"] = true });
            var flowchart = Add<Fungus.Flowchart>(new GameObject("Randoms"));
            var absent = Place<WisemanPuzzleScript>("Wiseman0", Vector3.zero, ("totalPositions", 3), ("scenePositionNumber", 0), ("randomsFlowchart", flowchart));
            var here = Place<WisemanPuzzleScript>("Wiseman1", Vector3.zero, ("totalPositions", 3), ("scenePositionNumber", 1), ("randomsFlowchart", flowchart));
            // After two steps, only the Wiseman whose scenePositionNumber matches the saved
            // position is active.
            EngineLoop.Step(2);
            Assert.False(absent.gameObject.activeSelf);
            Assert.True(here.gameObject.activeSelf);
            // After two rolls, the key for position 1 is gone and exactly one of positions 0 and 2
            // is set, which the XOR checks.
            here.RollRandomPosition();
            here.RollRandomPosition();
            Assert.False(ESAsync.KeyExists("WisemanPosition1"));
            Assert.True(ESAsync.KeyExists("WisemanPosition0") ^ ESAsync.KeyExists("WisemanPosition2"));
            Assert.Equal(0, ESAsync.Load("WisemanJumped", -1));
            NoErrors();
        }

        // The mirror of souls: the stained glass pieces found since are shown, the keeper told of them and of a reward due;
        // the rewards of the reached counts are given and the count saved.
        [Fact]
        public void TheMirrorShowsTheNewPiecesAndGivesTheirRewards()
        {
            // The save holds StainedGlass1 true and StainedGlass2 and StainedGlass3 false before
            // the mirror is placed.
            WorldScene.Build(new Dictionary<string, object> { ["StainedGlass1"] = true, ["StainedGlass2"] = false, ["StainedGlass3"] = false });
            var keeper = Add<Fungus.Flowchart>(new GameObject("Keeper"));
            Add<Fungus.BooleanVariable>(keeper.gameObject).Key = "RewardStatus";
            Add<Fungus.IntegerVariable>(keeper.gameObject).Key = "NewPieces";
            var pieces = new Animator[4];
            for (int i = 0; i < 4; i++)
            {
                pieces[i] = Add<Animator>(new GameObject("Piece" + i));
                pieces[i].gameObject.SetActive(false);
            }
            int given = 0;
            // Reward is a private nested type, so it is found with NonPublic binding and built
            // through Activator with a non-public constructor allowed.
            var rewardType = typeof(MirrorOfSoulStainedGlass).GetNestedType("Reward", System.Reflection.BindingFlags.NonPublic);
            var rewards = System.Array.CreateInstance(rewardType, 2);
            for (int i = 0; i < 2; i++)
            {
                var reward = System.Activator.CreateInstance(rewardType, true);
                // The rewards are for reaching 2 and 4 pieces, and each has feedbacks whose plays
                // are counted in given.
                Set(reward, "piecesAmount", 2 + 2 * i);
                Set(reward, "rewardFeedbacks", Counted("Reward" + i, () => given++));
                rewards.SetValue(reward, i);
            }
            var mirror = Place<MirrorOfSoulStainedGlass>("Mirror", Vector3.zero, ("pieces", pieces), ("rewards", rewards), ("keeperFlowchart", keeper));
            // Right after placement, the first piece is already shown and on.
            Assert.True(pieces[0].gameObject.activeSelf && pieces[0].GetBool("PieceOn"));

            // The check shows pieces 1 and 2 and leaves 3 hidden. It tells the keeper of 2 new
            // pieces and sets RewardStatus.
            mirror.CheckForNewPieces();
            Assert.True(pieces[1].gameObject.activeSelf && pieces[2].gameObject.activeSelf && !pieces[3].gameObject.activeSelf);
            Assert.Equal(2, keeper.GetIntegerVariable("NewPieces"));
            Assert.True(keeper.GetBooleanVariable("RewardStatus"));
            // With the 2 new pieces the count reaches 1 + 2 = 3. The 2-piece reward is given once,
            // the 4-piece reward is not, and 3 is saved.
            mirror.GiveRewards(keeper.GetIntegerVariable("NewPieces"));
            Assert.Equal(1, given);
            Assert.Equal(3, ESAsync.Load("StainedGlassCounter", 0));
            NoErrors();
        }
    
        // The piano as the crypt holds it, with one music sheet (do, mi, sol) that the King has found.
        static PianoController Piano()
        {
            // The piano is built inactive and switched on last, so the controller starts with
            // every field set.
            var piano = new GameObject("Piano");
            piano.SetActive(false);
            RectTransform Rect(GameObject parent, string name) => Ui(parent, name).GetComponent<RectTransform>();
            TMPro.TextMeshProUGUI Text(GameObject parent, string name) => Add<TMPro.TextMeshProUGUI>(Ui(parent, name));

            // The prompt prefab's 14 buttons under Content/Pc are hidden, with their Success and
            // Fail markers off. This way only the markers of notes actually played become visible.
            var prompt = EngineLoop.Prefab("PianoPrompt");
            var pc = Child(Child(prompt, "Content"), "Pc");
            for (int b = 0; b < 14; b++)
            {
                var button = Child(pc, "Button" + b);
                Child(button, "Success").SetActive(false);
                Child(button, "Fail").SetActive(false);
                button.SetActive(false);
            }
            Add<PianoPrompt>(prompt, ("content", prompt.transform.Find("Content")), ("sharpText", Text(prompt, "Sharp")));

            var list = Ui(piano, "MusicSheets");
            var content = Ui(list, "Content");
            var sheet = Ui(content, "Sheet");
            Add<Animator>(sheet);
            // The list item's id is the same save key that the test seeds and reads back.
            Add<MusicSheetsListItem>(sheet, ("id", "MusicSheet.Lullaby"), ("nameText", Text(sheet, "Name")), ("musicSheet", new PianoController.MusicSheetNotes
                { notes = new[] { PianoController.PianoNote.DO, PianoController.PianoNote.MI, PianoController.PianoNote.SOL }, octaves = new[] { 4, 4, 4 } }));
            var sheets = Add<MusicSheetsList>(list, ("listViewport", list.GetComponent<RectTransform>()), ("listContent", content.GetComponent<RectTransform>()));

            Add<Animator>(piano);
            // The controller gets one selectable octave, order 0, with 12 empty clips. It also
            // gets 12 note rows and 3 note columns as separate RectTransforms.
            var controller = Add<PianoController>(piano, ("octaves", new[] { new PianoController.Octave { order = 0, selectable = true, notes = new AudioClip[12] } }),
                ("pianoPromptPrefab", prompt.GetComponent<PianoPrompt>()), ("audioSources", new[] { Add<AudioSource>(Child(piano, "Audio")) }),
                ("kingTargetPosition", Child(piano, "Seat").transform), ("leftPanel", Rect(piano, "Left")), ("rightPanel", Rect(piano, "Right")),
                ("bottomPanel", Rect(piano, "Bottom")), ("scaleText", Text(piano, "Scale")), ("sharpText", Text(piano, "SharpKey")),
                ("pcSharpTones", Child(piano, "PcSharp")), ("sharpTonesButton", Child(piano, "SharpButton")), ("acceptButton", Child(piano, "Accept")),
                ("backButton", Child(piano, "Back")), ("stopButton", Child(piano, "Stop")), ("musicSheetsList", sheets),
                ("notesRows", Enumerable.Range(0, 12).Select(i => Rect(piano, "Row" + i)).ToArray()),
                ("notesCols", Enumerable.Range(0, 3).Select(i => Rect(piano, "Col" + i)).ToArray()),
                ("audienceAnimator", Add<Animator>(Child(piano, "Audience"))), ("pianoFlowChartCollider", Add<BoxCollider2D>(piano)));
            piano.SetActive(true);
            return controller;
        }

        static void Key(string action)
        {
            // Each key press is followed by three steps, so the input is read and acted on before
            // the next key.
            RewiredInput.Press(action);
            EngineLoop.Step(3);
        }

        // The piano: turned on, the King picks his music sheet and plays it; a wrong note fails and starts the sheet again;
        // played through, the sheet is saved as played; turned off, the King is free again.
        [Fact]
        public void TheKingPlaysHisMusicSheetOnThePiano()
        {
            var s = WorldScene.Build(new Dictionary<string, object> { ["MusicSheet.Lullaby"] = false });
            var piano = Piano();
            EngineLoop.Step();
            // After turning on and 3 s, the King is held. Submitting picks the only sheet, which
            // brings up three prompts, one per note.
            piano.TurnOn();
            EngineLoop.Run(3f);
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, s.Character.ConditionState.CurrentState);
            Key("UISubmit");
            EngineLoop.Run(1f);
            var prompts = Object.FindObjectsOfType<PianoPrompt>();
            Assert.Equal(3, prompts.Length);

            // DO is right and SOL is wrong where MI is due, so one Success and one Fail marker are
            // active. GameObject.Find only finds active objects, and after 1.1 s both are gone.
            Key("PianoDO");
            Key("PianoSOL");
            Assert.NotNull(GameObject.Find("Success"));
            Assert.NotNull(GameObject.Find("Fail"));
            EngineLoop.Run(1.1f);
            Assert.Null(GameObject.Find("Success") ?? GameObject.Find("Fail"));
            // The sheet is played again from the start. It is not saved after two notes, only once
            // SOL ends it and 0.6 s has passed.
            Key("PianoDO");
            Key("PianoMI");
            Assert.False(ESAsync.Load("MusicSheet.Lullaby", true));
            Key("PianoSOL");
            EngineLoop.Run(0.6f);
            Assert.True(ESAsync.Load("MusicSheet.Lullaby", false));
            EngineLoop.Run(1f);
            // Back turns the piano off, and the King is Normal again within 2 s.
            Key("PianoBack");
            Assert.True(EngineLoop.RunUntil(() => s.Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal, 2f));
            NoErrors();
        }
    
        // The undersea fortress's moving room: at its console the King sees the ways open (a wall on the left), chooses
        // right and rides with the room to the next point; the puzzle counts the move.
        [Fact]
        public void TheMovingRoomTakesTheKingToTheNextPoint()
        {
            var s = WorldScene.Build();
            // The wall stands at x = -8 on the Platforms layer, 20 units tall, and blocks only the
            // room's left side.
            var wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("Platforms") };
            wall.transform.position = new Vector3(-8f, -4f, 0f);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(1f, 20f);
            var puzzle = new GameObject("UnderSeaPuzzle");
            puzzle.SetActive(false);
            // The room's two moving points are at x = 0 and x = 20.
            var points = new[] { 0f, 20f }.Select(x => { var t = Child(puzzle, "Point" + x).transform; t.position = new Vector3(x, 0f, 0f); return t; }).ToArray();
            Add<UnderSeaPuzzle>(puzzle, ("movingPoints", points));
            var room = Child(puzzle, "Room");
            var flowchart = Add<Fungus.Flowchart>(Child(room, "Console Flowchart"));
            foreach (var way in new[] { "up", "down", "left", "right" }) Add<Fungus.BooleanVariable>(flowchart.gameObject).Key = way;
            flowchart.gameObject.SetActive(false);
            var boundaries = Add<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DTriggerBoundaries>(Child(room, "Boundaries"));
            boundaries.NumericBoundaries = Object.FindObjectOfType<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DNumericBoundaries>();
            var console = Thing("Console", new Vector3(2f, 1f, 0f));
            console.transform.SetParent(room.transform);
            var opened = Add<MMFeedbacks>(Child(console, "Opened"));
            Add<ButtonActivated>(console, ("ActivationFeedback", opened));
            console.SetActive(true);
            // The ray casters sit 6 up, 3 down, 6 left and 6 right of the room, with a
            // detectDistance of 4. The left ray spans x = -6 to -10 and meets the wall at -8,
            // while the right one meets nothing, which gives left false and right true.
            var casters = new[] { "up", "down", "left", "right" }.Select(n => Child(room, n + "RayCaster").transform).ToArray();
            casters[0].localPosition = new Vector3(0f, 6f, 0f);
            casters[1].localPosition = new Vector3(0f, -3f, 0f);
            casters[2].localPosition = new Vector3(-6f, 0f, 0f);
            casters[3].localPosition = new Vector3(6f, 0f, 0f);
            var moving = Add<MovingRoom>(room, ("speed", 10f), ("detectDistance", 4f), ("upRayCaster", casters[0]), ("downRayCaster", casters[1]),
                ("leftRayCaster", casters[2]), ("rightRayCaster", casters[3]));
            // Activating the console plays Opened, whose event calls OpenConsole and shows the
            // console flowchart.
            Add<MMFeedbackEvents>(opened.gameObject).PlayEvents.AddListener(moving.OpenConsole);
            puzzle.SetActive(true);

            Assert.True(WalkUntil(() => s.King.transform.position.x > 1.8f, seconds: 2f));
            EngineLoop.Step(2);
            RewiredInput.Press("Interact");
            EngineLoop.Step(2);
            Assert.True(flowchart.gameObject.activeSelf);
            Assert.False(flowchart.GetBooleanVariable("left"));
            Assert.True(flowchart.GetBooleanVariable("right"));
            // Left is blocked, so the room stays at x = 0.
            moving.MoveLeft();
            EngineLoop.Run(0.5f);
            Assert.Equal(0f, room.transform.position.x);

            // The King's x is kept to check that he rides the room's full 20 units.
            float x = s.King.transform.position.x;
            // The console is opened again before choosing right. The flowchart then closes and the
            // room travels to x = 20.
            RewiredInput.Press("Interact");
            EngineLoop.Step(2);
            moving.MoveRight();
            EngineLoop.Run(0.5f);
            Assert.False(flowchart.gameObject.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => room.transform.position.x == 20f, 3f));
            Assert.Equal(x + 20f, s.King.transform.position.x, 1);
            EngineLoop.Step(2);
            // Only the move right is counted, so the blocked move left leaves MovementsCount at 1.
            Assert.Equal(1, puzzle.GetComponent<UnderSeaPuzzle>().MovementsCount);
            Assert.Equal(CharacterStates.CharacterConditions.Normal, s.Character.ConditionState.CurrentState);
            NoErrors();
        }
    }
}
