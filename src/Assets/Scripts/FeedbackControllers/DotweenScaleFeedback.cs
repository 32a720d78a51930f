/*
 * Scales a transform's localScale with a DOTween tween toward a final value, on all axes or on one
 * axis, with no space choice. When overrideInitialScale is set, the start value is snapped to the
 * configured initial value first. The axis properties drive ShowIf, so the inspector shows only
 * the fields for the chosen axis. durationMode decides whether duration is a time or a speed.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

[FeedbackPath("Dotween/Transform/Scale")]
public class DotweenScaleFeedback : MMFeedback
{
    private enum Axis
    {
        All,
        X,
        Y,
        Z
    }

    private enum Duration
    {
        Duration,
        Speed
    }

    [SerializeField] private Transform target;
    [SerializeField] private Axis moveInAxis;
    [SerializeField] private bool overrideInitialScale;

    [SerializeField] [ShowIf(EConditionOperator.And, "overrideInitialScale", "AllAxis")]
    private Vector3 initialScale;

    [SerializeField] [ShowIf(EConditionOperator.And, "overrideInitialScale", "XAxis")]
    private float initialXScale;

    [SerializeField] [ShowIf(EConditionOperator.And, "overrideInitialScale", "YAxis")]
    private float initialYScale;

    [SerializeField] [ShowIf(EConditionOperator.And, "overrideInitialScale", "ZAxis")]
    private float initialZScale;

    [SerializeField] [ShowIf("AllAxis")] private Vector3 finalScale;
    [SerializeField] [ShowIf("XAxis")] private float finalXScale;
    [SerializeField] [ShowIf("YAxis")] private float finalYScale;
    [SerializeField] [ShowIf("ZAxis")] private float finalZScale;
    [SerializeField] private Duration durationMode;
    [SerializeField] private float duration;
    [SerializeField] private Ease moveEase;

    private bool AllAxis => moveInAxis == Axis.All;
    private bool XAxis => moveInAxis == Axis.X;
    private bool YAxis => moveInAxis == Axis.Y;
    private bool ZAxis => moveInAxis == Axis.Z;

    protected override void CustomPlayFeedback(Vector3 position,
        float attenuation = 1)
    {
        // A missing target falls back to this component's own transform, and the fallback
        // persists.
        if (target == null) target = transform;

        Tweener tweener = null;
        if (moveInAxis == Axis.All)
        {
            // Assigning the whole vector resets all three axes to initialScale before the tween
            // starts from there.
            if (overrideInitialScale)
                target.localScale = initialScale;

            tweener = target.DOScale(finalScale, duration);
        }
        else if (moveInAxis == Axis.X)
        {
            if (overrideInitialScale)
            {
                // localScale is a copy, so one axis is changed on a local and the vector is
                // written back. The other two axes keep their current values.
                var localScale1 = target.localScale;
                localScale1.x = initialXScale;
                target.localScale = localScale1;
            }

            // Tweens X alone toward finalXScale.
            tweener = target.DOScaleX(finalXScale, duration);
        }
        else if (moveInAxis == Axis.Y)
        {
            if (overrideInitialScale)
            {
                var localScale1 = target.localScale;
                localScale1.y = initialYScale;
                target.localScale = localScale1;
            }

            tweener = target.DOScaleY(finalYScale, duration);
        }
        else if (moveInAxis == Axis.Z)
        {
            if (overrideInitialScale)
            {
                var localScale1 = target.localScale;
                localScale1.z = initialZScale;
                target.localScale = localScale1;
            }

            tweener = target.DOScaleZ(finalZScale, duration);
        }

        // With speed-based on, duration is the amount of scale change per second: scaling from 1
        // to 3 with a duration of 4 takes 0.5 seconds.
        if (tweener != null)
            tweener.SetSpeedBased(durationMode == Duration.Speed).SetEase(moveEase);
    }
}
