/*
 * Rings a bell clip through AudioManager every timeLoop seconds while haveSound is set. The static
 * isPlaying and preWaitTime are shared across instances. A new instance waits until no other one
 * is playing. It then waits preWaitTime, or timeLoop while preWaitTime is still below zero, before
 * the first ring.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RegularBells : MonoBehaviour
{
    public bool haveSound;
    public AudioClip clip;
    public float timeLoop = 30;
    [Range(0f, 1f)] public float volumeMultiplier = 1f;

    private static bool isPlaying;
    private static float preWaitTime = -1;

    private DateTime instanciateMoment;
    private string activeScene;

    private IEnumerator Start()
    {
        activeScene = SceneManager.GetActiveScene().name;

        while (isPlaying)
        {
            yield return new WaitForSeconds(0.5f);
        }

        yield return new WaitForSeconds(preWaitTime < 0 ? timeLoop : preWaitTime);

        while (haveSound)
        {
            isPlaying = true;
            
            if (clip && AudioManager.Instance)
            {
                instanciateMoment = DateTime.Now;
                AudioManager.Instance.PlayClip(AudioManager.AudioType.Sfx, clip, false, true, true, true,false, volumeMultiplier);
            }

            yield return new WaitForSeconds(timeLoop);
        }
    }

    private void OnDestroy()
    {
        isPlaying = false;
        
        var preTime = 0;
        
        // Example: destroyed 12 seconds after the last ring with timeLoop 30, preWaitTime becomes
        // 12; a value above timeLoop is capped to timeLoop.
        preTime = (DateTime.Now - instanciateMoment).Seconds;
        
        preWaitTime = preTime > timeLoop ? timeLoop : preTime;
    }
}
