/*
 * Gathers every AudioSource on this object at Start, and calls GoSound at Start or on each enable,
 * depending on the two flags. StopSound stops the source at index. FadeSound is a coroutine that
 * moves a source's volume toward a target over the given time and returns at once while sound
 * effects are off.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections;
using UnityEngine;

public class RandomSound : MonoBehaviour
{
    public AudioSource[] sound;
    public bool soundAtStart;
    public bool onEnable;
    public bool fade;
    public float fadeTime;
    public float volumeMultiplier = 1.0f;
    private int index;

    void Start()
    {
        sound = GetComponents<AudioSource>();

        if (soundAtStart)
        {
            GoSound();
        }
    }

    private void OnEnable()
    {
        if (onEnable)
        {
            GoSound();
        }
    }

    public void GoSound()
    {
    }

    public void StopSound()
    {
        sound[index].Stop();
    }

    //subida de intensidad del sonido progresiva para no petar los oidos
    public IEnumerator FadeSound(AudioSource audioSource, float duration, float targetVolume)
    {
        if (!SoundManager.Instance.Settings.SfxOn) 
            yield break;
        
        float currentTime = 0;
        float start = audioSource.volume;
        while (currentTime < duration)
        {
            currentTime += Time.deltaTime;
            // Example: from 0.2 toward 1 over 2 seconds, the volume is 0.6 after 1 second; Lerp
            // clamps t, so the last step lands exactly on the target.
            audioSource.volume = Mathf.Lerp(start, targetVolume, currentTime / duration);
            yield return null;
        }
    }
}
