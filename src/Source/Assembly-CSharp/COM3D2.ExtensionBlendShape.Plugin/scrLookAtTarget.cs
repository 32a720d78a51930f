/*
 * Each LateUpdate, also in edit mode, turns a sprite about z toward a target within a cone around
 * the parent's up direction, plus an angle offset. It can also stretch the sprite's width or
 * height to its distance from the target. Rotation eases by smoothness per frame and is left
 * unchanged outside the cone; the stretch uses the SpriteRenderer fetched in Start.
 */
using UnityEngine;
using Random = UnityEngine.Random;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Burst;

using static Unity.Mathematics.math;

[ExecuteAlways]
public class scrLookAtTarget : MonoBehaviour
{
    
    public float angleLimit;
    public float smoothness;
    public Transform target;
    public Transform dirTransform;
    public float angleOffset;
    public float sizeMod = 1;
    public bool tileTowardsTarget;
    private SpriteRenderer rend;
    public bool tileY;
    
    private NativeArray<quaternion> _resultRotation;
    private NativeArray<float2> _resultSize;
    private JobHandle? _jobHandle;

    // Start is called before the first frame update
    void Start()
    {
        rend = GetComponent<SpriteRenderer>();
    }

    void LateUpdate()
    {
        Vector2 dirToTarget = new Vector2(target.position.x - transform.position.x,  target.position.y - transform.position.y);
        var veci =  transform.parent.rotation * Vector2.up;
        
        float newAngleOffset = angleOffset;
        if (dirTransform)
        {
            // A dirTransform with x scale -1 negates the offset, mirroring the aim.
            newAngleOffset *= dirTransform.localScale.x;
        }

        // The offset is added to the unsigned angle before the limit test: with a limit of 60 and
        // an offset of 10, angles up to 50 degrees pass.
        if (Vector2.Angle(veci, dirToTarget) + newAngleOffset <= angleLimit)
        {
            var limitRot = Quaternion.Euler(0, 0,Vector2.SignedAngle(veci, dirToTarget));
            var newRot = Quaternion.Euler(0, 0, transform.parent.rotation.eulerAngles.z+limitRot.eulerAngles.z+newAngleOffset);
            transform.rotation = Quaternion.Lerp(transform.rotation, newRot, smoothness);
        }

        if (tileTowardsTarget)
        {
            if (tileY)
            {
                var vectorDir = transform.position - target.position;
                var vectorDirDivided = new Vector3(vectorDir.x/transform.localScale.x, vectorDir.y/ transform.localScale.y, vectorDir.z/ transform.localScale.z);
                
                // The new size is the world distance times sizeMod, so 3 units with sizeMod 2
                // gives 6; SpriteRenderer.size takes effect in sliced or tiled draw mode.
                rend.size = new Vector2(rend.size.x, vectorDir.magnitude*sizeMod);    
            }
            else
            {
                var vectorDir = transform.position - target.position;
                var vectorDirDivided = new Vector3(vectorDir.x/transform.localScale.x, vectorDir.y/ transform.localScale.y, vectorDir.z/ transform.localScale.z);
                rend.size = new Vector2(vectorDir.magnitude*sizeMod, rend.size.y);    
            }
            
        }

    }
}
