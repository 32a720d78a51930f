/*
 * Repeatedly spawns prefab rigidbodies at random points inside the emitter rectangle. Each one is
 * launched with an impulse of random strength and angle, emitFeedbacks plays, and a random
 * interval passes before the next spawn. The loop continues while ActionInProgress is true and the
 * component is active and enabled. When the object is selected, a gizmo draws the angle range as
 * two rays and an arc.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class AIActionGhostGiantAttack : AIActionAttackBase
{
    [SerializeField] [MinMaxSlider(0f, 60f)]
    private Vector2 timeBetweenRange;
    [SerializeField] [MinMaxSlider(0f, 50f)]
    private Vector2 forceRange;
    [SerializeField] [MinMaxSlider(-360f, 360f)]
    private Vector2 forceAngleRange;
    [SerializeField]
    private RectTransform emitter;
    [SerializeField]
    private Rigidbody2D prefab;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks emitFeedbacks;
    
    protected override IEnumerator Attack()
    {
        do
        {
            emitter.GetWorldCorners(_emitterCorners);
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that
            // order, so corners 0 and 3 bound x and corners 0 and 1 bound y; this holds for an
            // unrotated emitter.
            var spawnPoint = new Vector2(Random.Range(_emitterCorners[0].x, _emitterCorners[3].x), Random.Range(_emitterCorners[0].y, _emitterCorners[1].y));
            var rBody = Instantiate(prefab, spawnPoint, Quaternion.identity);
            var force = Random.Range(forceRange.x, forceRange.y);
            var angle = Random.Range(forceAngleRange.x, forceAngleRange.y);
            // The vector (force, 0) is rotated by angle around z, so 0 degrees pushes right and 90
            // pushes up; e.g. force 10 at 90 degrees gives the impulse (0, 10).
            rBody.AddForce(Quaternion.AngleAxis(angle, Vector3.forward) * new Vector2(force, 0), ForceMode2D.Impulse);
            
            emitFeedbacks?.PlayFeedbacks();
            
            yield return new WaitForSeconds(Random.Range(timeBetweenRange.x, timeBetweenRange.y));
        } while (ActionInProgress && isActiveAndEnabled);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(emitter.position, emitter.position + Quaternion.AngleAxis(forceAngleRange.x, Vector3.forward) * new Vector3(8, 0));
        Gizmos.DrawLine(emitter.position, emitter.position + Quaternion.AngleAxis(forceAngleRange.y, Vector3.forward) * new Vector3(8, 0));
        
        var prevPos = Vector3.zero;
        var origin = Quaternion.AngleAxis(forceAngleRange.x, Vector3.forward) * new Vector3(8, 0);
        // One arc point per whole degree, inclusive; e.g. a range of -30 to 30 gives 61 points,
        // starting at the lower ray and stepping one degree each.
        var size = forceAngleRange.y - forceAngleRange.x + 1;
        for (var i = 0; i < size; i++)
        {
            var q = Quaternion.AngleAxis(i, Vector3.forward);
            var v = emitter.position + q * origin;
            if (i > 0)
            {
                Gizmos.DrawLine(v, prevPos);
            }
            prevPos = v;
        }
    }
    private readonly Vector3[] _emitterCorners = new Vector3[4];
}
