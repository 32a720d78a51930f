using MoreMountains.CorgiEngine;
using UnityEngine;

// The bat's flying patrol. A bat that starts sleeping hangs still until it is woken (its controller clears
// startSleeping when the King comes); InitialStartSleeping keeps how it started, for its respawn.
public class AIActionFlyPatrolBatEnemy : AIActionFlyPatrol
{
    public bool startSleeping;

    public bool InitialStartSleeping { get; protected set; }

    protected virtual void Awake()
    {
        InitialStartSleeping = startSleeping;
    }

    public override void PerformAction()
    {
        if (!startSleeping)
        {
            base.PerformAction();
        }
        else if (_characterFly != null)
        {
            _characterFly.SetMove(Vector2.zero);
        }
    }
}
