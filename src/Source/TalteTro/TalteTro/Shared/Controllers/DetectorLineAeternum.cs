using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

// The enemies' line detector. A line of DetectionDistance, RayWidth thick, starts at the object's position plus
// DetectionOriginOffset and goes the way the character faces (or the object's own right, flipped with its x scale,
// when it has no character); it looks for the King on the target layer (Player unless set). It drives the enemy's IController:
// OnControllerEnter when the King comes into the line, Action each frame he stays in it, OnControllerExit when he
// leaves it, NoAction each frame he isn't there. An enemy with a brain pauses it by switching its brain off (while it
// attacks): it is told nothing until its brain runs again. Put in an AIBrain transition, it decides whether the King
// is seen and makes him the brain's target.
public class DetectorLineAeternum : AIDecision
{
    public float DetectionDistance = 10f;
    public Vector3 DetectionOriginOffset;
    public float RayWidth = 1f;
    public LayerMask TargetLayer;

    protected IController _controller;
    protected Character _character;
    protected bool _targetInLine;

    protected override void Initialization()
    {
        base.Initialization();
        if (TargetLayer == 0)
        {
            TargetLayer = LayerMask.GetMask("Player");
        }
        _character = GetComponentInParent<Character>();
        _controller = FindController();
    }

    // The enemy this detector serves: on its own object or above it.
    protected virtual IController FindController()
    {
        return GetComponentInParent<IController>();
    }

    protected virtual Vector2 LookDirection()
    {
        if (_character != null)
        {
            return _character.IsFacingRight ? Vector2.right : Vector2.left;
        }
        return transform.lossyScale.x < 0f ? -transform.right : transform.right;
    }

    // The King's collider inside the line, or null.
    protected virtual Collider2D Detect()
    {
        if (DetectionDistance <= 0f)
        {
            return null;
        }

        Vector2 direction = LookDirection();
        Vector2 origin = transform.position + DetectionOriginOffset;
        if (RayWidth <= 0f)
        {
            return Physics2D.Raycast(origin, direction, DetectionDistance, TargetLayer).collider;
        }

        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        return Physics2D.OverlapBox(origin + direction * (DetectionDistance * 0.5f), new Vector2(DetectionDistance, RayWidth), angle, TargetLayer);
    }

    // A disabled detector, or one whose enemy switched its brain off, pauses: when it runs again, the King's coming or
    // going since is told then.
    protected virtual void Update()
    {
        if (_brain != null && (!_brain.isActiveAndEnabled || !_brain.BrainActive))
        {
            return;
        }

        if (_controller == null)
        {
            _controller = FindController();
        }

        bool inLine = Detect() != null;
        if (inLine != _targetInLine)
        {
            _targetInLine = inLine;
            if (_controller != null)
            {
                if (inLine)
                {
                    _controller.OnControllerEnter();
                }
                else
                {
                    _controller.OnControllerExit();
                }
            }
        }

        if (_controller == null)
        {
            return;
        }

        if (_targetInLine)
        {
            _controller.Action();
        }
        else
        {
            _controller.NoAction();
        }
    }

    public override bool Decide()
    {
        var target = Detect();
        if (target != null && _brain != null)
        {
            _brain.Target = target.transform;
        }
        return target != null;
    }
}
