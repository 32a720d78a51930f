/*
 * Holds three ambient clips and a coroutine that waits 0.01 seconds, then starts SoundManager
 * ambient playback with both flags true.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class AmbientController: MonoBehaviour
{
    public AudioClip ambient1, ambient2, ambient3;

    void Start()
    {
    }

    IEnumerator StartAmbient()
    {
        yield return new WaitForSeconds(0.01f);
        StartCoroutine(SoundManager.Instance.PlayAmbients(true, true));
    }
}
