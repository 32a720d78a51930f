/*
 * Mutable record shared by a pendulum and the job manager: the first four fields are inputs, and
 * the manager writes resultAngle back each frame.
 */
using UnityEngine;

public class PendulumConfig
{
    public Transform transform;
    public float maxAngle;
    public float maxSpeed;
    public float timeOffset;
    public float resultAngle;

    public PendulumConfig(Transform transform, float maxAngle, float maxSpeed, float timeOffset)
    {
        this.transform = transform;
        this.maxAngle = maxAngle;
        this.maxSpeed = maxSpeed;
        this.timeOffset = timeOffset;
    }
}
