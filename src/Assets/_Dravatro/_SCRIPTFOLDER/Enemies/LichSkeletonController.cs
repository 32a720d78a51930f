/*
 * Each frame, moves an IK target sideways against the flying speed by mapping horizontal velocity
 * from [-FlySpeed, FlySpeed] onto [targetIKMaxX, -targetIKMaxX]; full speed to the right puts the
 * target at -targetIKMaxX.
 */
using MoreMountains.CorgiEngine;
using Unity.Mathematics;
using UnityEngine;

public class LichSkeletonController : MonoBehaviour
{
    [SerializeField] private float targetIKMaxX;
    [SerializeField] private Transform targetIK;
    
    private CorgiController _corgiController;
    private CharacterFly _characterFly;

    private void Awake()
    {
        _corgiController = GetComponent<CorgiController>();
        _characterFly = GetComponent<CharacterFly>();
    }

    private void Update()
    {
        var localPosition = targetIK.localPosition;
        localPosition.x = math.remap(-_characterFly.FlySpeed, _characterFly.FlySpeed, targetIKMaxX, -targetIKMaxX, _corgiController.Speed.x);
        // A FlySpeed of zero makes the remap divide by zero, and such results fall back to 0.
        localPosition.x = float.IsNaN(localPosition.x)|| float.IsInfinity(localPosition.x) ? 0 : localPosition.x;
        targetIK.localPosition = localPosition;
    }
}
