/*
 * Serializable settings groups for the sword attacks: slashes, vertical strike, wall throw,
 * projectile throw, and both sword-recovery variants. Each group holds timings, prefabs, scene
 * Transforms and MMFeedbacks for the attack's stages. The throw and recovery groups also set sword
 * travel speed and a DOTween ease.
 */
using UnityEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;

[System.Serializable]
public class SwordSlashConfig
{
    [Header("Settings")]
    [MinMaxSlider(1, 30)] public Vector2 slashesAmount;
    public float timeBeforeFirstSlash;
    public float timeBetweenSlashes;
    public float clueDuration;
    public float distanceFromKing;
    
    /// <summary>
    /// The three slash-wave fields go together: a toggle, the wave's speed, and how long it stays
    /// alive.
    /// </summary>
    public bool enableSlashWave;
    public float slashWaveSpeed;
    public float slashWaveTimeAlive;
    
    [Header("Prefabs")]
    public Animator slashWavePrefab;
    
    [Header("References")]
    public Transform waveInstantiatePoint;
    public Transform minPossiblePosition;
    public Transform maxPossiblePosition;
    
    [Header("Feedbacks")]
    public MMFeedbacks clueFeedbacks;
    /// <summary>
    /// Four separate appear feedbacks are kept here, unlike the other groups, which have one.
    /// </summary>
    public MMFeedbacks appearFeedbacks0;
    public MMFeedbacks appearFeedbacks1;
    public MMFeedbacks appearFeedbacks2;
    public MMFeedbacks appearFeedbacks3;
    public MMFeedbacks slashFeedbacks;
    public MMFeedbacks disappearFeedbacks;
}

[System.Serializable]
public class SwordVerticalAttackConfig
{
    [Header("Settings")]
    public float timeBeforeAppear;
    public float clueDuration;
    public float timeBeforeDisappear;
    
    [Header("Feedbacks")]
    public MMFeedbacks clueFeedbacks;
    public MMFeedbacks appearFeedbacks;
    public MMFeedbacks swordStartMoveFeedbacks;
    public MMFeedbacks swordImpactWallFeedbacks;
    public MMFeedbacks bossGetSwordFeedbacks;
    public MMFeedbacks bossAttackFeedbacks;
    public MMFeedbacks swordImpactFloorFeedbacks;
    public MMFeedbacks disappearFeedbacks;
}

[System.Serializable]
public class SwordTrowWallConfig
{
    [Header("Settings")]
    public float timeBeforeAppear;
    public float clueDuration;
    public float swordMoveSpeed;
    /// <summary>
    /// DOTween easing curve for the sword's travel, paired with swordMoveSpeed.
    /// </summary>
    public DG.Tweening.Ease swordMoveEase;
    
    [Header("Prefabs")]
    public GameObject swordProjectilePrefab;
    
    [Header("References")]
    public Transform swordOrigin;
    /// <summary>
    /// The wall throw has one destination per side, plus a Transform for the sword once it is
    /// nailed in.
    /// </summary>
    public Transform leftSwordDestination;
    public Transform rightSwordDestination;
    public Transform nailedSword;
    
    [Header("Feedbacks")]
    public MMFeedbacks clueFeedbacks;
    public MMFeedbacks appearFeedbacks;
    public MMFeedbacks swordStartMoveFeedbacks;
    public MMFeedbacks swordImpactWallFeedbacks;
    public MMFeedbacks disappearFeedbacks;
}

[System.Serializable]
public class SwordThrowProjectileConfig
{
    [Header("Settings")]
    public float timeBeforeAppear;
    public float clueDuration;
    
    [Header("Prefabs")]
    public BouncingMissileController swordProjectilePrefab;
    
    [Header("References")]
    public Transform swordOrigin;
    public Transform leftSwordDestination;
    public Transform rightSwordDestination;
    
    [Header("Feedbacks")]
    public MMFeedbacks clueFeedbacks;
    public MMFeedbacks appearFeedbacks;
    public MMFeedbacks swordStartMoveFeedbacks;
    public MMFeedbacks disappearFeedbacks;
}

[System.Serializable]
public class SwordRecoverNormalConfig
{
    [Header("Settings")]
    public float timeBeforeAppear;
    public float clueDuration;
    /// <summary>
    /// Extra delay before the nailed sword starts travelling toward swordDestination.
    /// </summary>
    public float timeBeforeSwordMove;
    public float swordMoveSpeed;
    public DG.Tweening.Ease swordMoveEase;
    
    [Header("References")]
    public Transform swordDestination;
    public Transform swordNailed;
    
    [Header("Feedbacks")]
    public MMFeedbacks clueFeedbacks;
    public MMFeedbacks appearFeedbacks;
    public MMFeedbacks swordStartMoveFeedbacks;
    public MMFeedbacks bossGetSwordFeedbacks;
    public MMFeedbacks disappearFeedbacks;
}

[System.Serializable]
public class SwordRecoverAttackConfig
{
    [Header("Settings")]
    public float timeBeforeAppear;
    public float clueDuration;
    public float timeBeforeSlash;
    
    /// <summary>
    /// Slash-wave fields mirror the ones in SwordSlashConfig but are set separately for the
    /// recovery attack.
    /// </summary>
    public bool enableSlashWave;
    public float slashWaveSpeed;
    public float slashWaveTimeAlive;
    /// <summary>
    /// A full-screen warning animator held directly in the settings rather than as a prefab.
    /// </summary>
    public Animator warningFullScreenAnimator;
    
    [Header("Prefabs")]
    public Animator slashWavePrefab;
    
    [Header("References")]
    public Transform waveInstantiatePoint;
    
    [Header("Feedbacks")]
    public MMFeedbacks clueFeedbacks;
    public MMFeedbacks appearFeedbacks;
    public MMFeedbacks slashFeedbacks;
    /// <summary>
    /// Keeps a second slash feedback next to slashFeedbacks.
    /// </summary>
    public MMFeedbacks slashMythicFeedbacks;
    public MMFeedbacks disappearFeedbacks;
}
