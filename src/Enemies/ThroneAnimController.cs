/*
 * Handles a throne checkpoint. When the object named "The King" enters, it shows the checkpoint
 * animation, fades the background music out, and in Rest records this throne in GameManager and
 * saves progress. Leaving clears GameManager.inThrone, fades the music back to MusicVolume and
 * hides the checkpoint after a short delay. Enter and stay set the entered flag for any collider,
 * and only the King's exit clears it; this lets HideCheckPoint skip hiding when contact resumes
 * within 0.2 s.
 */
using System.Collections;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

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
            // Cancels a pending HideCheckPoint or fade-in from an earlier exit before the mute
            // starts.
            StopAllCoroutines();
            StartCoroutine(MuteMusic());
            Rest();
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        entered = true;
        // Re-shows a checkpoint that went back to status 0 while the King stayed inside; this path
        // fades the music but does not call Rest.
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
            GameManager.Instance.inThrone = false;
            StopAllCoroutines();
            StartCoroutine(HideCheckPoint());

            StartCoroutine(PersistentSingleton<SoundManager>.Instance.FadeMusic(
                PersistentSingleton<SoundManager>.Instance._backgroundMusic, 2f,
                PersistentSingleton<SoundManager>.Instance.MusicVolume));
        }
    }

    // The King rests at this throne: it becomes his last throne (where he comes back after a death) and the save point.
    void Rest()
    {
        var gameManager = GameManager.Instance;
        var checkPoint = GetComponentInParent<CheckPoint>();
        var sceneName = SceneManager.GetActiveScene().name;
        gameManager.inThrone = true;
        gameManager.LastThroneScene = sceneName;
        // A full throne stores its throneName and a mini throne stores its GameObject name.
        gameManager.LastThroneCheckPointOtherScene = checkPoint.throne ? checkPoint.throneName : checkPoint.name;
        // Full thrones and mini thrones are kept in separate GameManager fields.
        if (checkPoint.throne) gameManager.LastThroneCheckPoint = checkPoint;
        else gameManager.LastMiniThroneCheckPoint = checkPoint;

        // Only a scene listed in gameManager.thrones gets its throne marked available and its
        // entry point saved; the saves below happen either way.
        KingThrone throne = gameManager.thrones.FirstOrDefault(t => t.sceneName.Equals(sceneName));
        if (throne != null)
        {
            throne.available = true;
            ESAsync.Save("ActualSceneEntryPoint", throne.entryPointIndex);
        }
        ESAsync.Save("ActualSceneName", sceneName);
        ESAsync.Save("Throne.Discovered." + sceneName, true);
        ESAsync.Save("LastThroneScene", sceneName);
        EnemyRespawnManager.EnemiesCanRespawnFromThrone(sceneName);
        ESAsync.SaveGame();
    }

    IEnumerator HideCheckPoint()
    {
        yield return new WaitForSeconds(0.2f);
        if (!entered)
        {
            // Status 2 runs for one second before the checkpoint returns to status 0, which lets
            // OnTriggerStay2D show it again.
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
