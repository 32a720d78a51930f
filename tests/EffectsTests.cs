/*
 * Tests for rendering and camera effects. They cover level material settings reaching a sprite's
 * property block and the shader globals, a trigger zone that zooms the camera while a mask follows
 * the King, arrow positions and mask states held in shader globals, and the intro's camera shakes.
 * Each test builds its objects by hand, steps the engine loop, then reads renderer, shader or
 * camera state and checks that no errors were logged.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using MoreMountains.CorgiEngine;
using Tests.Scenes;
using UnityEngine;
using Xunit;
using static Tests.Scenes.KingScene;

namespace Tests
{
    public class EffectsTests : GameTest
    {
        [Fact]
        public void TheLevelsMaterialSettingsReachTheSpritesPropertyBlock()
        {
            var s = KingScene.Build();
            Add<MaterialManager>(s.Game.gameObject);
            var level = new GameObject("MaterialManager");
            // The level's MaterialManager stays inactive until its fields are set, and so does the
            // tree below.
            level.SetActive(false);
            Add<MaterialManager>(level, ("enableWind", true), ("smallWindDirection", UltimateUniversalMaterialParameters.WindDirection.XY),
                ("smallWindSpeedX", 2.5f), ("zColor", UltimateUniversalMaterialParameters.Status.On), ("fadeLengthBack", 20f),
                ("colorDistanceDecayBack", Color.blue));
            level.SetActive(true);
            var tree = new GameObject("Tree");
            tree.SetActive(false);
            // The tree stands at z 10, and with the back fade length of 20 the expected fog lerp
            // is 0.5.
            tree.transform.position = new Vector3(0f, 0f, 10f);
            var sprite = Add<SpriteRenderer>(tree);
            var opaque = new Material(Shader.Find("Opaque")) { name = "Opaque" };
            var parameters = Add<UltimateUniversalMaterialParameters>(tree, ("opaqueMaterial", opaque));
            parameters.ObjectSize = MaterialManager.ObjectSize.Small;
            parameters.Tint = Color.red;
            tree.SetActive(true);

            var block = new MaterialPropertyBlock();
            sprite.GetPropertyBlock(block);
            Assert.Equal("BrarolioAmplifyMatOpaqueLow", sprite.sharedMaterial.name);
            // The level's wind, direction and fog colour reach the tree's block alongside the
            // tree's own red tint. The back fog colour is also set as a shader global.
            Assert.Equal(2.5f, block.GetFloat("_WindSpeedX"));
            Assert.Equal((int)UltimateUniversalMaterialParameters.WindDirection.XY, block.GetInt("_Wind"));
            Assert.Equal(Color.red, block.GetColor("_Tint"));
            Assert.Equal(Color.blue, block.GetColor("_FogColor"));
            Assert.Equal(0.5f, block.GetFloat("_FogColorLerp"), 3);
            Assert.Equal(Color.blue, Shader.GetGlobalColor(Shader.PropertyToID("FogColorBack")));
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void AZoomZoneZoomsTheCameraWhileTheKingIsInsideAndAMaskFollowsHim()
        {
            var s = KingScene.Build();
            var zone = new GameObject("ZoomZone");
            zone.SetActive(false);
            zone.transform.position = new Vector3(30f, 2f, 0f);
            // The zone is scaled by 10, so the King at (30, 1) lands inside it and the King at x 0
            // lands well outside.
            zone.transform.localScale = new Vector3(10f, 10f, 1f);
            Add<ProCamera2DTriggerZoom>(zone, ("UseKingAsTarget", true), ("TargetZoom", 2f), ("ZoomDuration", 0.5f));
            var camera = ProCamera2D.Instance;
            camera.gameObject.AddComponent<MainCameraUtilities>();
            zone.SetActive(true);
            var water = new GameObject("Water");
            var sprite = Add<SpriteRenderer>(water);
            Add<scrMaterialMaskFollow>(water, ("paramName", "_KingPos"));
            // The camera runs for a second before its size is read, giving a steady base for the
            // zoom checks.
            EngineLoop.Run(1f);
            float size = camera.GameCamera.orthographicSize;

            s.King.transform.position = new Vector3(30f, 1f, 0f);
            EngineLoop.Run(2f);
            // A target zoom of 2 halves the orthographic size, compared rounded to two decimals.
            Assert.Equal(size / 2f, camera.GameCamera.orthographicSize, 2);
            var block = new MaterialPropertyBlock();
            sprite.GetPropertyBlock(block);
            // The mask writes the King's position to _KingPos in the water sprite's property
            // block.
            Assert.Equal(30f, block.GetVector("_KingPos").x, 1);

            s.King.transform.position = new Vector3(0f, 1f, 0f);
            EngineLoop.Run(2f);
            // When the King leaves the zone, the size returns to the base.
            Assert.Equal(size, camera.GameCamera.orthographicSize, 2);
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void AnArrowsMaskFollowsItInTheShaderGlobalsAndFadesOutWhenItBreaks()
        {
            int pos1 = Shader.PropertyToID("arrowPos1"), pos2 = Shader.PropertyToID("arrowPos2"), mask1 = Shader.PropertyToID("maskState1");
            var first = new GameObject("Arrow1");
            var updater = Add<scrMaterialArrowMaskUpdater>(first, ("materialMaskLerpDuration", 0.5f));
            var second = new GameObject("Arrow2");
            second.AddComponent<scrMaterialArrowMaskUpdater>();
            // The two steps let both updaters start before they are moved. Arrow1 then lands in
            // arrowPos1 and Arrow2 in arrowPos2.
            EngineLoop.Step(2);
            first.transform.position = new Vector3(5f, 3f, 0f);
            second.transform.position = new Vector3(-2f, 1f, 0f);
            EngineLoop.Step();
            Assert.Equal(new Vector4(5f, 3f, 0f, 0f), Shader.GetGlobalVector(pos1));
            Assert.Equal(new Vector4(-2f, 1f, 0f, 0f), Shader.GetGlobalVector(pos2));
            Assert.Equal(1f, Shader.GetGlobalFloat(mask1));

            // The fade runs from 1 toward -10 over the 0.5 s lerp duration. It is partway down at
            // 0.25 s and settled at -10 by 0.75 s.
            updater.DestroyObject();
            Object.Destroy(first);
            EngineLoop.Run(0.25f);
            Assert.InRange(Shader.GetGlobalFloat(mask1), -9f, 0f);
            EngineLoop.Run(0.5f);
            Assert.Equal(-10f, Shader.GetGlobalFloat(mask1), 3);
            // Arrow1's slot is free again, so the new arrow's position goes into arrowPos1.
            var third = new GameObject("Arrow3");
            third.transform.position = new Vector3(7f, 7f, 0f);
            third.AddComponent<scrMaterialArrowMaskUpdater>();
            EngineLoop.Step(2);
            Assert.Equal(new Vector4(7f, 7f, 0f, 0f), Shader.GetGlobalVector(pos1));
            Assert.Empty(EngineLoop.Errors);
        }

        [Fact]
        public void TheIntrosEarthquakeShakesTheCameraUntilItIsStopped()
        {
            var camera = MediaScene.Camera();
            var shake = camera.GetComponent<ProCamera2DShake>();
            var soft = ScriptableObject.CreateInstance<ConstantShakePreset>();
            soft.name = "EarthquakeSoft";
            // With this preset on the camera's shake, ConstantShake moves the camera off the
            // origin within a second and StopConstantShaking brings it back.
            soft.Layers.Add(new ConstantShakeLayer { Frequency = new Vector2(5f, 10f), AmplitudeHorizontal = 50f, AmplitudeVertical = 50f });
            shake.ConstantShakePresets.Add(soft);
            var intro = new GameObject("Intro");
            intro.AddComponent<Animator>();
            var utils = intro.AddComponent<IntroUtils>();
            EngineLoop.Step();

            utils.ConstantShake();
            EngineLoop.Run(1f);
            Assert.NotEqual(Vector3.zero, camera.transform.position);
            utils.StopConstantShaking();
            EngineLoop.Run(1f);
            Assert.Equal(Vector3.zero, camera.transform.position);

            // GreatShake stops by itself: the camera is moving at 0.3 s and back at the origin a
            // second later, without a stop call.
            utils.GreatShake();
            EngineLoop.Run(0.3f);
            Assert.NotEqual(Vector3.zero, camera.transform.position);
            EngineLoop.Run(1f);
            Assert.Equal(Vector3.zero, camera.transform.position);
            Assert.Empty(EngineLoop.Errors);
        }
    }
}
