/*
 * On scene start, waits 0.01 seconds, at least one frame, then has the SoundManager play
 * WastelandOfTheFallen as background music.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class WOTFSZone1Controller : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(StartMusic());
    }
    
    private IEnumerator StartMusic()
    {
        yield return new WaitForSeconds(0.01f);
        StartCoroutine(SoundManager.Instance.PlayBackgroundMusic(SoundManager.Instance.WastelandOfTheFallen, 0f, true, true, false));
    }
}
