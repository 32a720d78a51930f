/*
 * Holds a coroutine that waits 0.01 seconds, then plays TempleOfTheKings as background music; no
 * Unity message in the class starts it.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class TempleDoor1Controller : MonoBehaviour
{
    private IEnumerator StartMusic()
    {
        yield return new WaitForSeconds(0.01f);
        StartCoroutine(SoundManager.Instance.PlayBackgroundMusic(SoundManager.Instance.TempleOfTheKings, 0f, true, true, false));
    }
}
