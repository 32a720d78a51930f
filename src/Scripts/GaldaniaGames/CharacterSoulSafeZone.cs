/*
 * While the player stays in this trigger, the soul spawn is overridden with the spawn point
 * closest to the king, or the zone's own position when there are no points; leaving clears the
 * override after a short delay.
 */
using System.Collections;
using UnityEngine;

public class CharacterSoulSafeZone : MonoBehaviour
{
    [SerializeField] private Transform[] soulSpawnPoints;
    private Coroutine _exitCoroutine;
    
    private void OnTriggerStay2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;
        
        // Coming back within the 0.1 s exit delay cancels the pending clear, so a brief exit keeps
        // the override.
        if (_exitCoroutine != null)
        {
            StopCoroutine(_exitCoroutine);
            _exitCoroutine = null;
        }
        KingVariables._characterSoul.OverrideSoulSpawn = FindClosestSpawn() == null ? transform.position : FindClosestSpawn().position;
    }

    private Transform FindClosestSpawn()
    {
        float min = float.MaxValue;
        Transform closest = null;
        for (int i = 0; i < soulSpawnPoints.Length; i++)
        {
            var point = soulSpawnPoints[i];
            Vector2 diff = (Vector2)point.transform.position - (Vector2)KingVariables._theKing.transform.position;
            // Distance is compared in 2D, so Z is ignored.
            if (diff.magnitude < min)
            {
                min = diff.magnitude;
                closest = point;
            }
        }
        return closest;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;
        
        _exitCoroutine = StartCoroutine(ExitZoneDelayed());
    }

    private IEnumerator ExitZoneDelayed()
    {
        yield return new WaitForSeconds(0.1f);
        KingVariables._characterSoul.OverrideSoulSpawn = null;
    }
}
