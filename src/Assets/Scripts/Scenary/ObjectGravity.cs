/*
 * Each frame turns the object so its local down points at the nearest gravity point whose range
 * covers it, or at world down if none does.
 */
using System.Linq;
using UnityEngine;

public class ObjectGravity : MonoBehaviour
{
    private Vector3 _gravityDirection;

    private void Update()
    {
        _gravityDirection = KingVariables._characterGravity.GravityPoints
            .Where(gp => Vector3.Distance(gp.transform.position, transform.position) <= gp.DistanceOfEffect)
            .Select(gp => gp.transform.position - transform.position)
            .OrderBy(dir => dir.magnitude)
            .DefaultIfEmpty(Vector3.down)
            .FirstOrDefault().normalized;
        
        // A direction of (1, 0) lies +90° from down, so the object turns 90° counterclockwise
        // around z.
        transform.rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.down, _gravityDirection), Vector3.forward);
    }
}
