/*
 * Eases this transform toward target plus posOffset each LateUpdate, also in edit mode: a
 * posSmooth of 0.5 halves the gap every frame, and 1 snaps.
 */
using UnityEngine;

[ExecuteAlways]
public class scrSimpleFollowSmooth : MonoBehaviour
{
    [SerializeField] private bool positionFollow = true;
    [SerializeField] private float posSmooth;
    [SerializeField] private Transform target;
    [SerializeField] private Vector3 posOffset;
    private void LateUpdate()
    {
        if (positionFollow)
        {
            transform.position = Vector3.Lerp(transform.position, target.position + posOffset, posSmooth);
        }
    }
}
