/*
 * Eases this transform toward a target every LateUpdate, in play and edit mode, and can also
 * follow the target's rotation or jump once to a fixed position. Each lerp covers a fixed fraction
 * of the remaining gap per frame, so a smoothing value of 1 snaps, 0 holds still, and the speed
 * depends on frame rate.
 */
using UnityEngine;

[ExecuteAlways]
public class scrFollowSmooth : MonoBehaviour
{
    [SerializeField] private bool positionFollow = true;
    [SerializeField] private bool positionLocal;
    [SerializeField] private Transform scaleTarget;
    [SerializeField] private float posSmooth;
    [SerializeField] private Transform target;
    [SerializeField] private bool rotationFollow;
    [SerializeField] private float rotSmooth;
    [SerializeField] private Vector3 posOffset;
    [SerializeField] private float rotOffset;
    [SerializeField] private bool resetPosition;
    [SerializeField] private Vector3 resetPositionValue;
    private void LateUpdate()
    {
        if (positionFollow)
        {
            if (positionLocal)
            {
                // Only the x offset is scaled, so a scaleTarget with x scale -1 mirrors it:
                // posOffset (2,1,0) becomes (-2,1,0).
                var newLocalOffset = new Vector3(posOffset.x*scaleTarget.transform.localScale.x, posOffset.y, posOffset.z);
                transform.position = Vector3.Lerp(transform.position, target.position + newLocalOffset, posSmooth);    
            }
            else
            {
                transform.position = Vector3.Lerp(transform.position, target.position + posOffset, posSmooth);
            }
        }

        if (rotationFollow)
        {
            var newRot = Quaternion.Euler(target.rotation.eulerAngles.x, target.rotation.eulerAngles.y, target.rotation.eulerAngles.z + rotOffset);
            transform.rotation = Quaternion.Lerp(transform.rotation, newRot, rotSmooth);    
        }

        if (resetPosition)
        {
            // The flag is cleared first so the jump happens once; it runs after the follow step
            // and overrides it for this frame.
            resetPosition = false;
            transform.position = resetPositionValue;
        }
    }
}
