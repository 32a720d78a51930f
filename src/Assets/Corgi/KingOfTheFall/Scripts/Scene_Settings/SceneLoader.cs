/*
 * When this object starts, loads the scene named by GameManager.Instance.sceneToLoad through
 * Addressables. If that operation does not succeed, it retries with SceneManager under the same
 * name, and if that also fails it goes to the MainMenuV2 level through LevelManager.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    void Start()
    {
        Addressables.LoadSceneAsync(GameManager.Instance.sceneToLoad).Completed += SceneLoadComplete;
    }

    private void SceneLoadComplete(AsyncOperationHandle<SceneInstance> sceneAsync)
    {
        switch (sceneAsync.Status)
        {
            case AsyncOperationStatus.Succeeded:
                Debug.Log("------ ESCENA CARGADA CORRECTAMENTE ------");
                break;
            // None is handled like Failed and takes the fallback path.
            case AsyncOperationStatus.None:
            case AsyncOperationStatus.Failed:
                Debug.LogError("Scene Addressable CAN'T load");
                try
                {
                    var asyncScene = SceneManager.LoadSceneAsync(GameManager.Instance.sceneToLoad);
                    // A null result is turned into an exception, so that it and any thrown error
                    // take the same path to the main menu.
                    if (asyncScene == null) throw new System.InvalidOperationException();
                }
                catch (System.Exception)
                {
                    Debug.LogError("Scene ISN'T valid. Going to MainMenu");
                    LevelManager.Instance.GotoLevel("MainMenuV2");
                }

                break;
        }
    }
}
