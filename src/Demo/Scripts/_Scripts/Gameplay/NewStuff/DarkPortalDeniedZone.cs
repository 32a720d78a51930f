/*
 * Blocks the king's dark portal skill while the player is inside this trigger, and restores it
 * from the saved HaveDarkPortal value a tenth of a second after the player leaves.
 */
using System.Collections;
using UnityEngine;

public class DarkPortalDeniedZone : MonoBehaviour
{
    private Coroutine _exitCoroutine;

    private void OnTriggerStay2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;
        // Staying inside cancels a restore that an earlier exit started, so a quick exit and
        // re-entry keeps the portal blocked.
        if (_exitCoroutine != null)
        {
            StopCoroutine(_exitCoroutine);
            _exitCoroutine = null; 
        }
        KingVariables._skillController.darkPortalAllowed = false;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;
        _exitCoroutine = StartCoroutine(ExitZoneDelayed());
    }

    private IEnumerator ExitZoneDelayed()
    {
        yield return new WaitForSeconds(0.1f);
        KingVariables._skillController.darkPortalAllowed = ESAsync.Load("HaveDarkPortal", false);
    }
}
