/*
 * Four serializable classes hold inspector-editable settings for separate boss attack patterns:
 * counts, durations, speeds, easing curves, prefabs and spawn transforms. They hold no logic.
 * [System.Serializable] lets Unity save and show them when a component keeps them as fields. Each
 * curve defaults to a straight line from (0,0) to (1,1), so a sample at t in that range returns t
 * until it is edited.
 */
using UnityEngine;

[System.Serializable]
public class SideConfig
{
    public AnimationCurve curveRotationToStart = new AnimationCurve(
        new Keyframe(0f, 0f),
        new Keyframe(1f, 1f)
    );
    /// <summary>
    /// This field has no initializer, so it starts at 0, unlike the defaults of 4 and 3 in the
    /// later configs.
    /// </summary>
    public int numberOfAttacks;
    public GameObject leftCannonSideAttackDamage;
    public GameObject rightCannonSideAttackDamage;
    public float timeToPosition = 1;
    public float timeBetweenShots = 1;
    public float timeChargingShots = 1;
    public float timeAfterShots = 0.25f;
    public float sideCameraFollowSpeed = 8f;
}

[System.Serializable]
public class AsyncConfig
{
    public AnimationCurve curveRotationToStart = new AnimationCurve(
        new Keyframe(0f, 0f),
        new Keyframe(1f, 1f)
    );
    public BouncingMissileController asyncProjectilePrefab;
    /// <summary>
    /// Up and down spawn points are kept for each cannon, so four transforms must be assigned in
    /// the inspector.
    /// </summary>
    public Transform asyncProjectileLeftCannonInstantiatePositionUp;
    public Transform asyncProjectileRightCannonInstantiatePositionUp;
    public Transform asyncProjectileLeftCannonInstantiatePositionDown;
    public Transform asyncProjectileRightCannonInstantiatePositionDown;
    public float timeToPosition = 1;
    public float timeAiming = 0.5f;
    public float timeBeforeShooting = 0.1f;
    public float timeBetweenShoots = 0.25f;
    public float timeAfterAllShoots = 1f;
    public float rotationLerpSpeed = 5f;
    public int numberOfShootsPerCannon = 30;
    public float projectileSpeed = 30f;
}

[System.Serializable]
public class SplitShotConfig
{
    public AnimationCurve curvePositionToStart = new AnimationCurve(
        new Keyframe(0f, 0f),
        new Keyframe(1f, 1f)
    );
    public AnimationCurve curveRotationToStart = new AnimationCurve(
        new Keyframe(0f, 0f),
        new Keyframe(1f, 1f)
    );
    public AnimationCurve curveRotationToAttack = new AnimationCurve(
        new Keyframe(0f, 0f),
        new Keyframe(1f, 1f)
    );
    public int numberOfAttacks = 4;
    /// <summary>
    /// These four timings have no initializer and start at 0 unless set in the inspector.
    /// </summary>
    public float timeToPosition;
    public float timeChargingShots;
    public float timeToRotate;
    public float timeBetweenShoots;
    /// <summary>
    /// The defaults keep the minimum (2) below the maximum (4).
    /// </summary>
    public float minTimeToDestroyBigProjectile = 2;
    public float maxTimeToDestroyBigProjectile = 4;
    public BouncingMissileController projectilePrefab;
    public float bigProjectileSpeed;
    public Transform leftCannonInstantiatePosition;
    public Transform rightCannonInstantiatePosition;
}

[System.Serializable]
public class VerticalConfig
{
    public AnimationCurve curvePositionToStart = new AnimationCurve(
        new Keyframe(0f, 0f),
        new Keyframe(1f, 1f)
    );

    public AnimationCurve curveRotationToStart = new AnimationCurve(
        new Keyframe(0f, 0f),
        new Keyframe(1f, 1f)
    );
    /// <summary>
    /// Three attacks, with 2 between each, are the defaults unless the inspector overrides them.
    /// </summary>
    public int numberOfAttacks = 3;
    public float timeBetweenAttacks = 2;
    public float timeToPosition = 1;
    public float timePreCharge = 1;
    public float timeToRespawnGlass = 5.5f;
}
