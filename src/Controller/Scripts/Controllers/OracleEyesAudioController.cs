/*
 * Plays two clips in alternation through AudioManager and hands playback from one to the other.
 * Each PlayTheMaracas call starts the clip opposite to the last one. PlayAudioClipInTime then
 * starts the new clip at its length minus the old clip's current time and stops the old one.
 * currentIdClip holds the id of whichever clip is current.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OracleEyesAudioController : MonoBehaviour
{
    public AudioClip growClip;
    public AudioClip downClip;
    public float volume;
    /// <summary>
    /// Zero means no clip is tracked yet, so the first call only records its id.
    /// </summary>
    private int currentIdClip = 0;
    private bool isGrow = false;

    public void Test(float Time)
    {
        StartCoroutine(TestCorr(Time));
    }

    public IEnumerator TestCorr(float Time)
    {
        PlayTheMaracas();
        yield return new WaitForSeconds(Time);
        PlayTheMaracas();
    }

    public void PlayTheMaracas()
    {
        if (isGrow)
        {
            StartCoroutine(PlayAudioClipInTime(downClip));
        }
        else
        {
            StartCoroutine(PlayAudioClipInTime(growClip));
        }

        isGrow = !isGrow;
    }

    IEnumerator PlayAudioClipInTime(AudioClip clip)
    {
        int nextClipId = AudioManager.Instance.PlayClip(AudioManager.AudioType.Sfx, clip, false, true,
            true, true, true, volume, 1f, 0.5f, -1, -1, true);
        
        AudioSource currentAudioSource = AudioManager.Instance.GetClip(currentIdClip);

        if (currentIdClip==0 || ! currentAudioSource )
        {
            currentIdClip = nextClipId;
            yield break;
        }
        
        yield return new WaitForFixedUpdate();
        
        // Example: the new clip is 3 s long and the old source is at 1 s, so the new one resumes
        // at 2 s.
        AudioManager.Instance.GetClip(nextClipId).time = clip.length - currentAudioSource.time;
        
        AudioManager.Instance.StopClipAndDestroy(AudioManager.AudioType.Sfx, currentIdClip, 0.5f);
        currentIdClip = nextClipId;
    }
}
