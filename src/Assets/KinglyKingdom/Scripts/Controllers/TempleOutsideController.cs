/*
 * Plays the temple background track: StartMusic waits 0.01 seconds, then runs the SoundManager's
 * PlayBackgroundMusic coroutine with TempleOfTheKings.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class TempleOutsideController : MonoBehaviour
{
    IEnumerator StartMusic()
    {
        yield return new WaitForSeconds(0.01f);
        StartCoroutine(SoundManager.Instance.PlayBackgroundMusic(SoundManager.Instance.TempleOfTheKings, 0.0f, true, true, false));
    }
}
