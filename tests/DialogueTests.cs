/*
 * Tests for the dialogue, cutscene and camera scripts, run through a stepped engine loop. Each
 * test builds its scene by hand, from MediaScene or KingScene plus new objects. It steps or runs
 * the loop for set times and then checks what the scripts left behind, such as story text, camera
 * position or size, time scale, music clip or active scene. Every test ends by checking that the
 * loop logged no errors.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Fungus;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using MoreMountains.CorgiEngine;
using Rewired;
using MoreMountains.Feedbacks;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using static Tests.Scenes.KingScene;

namespace Tests
{
    public class DialogueTests : GameTest
    {
        [Fact]
        public void MissingGearsRunTheInitBlockThatSpeaksAndThenShakesTheCamera()
        {
            var camera = MediaScene.Camera();
            var dialog = MediaScene.SayDialog(out var storyText);
            var flowchartGo = new GameObject("Flowchart");
            var flowchart = flowchartGo.AddComponent<Flowchart>();
            var shakeGo = new GameObject("ShakeFeedbacks");
            var shake = shakeGo.AddComponent<MMFeedbacks>();
            // The shake lasts one second, so the check 0.2 s after the line advances catches the
            // camera still off the origin.
            Add<CameraShakeFeedback>(shakeGo, ("duration", 1f), ("vibration", 10), ("maxMovement", new Vector2(2f, 2f)), ("initialAngle", 90f));
            MediaScene.Block(flowchart, "init",
                MediaScene.New<Say>(flowchartGo, ("storyText", "Faltan {$gears} engranajes")),
                MediaScene.New<PlayFeedbacksFungusCommand>(flowchartGo, ("feedbacks", shake)));
            // The integer variable gears holds 3, and the Say text's {$gears} is replaced with it,
            // so the expected text is "Faltan 3 engranajes".
            MediaScene.New<IntegerVariable>(flowchartGo, ("key", "gears"), ("value", 3));
            var gears = new GameObject("Gears");
            var script = Add<EngranajeScript>(gears, ("engranaje1", Child(gears, "G1")), ("engranaje2", Child(gears, "G2")),
                ("engranaje3", Child(gears, "G3")), ("flowchart", flowchart));
            // All three child gears are switched off, so CheckIfCompleted finds gears missing and
            // the init block runs.
            foreach (Transform g in gears.transform) g.gameObject.SetActive(false);
            EngineLoop.Step();

            script.CheckIfCompleted();
            EngineLoop.Run(1f);
            Assert.Equal("Faltan 3 engranajes", storyText.text);
            // The Say is waiting for input, so the feedbacks command after it has not run yet and
            // the camera is still at the origin.
            Assert.True(dialog.GetWriter().IsWaitingForInput);
            Assert.Equal(Vector3.zero, camera.transform.position);

            // Advancing the line lets the block move on to the shake. By 0.2 s later the block has
            // finished and the camera is mid-shake.
            dialog.GetWriter().OnNextLineEvent();
            EngineLoop.Run(0.2f);
            Assert.NotEqual(0f, camera.transform.position.y);
            Assert.False(flowchart.HasExecutingBlocks());
            EngineLoop.Run(1f);
            // A second later the dialog has closed, because nothing else in the block keeps it
            // open.
            Assert.False(dialog.gameObject.activeSelf);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TheIntroKeepsTheKingAsleepUntilAButtonWakesHimAndShowsTheHud()
        {
            var s = KingScene.Build();
            var camera = Object.FindObjectOfType<ProCamera2D>();
            var intro = new GameObject("Intro");
            // The intro stays inactive until every component and field is set, so its scripts
            // start with a complete setup.
            intro.SetActive(false);
            var txtButton = Child(intro, "PressAnyButton");
            var hud = Add<Animator>(Child(intro, "HUD"));
            intro.AddComponent<Animator>();
            intro.AddComponent<IntroFreezeTrue>();
            var utils = intro.AddComponent<IntroUtils>();
            Add<CheckPressButtonIntro>(intro, ("_skillController", s.Skills), ("_kingAnim", s.King.GetComponent<Animator>()),
                ("_txtButton", txtButton), ("_hudAnimator", hud));
            intro.SetActive(true);
            EngineLoop.Step();
            // The camera size is read after the King falls asleep, and it is the base for the +10
            // check at the end.
            utils.SleepingTrue();
            float size = camera.GameCamera.orthographicSize;

            EngineLoop.Run(1f);
            // After a second with no input the game is still frozen and the King still asleep.
            Assert.True(GameManager.Instance.introFreeze);
            Assert.True(KingVariables._kingAnimator.GetBool("Sleeping"));

            // Jump serves as the button that wakes the King. The 4.2 s run covers the wake-up,
            // after which the HUD shows, the prompt hides, the freeze lifts and the camera size
            // has grown by 10, compared rounded to two decimals.
            RewiredInput.Press("Jump");
            EngineLoop.Run(4.2f);
            Assert.False(KingVariables._kingAnimator.GetBool("Sleeping"));
            Assert.True(hud.GetBool("Show"));
            Assert.False(txtButton.activeSelf);
            Assert.False(GameManager.Instance.introFreeze);
            Assert.Equal(size + 10f, camera.GameCamera.orthographicSize, 2);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TheStainlessStoryHoldsTheKingAndTheCameraWhileItsPanelsPlayThenGivesThemBack()
        {
            var s = KingScene.Build();
            // The SoundManager already in the scene is reused if there is one, otherwise a new one
            // is made.
            var sound = Object.FindObjectOfType<SoundManager>() ?? new GameObject("SoundManager").AddComponent<SoundManager>();
            // At 200 s each, both clips outlast the roughly 110 s the test runs.
            sound.FateOfTheKings = new AudioClip("FateOfTheKings", 200f);
            sound.WastelandWalls = new AudioClip("WastelandWalls", 200f);
            var story = new GameObject("Story1");
            story.SetActive(false);
            story.transform.position = new Vector3(20f, 1f, 0f);
            // The 2 by 4 trigger box sits at (20, 1), the same point the King is moved to below,
            // so he starts inside it.
            Add<BoxCollider2D>(story, ("m_IsTrigger", true)).size = new Vector2(2f, 4f);
            var hud = Add<Animator>(Child(story, "HUD"));
            Add<HudAnimationController>(story, ("hudAnimator", hud));
            var panels = new GameObject[7];
            // The seven panels Stainless1 to Stainless7 start hidden and are handed to the
            // controller by name after it is added.
            for (int i = 0; i < panels.Length; i++) (panels[i] = Child(story, "Stainless" + (i + 1))).SetActive(false);
            var controller = Add<StainlessStory1Controller>(story, ("freezeCharacter", true), ("StoryCameraPos1", Child(story, "Pos1")),
                ("StoryCameraPos3", Child(story, "Pos3")), ("StoryCameraFinalPos", Child(story, "Final")),
                ("StainlessStart", Add<Animator>(Child(story, "Start"))), ("ZoomCameraRoom", Child(story, "ZoomRoom")),
                ("ZoomCameraEnter", Child(story, "ZoomEnter")));
            for (int i = 0; i < panels.Length; i++) Set(controller, "Stainless" + (i + 1), panels[i]);
            story.SetActive(true);

            s.King.transform.position = new Vector3(20f, 1f, 0f);
            EngineLoop.Run(5f);
            // Five seconds in, the King is held in ControlledMovement, the HUD is hidden, the
            // camera follows only Pos1, the first panel shows and FateOfTheKings is playing.
            Assert.Equal(CharacterStates.CharacterConditions.ControlledMovement, s.Character.ConditionState.CurrentState);
            Assert.True(hud.GetBool("Hide"));
            Assert.Equal("Pos1", ProCamera2D.Instance.CameraTargets.Single().TargetTransform.name);
            Assert.True(panels[0].activeSelf);
            Assert.Same(sound.FateOfTheKings, sound._backgroundMusic.clip);

            // A 0.2 s frame plays the 105 s story in 525 steps instead of 5250. The frame time is
            // set back to 0.02 s right after.
            EngineLoop.FrameTime = 0.2f;
            EngineLoop.Run(105f);
            EngineLoop.FrameTime = 0.02f;
            Assert.Equal(CharacterStates.CharacterConditions.Normal, s.Character.ConditionState.CurrentState);
            Assert.False(hud.GetBool("Hide"));
            // When the story ends, everything it took is returned: normal control, the HUD, the
            // character's own camera target and WastelandWalls as the music. The King can also
            // sleep now.
            Assert.Same(s.Character.CameraTarget.transform, ProCamera2D.Instance.CameraTargets.Single().TargetTransform);
            Assert.Same(sound.WastelandWalls, sound._backgroundMusic.clip);
            Assert.True(s.Skills.canSleep);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void ACinematicDoorStopsTimeWhileTheCameraVisitsTheDoorThenResumesIt()
        {
            var s = KingScene.Build();
            var camera = ProCamera2D.Instance;
            var door = new GameObject("Door");
            door.transform.position = new Vector3(40f, 5f, 0f);
            var cinematic = Add<ProCamera2DCinematics>(camera.gameObject);
            // The door at x 40 becomes the cinematic's only target. Per ProCamera2D's defaults,
            // the camera takes one second to ease in and holds there for one second.
            cinematic.AddCinematicTarget(door.transform, 1f, 1f);
            var trigger = new GameObject("CinematicTrigger");
            trigger.SetActive(false);
            trigger.transform.position = new Vector3(20f, 1f, 0f);
            Add<BoxCollider2D>(trigger, ("m_IsTrigger", true)).size = new Vector2(2f, 4f);
            var cameraBlocker = Child(trigger, "CameraCollider");
            var controller = Add<CinematicDoorDefinitive>(trigger, ("cinematicDoor", cinematic), ("StopTime", true),
                ("collidersCamera", new[] { cameraBlocker }));
            // When the cinematic finishes it calls ActiveTimeCoroutine, and the final checks rely
            // on this to see the time scale back at 1.
            cinematic.OnCinematicFinished.AddListener(controller.ActiveTimeCoroutine);
            trigger.SetActive(true);
            EngineLoop.Step();

            s.King.transform.position = new Vector3(20f, 1f, 0f);
            EngineLoop.Run(1.5f);
            Assert.True(cinematic.IsPlaying);
            // Time is stopped while the cinematic plays, and the camera ignores the time scale so
            // it can still move to the door.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(camera.IgnoreTimeScale);
            EngineLoop.Run(1f);
            // After 2.5 s the camera has reached the door's x of 40, within one decimal.
            Assert.Equal(40f, camera.transform.position.x, 1);

            // RunUntil gives up after 3 s and returns false, which fails the test instead of
            // hanging it.
            Assert.True(EngineLoop.RunUntil(() => !camera.IgnoreTimeScale, 3f));
            Assert.Equal(1f, Time.timeScale);
            // One more step is needed before the destroyed camera collider compares equal to null.
            EngineLoop.Step();
            Assert.True(cameraBlocker == null);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void HoldingInteractSkipsTheCutsceneToItsSceneAndStopsTheMusic()
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<LevelManager>();
            var sound = managers.AddComponent<SoundManager>();
            // The hold needs 1 s. The music is still playing after 0.8 s of holding Interact and
            // has stopped by 1.2 s.
            Add<SkipSceneController>(new GameObject("Skip"), ("timePressed", 1f), ("sceneName", "WOTFTown"), ("stopMusic", true));
            sound.StartCoroutine(sound.PlayBackgroundMusic(new AudioClip("Intro", 60f)));
            EngineLoop.Step();

            RewiredInput.Hold("Interact");
            EngineLoop.Run(0.8f);
            Assert.True(sound._backgroundMusic.isPlaying);
            EngineLoop.Run(0.4f);
            Assert.False(sound._backgroundMusic.isPlaying);
            // Once the music stops, the loop has 3 s to make WOTFTown the active scene.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "WOTFTown", 3f));
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TheTimelineControllerPlaysTheTimelineAskedAndItsTrackAddsTheCameraTarget()
        {
            var camera = MediaScene.Camera();
            var target = new GameObject("Door");
            target.transform.position = new Vector3(20f, 0f, 0f);
            // The two timelines differ only in the value passed to CameraTargetTimeline.
            var timelines = new[] { MediaScene.CameraTargetTimeline(0.5f), MediaScene.CameraTargetTimeline(1f) };
            var director = new GameObject("Director").AddComponent<PlayableDirector>();
            director.playOnAwake = false;
            // The door is bound to the director under the name door, which is how the track finds
            // the transform it adds as a camera target.
            director.SetReferenceValue("door", target.transform);
            var controller = Add<TimeLineController>(new GameObject("TimeLines"),
                ("_playableDirectors", new List<PlayableDirector> { director }), ("_timelineAssets", new List<TimelineAsset>(timelines)));
            EngineLoop.Step();

            controller.PlayFromTimeLines(5);
            EngineLoop.Run(0.8f);
            // The list of camera targets is still empty at 0.8 s and holds only the door by 1.2 s.
            Assert.Empty(camera.CameraTargets);
            EngineLoop.Run(0.4f);
            Assert.Same(target.transform, camera.CameraTargets.Single().TargetTransform);
            EngineLoop.Run(2f);
            // Two seconds after that, the camera has moved most of the way from the origin toward
            // the door at x 20.
            Assert.True(camera.transform.position.x > 15f);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
