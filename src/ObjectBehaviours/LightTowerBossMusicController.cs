/*
 * Waits 0.01 seconds after Start, then has SoundManager play the light tower boss fight track as
 * background music with no fade-in.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections;
using UnityEngine;

public class LightTowerBossMusicController : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(StartMusic());
    }

    private IEnumerator StartMusic()
    {
        yield return new WaitForSeconds(0.01f);

        StartCoroutine(SoundManager.Instance.PlayBackgroundMusic(SoundManager.Instance.LightTowerBossFight, startFadeDuration: 0));

    }
}
