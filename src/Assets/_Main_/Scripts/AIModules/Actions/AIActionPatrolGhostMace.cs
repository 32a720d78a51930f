using MoreMountains.CorgiEngine;

// The ghost mace's patrol. Its turn action stops it (speed 0) and plays the turn; then GoLeft/GoRight send it the new
// way, facing it, at the walking speed it patrolled with.
public class AIActionPatrolGhostMace : AIActionPatrol
{
    protected float _patrolSpeed;

    protected override void Initialization()
    {
        base.Initialization();
        if (_characterHorizontalMovement != null)
        {
            _patrolSpeed = _characterHorizontalMovement.MovementSpeed;
        }
    }

    public override void GoLeft()
    {
        base.GoLeft();
        WalkOn(Character.FacingDirections.Left);
    }

    public override void GoRight()
    {
        base.GoRight();
        WalkOn(Character.FacingDirections.Right);
    }

    protected virtual void WalkOn(Character.FacingDirections facing)
    {
        if (_character != null)
        {
            _character.Face(facing);
        }

        if (_characterHorizontalMovement != null)
        {
            _characterHorizontalMovement.MovementSpeed = _patrolSpeed;
        }
    }
}
