/*
 * Starts the ascension cave ambient background music through the shared sound manager after a 0.01
 * second delay.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

public class AscensionCaveMusicController : MonoBehaviour
{
    private void Start()
    {
        
    }

    private IEnumerator StartMusic()
    {
        yield return new WaitForSeconds(0.01f);
        StartCoroutine(SoundManager.Instance.PlayBackgroundMusic(SoundManager.Instance.AscensionCaveAmbient,0,true,true));
    }
}
