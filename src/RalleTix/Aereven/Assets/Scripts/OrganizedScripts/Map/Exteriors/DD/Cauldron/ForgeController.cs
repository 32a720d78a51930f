/*
 * Starts the forge background music through the sound manager after a very short wait once the
 * scene begins.
 */
using MoreMountains.CorgiEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ForgeController : MonoBehaviour
{
    private void Start() {
        StartCoroutine(StartMusic());
    }

    private IEnumerator StartMusic() {
        // The wait moves the music call out of Start and into a later frame.
        yield return new WaitForSeconds(0.01f);
        StartCoroutine(SoundManager.Instance.PlayBackgroundMusic(SoundManager.Instance.Forge, 0f, true, true,false));
    }
}
