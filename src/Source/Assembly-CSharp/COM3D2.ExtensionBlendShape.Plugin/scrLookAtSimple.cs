/*
 * Each physics step, and in edit mode, rotates about z so the local x axis points at the target; a
 * target straight above gives atan2(1, 0) = 90 degrees.
 */
using UnityEngine;

[ExecuteAlways]
public class scrLookAtSimple : MonoBehaviour {

    public Transform target;
    
    private void FixedUpdate()
    {
        var targetDir = target.position - transform.position;
        var angle = Mathf.Atan2(targetDir.y, targetDir.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }
}
