/*
 * Moves a transform with a DOTween tween toward a final position, in local or world space, on all
 * axes or on one axis. When overrideInitialPosition is set, the start value is first snapped to
 * the configured initial value, so each play starts from the same point. The axis properties drive
 * ShowIf, so the inspector shows only the initial and final fields for the chosen axis.
 * durationMode decides whether duration is a time or a speed. Every play starts a new tween, and
 * no reference to it is kept.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

[FeedbackPath("Dotween/Transform/Move")]
public class DotweenMoveFeedback : MMFeedback
{
    private enum Axis
    {
        All,
        X,
        Y,
        Z
    }

    private enum Space
    {
        Local,
        World
    }

    private enum Duration
    {
        Duration,
        Speed
    }

    [SerializeField] private Transform target;
    [SerializeField] private Space space;
    [SerializeField] private Axis moveInAxis;
    [SerializeField] private bool overrideInitialPosition;

    /// <summary>
    /// Shown only when overrideInitialPosition is on and the axis is All. The single-axis initial
    /// fields below follow the same rule for their own axis.
    /// </summary>
    [SerializeField] [ShowIf(EConditionOperator.And, "overrideInitialPosition", "AllAxis")]
    private Vector3 initialPosition;

    [SerializeField] [ShowIf(EConditionOperator.And, "overrideInitialPosition", "XAxis")]
    private float initialXPosition;

    [SerializeField] [ShowIf(EConditionOperator.And, "overrideInitialPosition", "YAxis")]
    private float initialYPosition;

    [SerializeField] [ShowIf(EConditionOperator.And, "overrideInitialPosition", "ZAxis")]
    private float initialZPosition;

    [SerializeField] [ShowIf("AllAxis")] private Vector3 finalPosition;
    [SerializeField] [ShowIf("XAxis")] private float finalXPosition;
    [SerializeField] [ShowIf("YAxis")] private float finalYPosition;
    [SerializeField] [ShowIf("ZAxis")] private float finalZPosition;
    /// <summary>
    /// Speed makes duration a rate rather than a length of time, as applied at the end of the play
    /// method.
    /// </summary>
    [SerializeField] private Duration durationMode;
    [SerializeField] private float duration;
    [SerializeField] private Ease moveEase;

    private bool LocalSpace => space == Space.Local;
    private bool WorldSpace => space == Space.World;
    private bool AllAxis => moveInAxis == Axis.All;
    private bool XAxis => moveInAxis == Axis.X;
    private bool YAxis => moveInAxis == Axis.Y;
    private bool ZAxis => moveInAxis == Axis.Z;

    protected override void CustomPlayFeedback(Vector3 position,
        float attenuation = 1)
    {
        // A missing target falls back to this component's own transform, and the fallback stays
        // assigned for later plays.
        if (target == null) target = transform;

        Tweener tweener = null;
        if (space == Space.Local)
        {
            if (moveInAxis == Axis.All)
            {
                if (overrideInitialPosition)
                    target.localPosition = initialPosition;

                tweener = target.DOLocalMove(finalPosition, duration);
            }
            else if (moveInAxis == Axis.X)
            {
                if (overrideInitialPosition)
                {
                    // localPosition returns a Vector3 copy, so one component is changed on a local
                    // and the whole vector is written back.
                    var position1 = target.localPosition;
                    position1.x = initialXPosition;
                    target.localPosition = position1;
                }

                // Tweens only X toward finalXPosition. The Y and Z values are left to whatever
                // else moves the object.
                tweener = target.DOLocalMoveX(finalXPosition, duration);
            }
            else if (moveInAxis == Axis.Y)
            {
                if (overrideInitialPosition)
                {
                    var position1 = target.localPosition;
                    position1.y = initialYPosition;
                    target.localPosition = position1;
                }

                tweener = target.DOLocalMoveY(finalYPosition, duration);
            }
            else if (moveInAxis == Axis.Z)
            {
                if (overrideInitialPosition)
                {
                    var position1 = target.localPosition;
                    position1.z = initialZPosition;
                    target.localPosition = position1;
                }

                tweener = target.DOLocalMoveZ(finalZPosition, duration);
            }
        }
        else
        {
            // World-space branch: the same steps as the local branch, but on position, and with
            // DOMove instead of DOLocalMove.
            if (moveInAxis == Axis.All)
            {
                if (overrideInitialPosition)
                    target.position = initialPosition;

                tweener = target.DOMove(finalPosition, duration);
            }
            else if (moveInAxis == Axis.X)
            {
                if (overrideInitialPosition)
                {
                    var position1 = target.position;
                    position1.x = initialXPosition;
                    target.position = position1;
                }

                tweener = target.DOMoveX(finalXPosition, duration);
            }
            else if (moveInAxis == Axis.Y)
            {
                if (overrideInitialPosition)
                {
                    var position1 = target.position;
                    position1.y = initialYPosition;
                    target.position = position1;
                }

                tweener = target.DOMoveY(finalYPosition, duration);
            }
            else if (moveInAxis == Axis.Z)
            {
                if (overrideInitialPosition)
                {
                    var position1 = target.position;
                    position1.z = initialZPosition;
                    target.position = position1;
                }

                tweener = target.DOMoveZ(finalZPosition, duration);
            }
        }

        // Stays null only when no axis branch matched. With speed-based on, a duration of 5
        // covering a distance of 10 takes 2 seconds.
        if (tweener != null)
            tweener.SetSpeedBased(durationMode == Duration.Speed).SetEase(moveEase);
    }
}
