using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class ThroneAnimController : MonoBehaviour
{
    public Animator checkPointAnim;
    bool entered;

    void OnTriggerEnter2D(Collider2D other)
    {
        entered = true;
        if (other.gameObject.name == "The King")
        {
            checkPointAnim.SetInteger("status", 1);
            StopAllCoroutines();
            StartCoroutine(MuteMusic());
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        entered = true;
        if (other.gameObject.name == "The King" && checkPointAnim.GetInteger("status") == 0)
        {
            checkPointAnim.SetInteger("status", 1);
            StartCoroutine(PersistentSingleton<SoundManager>.Instance.FadeMusic(
                PersistentSingleton<SoundManager>.Instance._backgroundMusic, 2f, 0));
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.name == "The King")
        {
            entered = false;
            StopAllCoroutines();
            StartCoroutine(HideCheckPoint());

            StartCoroutine(PersistentSingleton<SoundManager>.Instance.FadeMusic(
                PersistentSingleton<SoundManager>.Instance._backgroundMusic, 2f,
                PersistentSingleton<SoundManager>.Instance.MusicVolume));
        }
    }

    IEnumerator HideCheckPoint()
    {
        yield return new WaitForSeconds(0.2f);
        if (!entered)
        {
            checkPointAnim.SetInteger("status", 2);
            yield return new WaitForSeconds(1);
            checkPointAnim.SetInteger("status", 0);
        }
    }

    IEnumerator MuteMusic()
    {
        yield return new WaitForSeconds(0.01f);
        StartCoroutine(PersistentSingleton<SoundManager>.Instance.FadeMusic(
            PersistentSingleton<SoundManager>.Instance._backgroundMusic, 2f, 0));
    }
}
