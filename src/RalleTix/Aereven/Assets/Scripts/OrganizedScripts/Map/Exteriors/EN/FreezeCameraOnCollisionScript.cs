/*
 * When the player enters the trigger, the camera stops following and drops its targets. After
 * timeToDie, the player is killed if health is 30 or less, and otherwise goes through the
 * blade-contact path. Leaving the trigger stops that pending outcome and waits half a second if
 * the outcome already ran. It then restores following and re-adds the character's camera target.
 * The hitted flag links the two coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class FreezeCameraOnCollisionScript : MonoBehaviour
{
    private Coroutine onEnterCor;
    public float timeToDie = 1f;
    private bool hitted;

    private void OnTriggerExit2D(Collider2D other) {
        if (other.CompareTag("Player")) {
            StartCoroutine(OnExitCoroutine());
        }
    }

    private void OnTriggerEnter2D(Collider2D other) {
        if (other.CompareTag("Player")) {
            onEnterCor = StartCoroutine(OnEnterCoroutine());
        }
    }

    private IEnumerator OnEnterCoroutine() {
        ProCamera2D.Instance.FollowHorizontal = false;
        ProCamera2D.Instance.FollowVertical = false;
        ProCamera2D.Instance.RemoveAllCameraTargets(0);
        yield return new WaitForSeconds(timeToDie);
        hitted = true;
        // This is an inclusive threshold: a player at exactly 30 health is killed, and one at 31
        // takes the blade contact.
        if (KingVariables._health.CurrentHealth <= 30) {
            // The map is saved and TotalDie is set before KillPlayer is called.
            Singleton<GUIManager>.Instance.SaveMap();
            KingVariables._Character.TotalDie = true;
            Singleton<LevelManager>.Instance.KillPlayer(KingVariables._Character);
        }
        else {
            Singleton<LevelManager>.Instance.BladeContact = true;
            Singleton<LevelManager>.Instance.PlayerTouchBlades(KingVariables._Character);
        }
    }

    private IEnumerator OnExitCoroutine() {
        // Leaving before timeToDie ends stops the enter coroutine, so neither death nor blade
        // contact happens.
        StopCoroutine(onEnterCor);
        if (hitted) {
            hitted = false;
            yield return new WaitForSeconds(0.5f);
        }
        ProCamera2D.Instance.FollowHorizontal = true;
        ProCamera2D.Instance.FollowVertical = true;
        // The camera jumps to the target first, and the target is added again one frame later.
        ProCamera2D.Instance.MoveCameraInstantlyToPosition(KingVariables._Character.CameraTarget.transform.position);
        
        yield return null;
        
        ProCamera2D.Instance.AddCameraTarget(KingVariables._Character.CameraTarget.transform, 1, 1, 0);
    }
}
