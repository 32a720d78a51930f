using UnityEngine;

// A line detector that stays still while its enemy moves: it sits on the object that holds the enemy (the IController
// is among its children), its line keeps the direction of its own transform whatever way the enemy faces, and the enemy
// may carry its origin along through DetectionOriginOffset.
public class DetectorLineAeternumStatic : DetectorLineAeternum
{
    protected override IController FindController()
    {
        return GetComponentInChildren<IController>();
    }

    protected override Vector2 LookDirection()
    {
        return transform.right;
    }
}
