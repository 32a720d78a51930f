using MoreMountains.CorgiEngine;

// The giant skeleton's patrol. Its turn action stops it (speed 0), plays the turn if the King is behind, and sets
// checkDirection; on its next step the patrol then heads toward the King at the walking speed it patrolled with.
public class AIActionPatrolGiantSkeleton : AIActionPatrol
{
    public bool checkDirection;

    protected float _patrolSpeed;

    protected override void Initialization()
    {
        base.Initialization();
        if (_characterHorizontalMovement != null)
        {
            _patrolSpeed = _characterHorizontalMovement.MovementSpeed;
        }
    }

    public override void PerformAction()
    {
        if (checkDirection)
        {
            checkDirection = false;
            if (KingVariables._theKing != null)
            {
                if (KingVariables._theKing.transform.position.x > transform.position.x)
                {
                    GoRight();
                }
                else
                {
                    GoLeft();
                }
            }

            if (_characterHorizontalMovement != null)
            {
                _characterHorizontalMovement.MovementSpeed = _patrolSpeed;
            }
        }

        base.PerformAction();
    }
}
