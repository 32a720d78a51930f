/*
 * Starts the ambient background music through the shared SoundManager just after the scene begins.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class CradleLightMusicController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(StartMusic());
    }


    IEnumerator StartMusic()
    {
        // The short scaled-time wait pushes the call past the first frame, after other objects
        // have run their Start.
        yield return new WaitForSeconds(0.01f);
        StartCoroutine(PersistentSingleton<SoundManager>.Instance.PlayBackgroundMusic(
            PersistentSingleton<SoundManager>.Instance.CradleOfLightAmbient, 0, true, true, false));
    }
}
