/*
 * Reacts to the object named "The King" entering or leaving this trigger. On entry it either
 * switches the background music to the fight track and then turns off its BoxCollider2D, or sets
 * an animator integer and fades in the assigned sound. On exit it sets the hide value 0.2 seconds
 * later, cancels any fade-in, and fades the sound out, stopping it 2 seconds later. Sound fades
 * run only while SoundManager reports SFX on. The Animator is fetched with GetComponent on each
 * use, so one must exist whenever haveAnimator is set.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class ItemsWithEventController : MonoBehaviour
{
    public AudioSource sound;

    // Define quando o animator vai fazer uma troca
    public bool haveAnimator;
    public string animParamenterName;
    public int animIntegerValueToAppear;
    public int animIntegerValueToDessappear;
    public float fadeTime;
    public bool changeMusicToFight;

    private Coroutine fadeInCoroutine;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            if (changeMusicToFight)
            {
                StartCoroutine(ChangeMusicToFight());
            }
            else
            {
                if (haveAnimator)
                    GetComponent<Animator>().SetInteger(animParamenterName, animIntegerValueToAppear);
                // Cancels a pending hide or fade-out left by a recent exit, including the FadeSFX
                // started on this behaviour, so they cannot stop the sound about to restart. It
                // runs before GoSoundFadeIn so the new fade survives.
                StopAllCoroutines();
                GoSoundFadeIn();
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            StartCoroutine(HideCheckPoint());
            if (fadeInCoroutine != null)
                StopCoroutine(fadeInCoroutine);
            StartCoroutine(GoSoundFadeOut());
        }
    }

    private IEnumerator HideCheckPoint()
    {
        yield return new WaitForSeconds(0.2f);
        if (haveAnimator)
            GetComponent<Animator>().SetInteger(animParamenterName, animIntegerValueToDessappear);
    }

    private void GoSoundFadeIn()
    {
        if (sound != null && SoundManager.Instance.Settings.SfxOn)
        {
            // Starting from volume zero makes the fade rise from silence up to the SoundManager
            // SFX volume over fadeTime.
            sound.volume = 0;
            sound.Play();
            // The handle is kept so OnTriggerExit2D can stop this fade before fading out.
            fadeInCoroutine = StartCoroutine(SoundManager.Instance.FadeSFX(sound, fadeTime, SoundManager.Instance.SfxVolume));
        }
    }

    private IEnumerator GoSoundFadeOut()
    {
        if (sound != null && SoundManager.Instance.Settings.SfxOn)
        {
            // The fade is not awaited. The fixed 2 second wait does not depend on fadeTime, so
            // with a fadeTime over 2 the sound stops before the fade ends.
            StartCoroutine(SoundManager.Instance.FadeSFX(sound, fadeTime, 0f));
            yield return new WaitForSeconds(2f);
            sound.Stop();
        }
    }

    public IEnumerator ChangeMusicToFight()
    {
        // Plays the fight track at three times the current music volume. For example, 0.3 becomes
        // 0.9.
        var startMusicVolume = SoundManager.Instance.MusicVolume * 3;
        StartCoroutine(SoundManager.Instance.PlayBackgroundMusic(SoundManager.Instance.FightForYourLife,
            startMusicVolume, false, true, false));

        yield return new WaitForSeconds(0.1f);

        // Turning off the collider after the switch stops a later entry from starting the fight
        // music again.
        gameObject.GetComponent<BoxCollider2D>().enabled = false;
    }
}
