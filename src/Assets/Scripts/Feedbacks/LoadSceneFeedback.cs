/*
 * Loads the scene named sceneName when played. It either lets the scene activate as soon as
 * loading finishes, or holds activation for showSceneDelay seconds first.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;
using MoreMountains.Feedbacks;

[FeedbackPath("Scene/Load Scene")]
public class LoadSceneFeedback : MMFeedback
{
    [SerializeField] private string sceneName;
    [SerializeField] private bool loadAsync;
    [SerializeField, ShowIf("loadAsync")] private float showSceneDelay;

    private bool _fired = false;

    protected override void CustomPlayFeedback(Vector3 position, float attenuation = 1.0F)
    {
        // _fired drops repeat plays while a load is pending; only the delayed path clears it
        // again.
        if (!Active || _fired) 
            return;

        _fired = true;
        
        if (loadAsync)
        {
            StartCoroutine(LoadSceneAsync());
        }
        else
        {
            AsyncOperation sceneAsync = SceneManager.LoadSceneAsync(sceneName);
            sceneAsync.allowSceneActivation = true;
        }
    }

    private IEnumerator LoadSceneAsync()
    {
        AsyncOperation sceneAsync = SceneManager.LoadSceneAsync(sceneName);
        sceneAsync.allowSceneActivation = false;

        // WaitForSeconds follows scaled time, so a time scale of 0 holds the new scene back.
        yield return new WaitForSeconds(showSceneDelay);

        sceneAsync.allowSceneActivation = true;
        
        _fired = false;
    }
}
