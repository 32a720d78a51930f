using UnityEngine;

/// <summary>
/// A transform that CFX_AutoRotateJobManager turns every frame: rotation in radians per second around each axis.
/// </summary>
public class RotationConfig
{
    public readonly Transform Transform;
    public readonly Vector3 Rotation;
    public readonly bool SelfSpace;
    public readonly bool ScaledTime;

    public RotationConfig(Transform transform, Vector3 rotation, bool selfSpace, bool scaledTime)
    {
        Transform = transform;
        Rotation = rotation;
        SelfSpace = selfSpace;
        ScaledTime = scaledTime;
    }
}
