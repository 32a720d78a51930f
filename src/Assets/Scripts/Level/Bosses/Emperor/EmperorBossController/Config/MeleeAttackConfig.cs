/*
 * Serializable settings groups for the melee, finger-projectile and flying-sword recovery attacks.
 * Each group pairs timings and an optional prefab with scene Transforms and MMFeedbacks for the
 * clue, appear, attack and disappear stages. The horizontal finger and kick groups carry both a
 * minimum and a maximum position, while the vertical ones carry only a maximum.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

[System.Serializable]
public class MeleeVerticalFingerConfig
{
    [Header("Settings")]
    public float timeBeforeAppear;
    public float clueDuration;
    public float timeAfterAttack;
    public float distanceFromKing;
    
    [Header("Prefabs")]
    public Animator impactWavePrefab;
    
    [Header("References")]
    public Transform impactInstantiatePoint;
    /// <summary>
    /// The vertical variant has only an upper bound for placement.
    /// </summary>
    public Transform maxPossiblePosition;
    
    [Header("Feedbacks")]
    public MMFeedbacks clueFeedbacks;
    public MMFeedbacks appearFeedbacks;
    public MMFeedbacks attackFeedbacks;
    public MMFeedbacks disappearFeedbacks;
}

[System.Serializable]
public class MeleeHorizontalFingerConfig
{
    [Header("Settings")]
    public float timeBeforeAppear;
    public float clueDuration;
    public float timeAfterAttack;
    public float distanceFromKing;
    
    [Header("Prefabs")]
    public Animator impactWavePrefab;
    
    [Header("References")]
    public Transform impactInstantiatePoint;
    /// <summary>
    /// The horizontal variant bounds placement on both sides.
    /// </summary>
    public Transform minPossiblePosition;
    public Transform maxPossiblePosition;
    
    [Header("Feedbacks")]
    public MMFeedbacks clueFeedbacks;
    public MMFeedbacks appearFeedbacks;
    public MMFeedbacks attackFeedbacks;
    public MMFeedbacks disappearFeedbacks;
}

[System.Serializable]
public class MeleeVerticalKickConfig
{
    [Header("Settings")]
    public float timeBeforeAppear;
    public float clueDuration;
    public float timeAfterAttack;
    public float distanceFromKing;
    
    [Header("Prefabs")]
    public Animator impactWavePrefab;
    
    [Header("References")]
    public Transform impactInstantiatePoint;
    public Transform maxPossiblePosition;
    
    [Header("Feedbacks")]
    public MMFeedbacks clueFeedbacks;
    public MMFeedbacks appearFeedbacks;
    public MMFeedbacks attackFeedbacks;
    public MMFeedbacks disappearFeedbacks;
}

[System.Serializable]
public class MeleeHorizontalKickConfig
{
    [Header("Settings")]
    public float timeBeforeAppear;
    public float clueDuration;
    public float timeAfterAttack;
    public float distanceFromKing;
    
    [Header("Prefabs")]
    public Animator impactWavePrefab;
    
    [Header("References")]
    public Transform impactInstantiatePoint;
    public Transform minPossiblePosition;
    public Transform maxPossiblePosition;
    
    [Header("Feedbacks")]
    public MMFeedbacks clueFeedbacks;
    public MMFeedbacks appearFeedbacks;
    public MMFeedbacks attackFeedbacks;
    public MMFeedbacks disappearFeedbacks;
}

[System.Serializable]
public class RecoverFlyingSwordConfig
{
    [Header("Feedbacks")]
    public MMFeedbacks clueFeedbacks;
    public MMFeedbacks swordRetrieveFeedbacks;
    public MMFeedbacks appearFeedbacks;
    public MMFeedbacks disappearFeedbacks;
    /// <summary>
    /// Defaults to 2 for new instances; a value serialized in the Inspector replaces it.
    /// </summary>
    public float timeBeforeRecoverSword = 2;
}

[System.Serializable]
public class MeleeFingerProjectiles
{
    /// <summary>
    /// The projectile prefab is typed as BouncingMissileController, the same type the sword
    /// projectile config uses.
    /// </summary>
    public BouncingMissileController projectilesFinger;
    public Transform instantiatePoint;
    public float timeBeforeAppear;
    
    [Header("References")]
    public Transform minPossiblePosition;
    public Transform maxPossiblePosition;
    
    [Header("Feedbacks")]
    public MMFeedbacks clueFeedbacks;
    public MMFeedbacks appearFeedbacks;
    public MMFeedbacks disappearFeedbacks;
}
