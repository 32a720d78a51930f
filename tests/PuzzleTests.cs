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

        void NoErrors()
        {
            foreach (var e in EngineLoop.Errors.Select(x => string.Join("\n", x.Split('\n').Take(6))).Distinct()) _out.WriteLine(e);
            Assert.Empty(EngineLoop.Errors);
        }

        // Something the King throws or swings, flying at a speed through the level.
        static GameObject Shot(string name, Vector3 from, Vector2 velocity, string tag = "Untagged", string layer = "Default")
        {
            var go = Thing(name, from, true, new Vector2(0.3f, 0.3f));
            go.tag = tag;
            go.layer = LayerMask.NameToLayer(layer);
            go.AddComponent<Rigidbody2D>().velocity = velocity;
            go.SetActive(true);
            return go;
        }

        // A light switch of two lamps, both needed: lamps lit by a timer go out again, so they must be lit together; lit
        // together, the gate opens and the switch is saved, and the next time the level starts it is open.
        static LightSwitch LightSwitch(GameObject gate, bool timer)
        {
            var root = new GameObject("GateSwitch");
            root.SetActive(false);
            for (int i = 0; i < 2; i++)
            {
                var lamp = Thing("Lamp" + i, new Vector3(4f + 6f * i, 3f, 0f));
                lamp.transform.SetParent(root.transform);
                Add<Animator>(Child(lamp, "Sprite"));
                Add<LightSwitchTrigger>(lamp, ("timer", timer), ("time", 0.5f));
                lamp.SetActive(true);
            }
            var lightSwitch = Serialized(Add<LightSwitch>(root, ("allRequired", true), ("save", true), ("nameGO", "Gate")));
            Event(lightSwitch, "enableActions").AddListener(() => gate.SetActive(false));
            root.SetActive(true);
            return lightSwitch;
        }

        [Fact]
        public void LightArrowsLightTheSwitchThatOpensTheGateAndIsSaved()
        {
            WorldScene.Build();
            var gate = new GameObject("Gate");
            var timed = LightSwitch(gate, true);
            Shot("LightArrow", new Vector3(2f, 3f, 0f), new Vector2(5f, 0f), "LightArrow");
            EngineLoop.Run(3f);
            Assert.True(gate.activeSelf);
            Object.Destroy(timed.gameObject);

            LightSwitch(gate, false);
            Shot("LightArrow", new Vector3(2f, 3f, 0f), new Vector2(5f, 0f), "LightArrow");
            EngineLoop.Run(3f);
            Assert.False(gate.activeSelf);
            Assert.True(ESAsync.Load("GateSwitch" + Level, false));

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
            Add<MMFeedbackEvents>(go).PlayEvents.AddListener(() => played());
            return Add<MMFeedbacks>(go);
        }

        // The light switch code 4-1-9-3-6: right, the correct feedback; one wrong number, the wrong one at the end; the
        // King's respawn starts the code again.
        [Fact]
        public void TheLightSwitchCodeIsCheckedAndResetOnRespawn()
        {
            var s = WorldScene.Build();
            int right = 0, wrong = 0;
            var puzzle = Place<LightSwitchPuzzle>("LightSwitchPuzzle", Vector3.zero, ("correctFeedBack", Counted("Correct", () => right++)),
                ("wrongFeedBack", Counted("Wrong", () => wrong++)));
            foreach (var n in new[] { 4, 1, 7, 3 }) puzzle.SetNextNumber(n);
            s.Spawn.SpawnPlayer(s.Character);
            foreach (var n in new[] { 4, 1, 9, 3, 6 }) puzzle.SetNextNumber(n);
            Assert.Equal((1, 0), (right, wrong));
            s.Spawn.SpawnPlayer(s.Character);
            foreach (var n in new[] { 4, 1, 9, 3, 5 }) puzzle.SetNextNumber(n);
            Assert.Equal((1, 1), (right, wrong));
            NoErrors();
        }

        // The bells rung in their order (the second, the third, the first, the fourth) open the door with its cinematic;
        // three of them do not.
        [Fact]
        public void TheBellsRungInOrderOpenTheDoor()
        {
            WorldScene.Build();
            var cinematics = Add<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DCinematics>(GameObject.Find("Main Camera"));
            cinematics.AddCinematicTarget(new GameObject("Door").transform, 0.5f, 0.5f);
            var door = Place<CinematicDoorDefinitive>("DoorCinematic", new Vector3(0f, 50f, 0f), ("cinematicDoor", cinematics),
                ("dontUseCollider", true));
            var bells = new BellController[4];
            int[] order = { 2, 0, 1, 3 };
            for (int i = 0; i < 4; i++)
                bells[i] = Place<BellController>("Bell" + i, new Vector3(2f + 2f * order[i], 1f, 0f), ("_animator", Add<Animator>(new GameObject("BellSprite" + i))));
            Place<BellGlobalController>("Bells", new Vector3(0f, 50f, 0f), ("bellControllers", bells), ("cinematic", door));

            RewiredInput.SetAxis("Horizontal", 1f);
            Assert.True(EngineLoop.RunUntil(() => bells[2].bellPressed, 2f));
            Assert.True(bells[1].bellPressed);
            Assert.False(bells[0].bellPressed || bells[3].bellPressed);
            RewiredInput.SetAxis("Horizontal", -1f);
            EngineLoop.Run(1f);
            RewiredInput.SetAxis("Horizontal", 0f);
            EngineLoop.Run(3f);
            Assert.False(cinematics.IsPlaying);
            RewiredInput.SetAxis("Horizontal", 1f);
            Assert.True(EngineLoop.RunUntil(() => cinematics.IsPlaying, 4f));
            Assert.True(bells[3]._animator.GetBool("Ring"));
            NoErrors();
        }

        // A switch hit by the King's sword opens its door and is saved: the next time the level starts the door is open; hit
        // again, it closes.
        [Fact]
        public void AHitToggleOpensItsDoorAndIsSaved()
        {
            WorldScene.Build();
            var door = new GameObject("Door");
            HitToggle Toggle()
            {
                var toggle = Thing("Toggle", new Vector3(3f, 1f, 0f));
                var hit = Serialized(Add<HitToggle>(toggle, ("save", true), ("toggleWaitTime", 0.5f)));
                Event(hit, "enableActions").AddListener(() => door.SetActive(false));
                Event(hit, "disableActions").AddListener(() => door.SetActive(true));
                toggle.SetActive(true);
                return hit;
            }
            Toggle();
            Shot("AttackCollider", new Vector3(1f, 1f, 0f), new Vector2(10f, 0f), layer: "Attack");
            Shot("Arrow", new Vector3(1f, 1.2f, 0f), new Vector2(10f, 0f));
            EngineLoop.Run(0.5f);
            Assert.False(door.activeSelf);
            Assert.True(ESAsync.Load("Toggle" + Level, false));
            EngineLoop.Run(0.5f);
            Shot("AttackCollider", new Vector3(1f, 1f, 0f), new Vector2(10f, 0f), layer: "Attack");
            EngineLoop.Run(0.5f);
            Assert.True(door.activeSelf);

            WorldScene.Build();
            door = new GameObject("Door");
            Toggle();
            EngineLoop.Run(0.3f);
            Assert.False(door.activeSelf);
            NoErrors();
        }
    }
}
