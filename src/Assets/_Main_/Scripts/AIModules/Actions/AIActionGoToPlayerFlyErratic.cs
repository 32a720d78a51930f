/*
 * Steers a flyer toward the king every frame, rotating the heading by an angle that swings back
 * and forth over time, so the path wavers around the straight line.
 */
using MoreMountains.CorgiEngine;
using NaughtyAttributes;
using UnityEngine;

[RequireComponent(typeof(CharacterFly))]
public class AIActionGoToPlayerFlyErratic : AIActionBrarolio
{
    [SerializeField] private float flySpeed;
    [SerializeField] private float maxErraticAngle;
    [SerializeField] private float erraticAngleSpeed;
    
    private float _currentAngle;

    public override void OnEnterState()
    {
        base.OnEnterState();
        characterFly.FlySpeed = flySpeed;
    }

    public override void PerformAction()
    {
        Vector2 direction = (KingVariables._theKing.transform.position - transform.position).normalized;
        direction = Quaternion.AngleAxis(_currentAngle, Vector3.forward) * direction;
        
        characterFly.SetHorizontalMove(direction.x);
        characterFly.SetVerticalMove(direction.y);
        
        // PingPong runs from 0 to maxErraticAngle and back, and subtracting half centers it, so 40
        // gives -20 to 20 degrees; the value is used on the next frame.
        _currentAngle = Mathf.PingPong(Time.time * erraticAngleSpeed, maxErraticAngle) - maxErraticAngle / 2f;
    }
}
