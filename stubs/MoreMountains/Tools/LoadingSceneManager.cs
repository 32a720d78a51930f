// Stand-in for MoreMountains Tools' LoadingSceneManager: loads the destination scene asynchronously through the stand-in
// SceneManager (the loading screen scene holds nothing here, so it is skipped).
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MoreMountains.Tools
{
    public class LoadingSceneManager : MonoBehaviour
    {
        // The scene being loaded, and its operation, for whoever shows the progress.
        public static string SceneToLoad { get; protected set; }
        public static AsyncOperation LoadOperation { get; protected set; }

        static LoadingSceneManager() => EngineLoop.ResetHooks.Add(() => { SceneToLoad = null; LoadOperation = null; });

        public static void LoadScene(string sceneToLoad)
        {
            SceneToLoad = sceneToLoad;
            LoadOperation = SceneManager.LoadSceneAsync(sceneToLoad);
            LoadOperation.allowSceneActivation = true;
        }
    }
}
