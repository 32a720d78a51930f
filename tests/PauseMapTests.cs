using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Rewired;
using Tests.Scenes;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;
using Conditions = MoreMountains.CorgiEngine.CharacterStates.CharacterConditions;

namespace Tests
{
    public class PauseMapTests : GameTest
    {
        int _paused, _resumed;
        void OnPause() => _paused++;
        void OnResume() => _resumed++;

        [Fact]
        public void PauseButtonStopsTheGameUntilPressedAgain()
        {
            var game = SaveScene.Game("Wasteland");
            var king = KingVariables._theKing;
            var gui = Singleton<GUIManager>.Instance;
            var cameraData = Camera.main.GetComponent<UniversalAdditionalCameraData>();
            GameManager.OnPause += OnPause;
            GameManager.OnResume += OnResume;
            try
            {
                EngineLoop.Step();
                RewiredInput.Press("Pause");
                EngineLoop.Step(2);
                Assert.Equal((0f, true, true, 1), (Time.timeScale, game.Paused, gui.PauseScreen.activeSelf, _paused));
                Assert.True(king.GetComponent<Animator>().GetBool("Pause"));
                Assert.Equal(Conditions.Paused, king.GetComponent<Character>().ConditionState.CurrentState);
                Assert.Equal((false, RenderMode.ScreenSpaceCamera), (cameraData.renderPostProcessing, gui.MainCanvas.renderMode));

                RewiredInput.Press("Pause");
                EngineLoop.Step(6);
                Assert.Equal((1f, false, false, 1), (Time.timeScale, game.Paused, gui.PauseScreen.activeSelf, _resumed));
                Assert.False(king.GetComponent<Animator>().GetBool("Pause"));
                Assert.Equal(Conditions.Normal, king.GetComponent<Character>().ConditionState.CurrentState);
                Assert.True(cameraData.renderPostProcessing);
            }
            finally
            {
                GameManager.OnPause -= OnPause;
                GameManager.OnResume -= OnResume;
            }
        }

        [Fact]
        public void PauseMenuGoesBackToTheMainMenuAfterSaving()
        {
            var game = SaveScene.Game("Wasteland");
            ESAsync.SetCurrentSlot(1);
            var menu = SaveScene.Add<MenuPauseController>(Singleton<GUIManager>.Instance.PauseScreen, "PauseMenu");
            RewiredInput.Press("Pause");
            EngineLoop.Step(2);
            ESAsync.Save("ActualSceneName", "Wasteland");

            menu.gotoMainMenuNow();
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenuV2"));
            Assert.True(SaveScene.Saved());
            Assert.Equal("Wasteland", new ES3File(SaveFolder + "/savefile1.save", true).Load("ActualSceneName", ""));
            Assert.True(game.firstSave);
        }
    }
}
