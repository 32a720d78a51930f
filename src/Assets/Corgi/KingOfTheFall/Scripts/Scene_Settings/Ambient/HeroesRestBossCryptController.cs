/*
 * On scene start, stops the current background music, waits 6.1 seconds, then plays the Garibaldi
 * track through the SoundManager as a nested coroutine.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class HeroesRestBossCryptController : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(StartMusic());
    }
    
    private IEnumerator StartMusic()
    {
        SoundManager.Instance.StopBackgroundMusic(true);

        //How long does the starting jingle last?
        yield return new WaitForSeconds(6.1f);
        
        StartCoroutine(SoundManager.Instance.PlayBackgroundMusic(SoundManager.Instance.Garibaldi, 0f, true, true, false));
    }
}
