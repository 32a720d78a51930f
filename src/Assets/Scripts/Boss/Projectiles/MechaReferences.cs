/*
 * Holds inspector-tuned timings, counts, angles and easing curves for several boss attacks as
 * serializable plain classes, plus a component that only exposes scene transforms and glass
 * platform controllers as public fields for other scripts. Nothing here runs logic; every value
 * comes from these defaults or the inspector.
 */
using UnityEngine;

/// <summary>
/// Marked serializable so an instance can be embedded and edited in the inspector of a component
/// that holds it.
/// </summary>
[System.Serializable]
public class FingerProjectileConfig
{
    public float timeBetween = .5f;
    public float timeToPosition = .5f;
    public float timePreCharge = .5f;
    public float timeCharging = .5f;
    public int numberOfAttacks = 8;
    public float angle = -90;

    /// <summary>
    /// Each curve runs from 0 at time 0 to 1 at time 1 with flat tangents at both keys, so it eases
    /// in and out; for example, it gives 0.5 at time 0.5.
    /// </summary>
    public AnimationCurve curvePositionToStart = new(new Keyframe(0, 0), new Keyframe(1, 1));
    public AnimationCurve curveRotationToStart = new(new Keyframe(0, 0), new Keyframe(1, 1));
    public AnimationCurve curvePositionToAttack = new(new Keyframe(0, 0), new Keyframe(1, 1));
}

[System.Serializable]
public class ScrappingConfig
{
    /// <summary>
    /// Unlike the other configs' angles, this one has no initializer and starts at 0.
    /// </summary>
    public float angle;
    public float timeToPosition = 1;
    public float timePreCharge = 1;
    public float timeScrappingAttack = 3;
    public int glassMargin = 5;

    public AnimationCurve curvePositionToStart = new(new Keyframe(0, 0), new Keyframe(1, 1));
    public AnimationCurve curveRotationToStart = new(new Keyframe(0, 0), new Keyframe(1, 1));
    public AnimationCurve curvePositionToAttack = new(new Keyframe(0, 0), new Keyframe(1, 1));
}

[System.Serializable]
public class CuttingConfig
{
    public float timeBetweenHands = 1;
    public float timeBetweenHandsSupport = 2;
    public float timeToPosition = 1;
    public float timePreCharge = 1;
    public float timeCharge = 2;
    public int numberOfDoubleAttacks = 2;
    public int numberOfDoubleAttacksSupport = 1;

    public AnimationCurve curvePositionParentToStart = new(new Keyframe(0, 0), new Keyframe(1, 1));
    public AnimationCurve curvePositionFingersToStart = new(new Keyframe(0, 0), new Keyframe(1, 1));
    public AnimationCurve curvePositionParentToAttack = new(new Keyframe(0, 0), new Keyframe(1, 1));
}

[System.Serializable]
public class SlicerConfig
{
    public float timeBeforeThrow = 2;
    public float timeBetweenThrows = 2;
    public float speedSlicer = 10;
    public int numberOfLoops = 3;
    public float loopDuration = 1;
    public AnimationCurve curvePositionToAttack = new(new Keyframe(0, 0), new Keyframe(1, 1));
}

/// <summary>
/// Scene anchor points for the boss fight that other scripts read directly. Renaming or removing a
/// field breaks those reads and drops its inspector assignment.
/// </summary>
public class MechaReferences : MonoBehaviour
{
    public Transform zeroPosition;
    public Transform leftPosition;
    public Transform rightPosition;

    public Transform fingerProjectileY;

    public MechaGlassPlatformController[] glassPlatforms;
    public Transform[] slicerStartPoints;

    /// <summary>
    /// Side cannons are arrays of transforms, while each corner has one transform for each side and
    /// each of up and down.
    /// </summary>
    public Transform[] sideLeftCannon;
    public Transform[] sideRightCannon;
    public Transform cornerLeftCannonUp;
    public Transform cornerRightCannonUp;
    public Transform cornerLeftCannonDown;
    public Transform cornerRightCannonDown;

    public Transform[] corePathWayPoints;
    public Transform[] outOfScreen;

    public Transform backgroundBossPositionLeft;
    public Transform backgroundBossPositionRight;

    public Transform coreStartPosition;

    public Transform enemyMovementLeftReference;
    public Transform enemyMovementRightReference;
    public Transform enemyMovementLeftEndPosition;
    public Transform enemyMovementRightEndPosition;
}
