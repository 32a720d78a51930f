/*
 * Moves a particle system to a pivot point, offsets its emission shape to a second world point and
 * plays it; the event method reads both points from inspector transforms.
 */
using UnityEngine;

public class ParticleSetDualTarget : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem parSys;
    private ParticleSystem.ShapeModule _shapeModule;

    [SerializeField]
    private Transform pivotPosition;
    [SerializeField]
    private Transform emitterPosition;

    private void Awake()
    {
        _shapeModule = parSys.shape;
    }
    
    public void SetDualTarget(Vector3 pivotPos, Vector3 emitterPos)
    {
        var transform1 = parSys.transform;
        transform1.position  = pivotPos;
        parSys.transform.position = transform1.position;
        // Shape offsets are local to the particle system, so the emitter's world point is
        // converted into its space.
        _shapeModule.position = transform1.InverseTransformPoint(emitterPos);
        parSys.Play();
    }

    public void SetDualTargetThroughEvent()
    {
        SetDualTarget(pivotPosition.position, emitterPosition.position);
    }
}
