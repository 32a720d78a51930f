/*
 * Holds the inspector-editable settings for the queen boss fight as plain serializable classes, so
 * Unity can store them inside any component with a QueenBossConfig field. The root class keeps a
 * mask of enabled attacks, one health total per difficulty, room anchor transforms and one nested
 * config per attack state. Several of these states appear twice, a normal and a Mythic instance of
 * the same type. Each nested class groups tuning numbers, prefabs, scene references and
 * MMFeedbacks players under inspector headers, and none of them has methods.
 */
using NaughtyAttributes;
using System;
using UnityEngine;
using MoreMountains.Feedbacks;

[Serializable]
public class QueenBossConfig
{
    /// <summary>
    /// EnumFlags lets the inspector tick several Attack values at once, so this field is a bit mask
    /// rather than a single choice; it combines cleanly only if Attack declares distinct
    /// power-of-two values.
    /// </summary>
    [EnumFlags]
    public QueenBossController.Attack enabledAttacks;

    /// <summary>
    /// Four independent health totals, one per difficulty mode including boss rush; this class
    /// holds no logic choosing between them.
    /// </summary>
    public int easyHealth;
    public int normalHealth;
    public int hardHealth;
    public int bossRushHealth;

    /// <summary>
    /// Header only groups fields in the inspector and has no runtime effect.
    /// </summary>
    [Header("Room References")]
    public Transform roomCenter;
    public Transform topLeftCorner;
    public Transform topRightCorner;
    public Transform botLeftCorner;
    public Transform botRightCorner;

    [Header("States Config")]
    public SwordSlashesConfig swordSlashes;
    public LightDeadConfig lightDead;
    public LightSatellitesConfig lightSatellites;
    public LightSatellitesConfig lightSatellitesMythic;
    public SwordPortalsConfig swordPortals;
    public SwordPortalsConfig swordPortalsMythic;
    public OnrushesConfig onrushes;
    public OnrushesConfig onrushesMythic;
    public MeleeAttacksConfig meleeAttacks;
    public MeleeAttacksConfig meleeAttacksMythic;
}

[Serializable]
public class SwordSlashesConfig
{
    [Header("Settings")]
    [MinMaxSlider(1,30)]
    public Vector2 slashAmount;
    public float warningDuration;
    public float timeBeforeBossAppear;

    public float timeBeforeFirstSlash;
    public float timeBetweenSlashes;
    public float timeBeforeSlashExplosion;
    public float timeBeforeSlashDestroy;
    public float timeBeforeBossDisappear;
    public bool enableSaws;
    public float sawsSpeed;

    [Header("Prefabs")]
    public Animator slashPrefab;
    public Animator sawPrefab;

    [Header("References")]
    public Transform[] bossPositions;
    /// <summary>
    /// Saw references come in triples, a spawn transform plus two limit transforms for each of the
    /// left wall, right wall and floor.
    /// </summary>
    public Transform leftWallSawSpawn;
    public Transform leftWallSawTopLimit;
    public Transform leftWallSawBottomLimit;
    public Transform rightWallSawSpawn;
    public Transform rightWallSawTopLimit;
    public Transform rightWallSawBottomLimit;
    public Transform floorSawSpawn;
    public Transform floorSawLeftLimit;
    public Transform floorSawRightLimit;

    [Header("Feedbacks")]
    public MMFeedbacks bossAppearFeedbacks;
    public MMFeedbacks slashStartLoadFeedbacks;
    public MMFeedbacks slashEndLoadFeedbacks;
    public MMFeedbacks slashExplosionFeedbacks;
    public MMFeedbacks sawsAppearFeedbacks;
    public MMFeedbacks sawsDisappearFeedbacks;
    public MMFeedbacks bossDisappearFeedbacks;
}

[Serializable]
public class LightDeadConfig
{
    [Header("Settings")]
    public float warningDuration;
    public float timeBeforeBossAppear;
    [MinMaxSlider(1, 20)]
    public Vector2 attacksAmount;
    /// <summary>
    /// holesAmount and holesPositions are separate fields, and nothing here ties the count to the
    /// array length.
    /// </summary>
    public int holesAmount;
    public float holesRadius;
    /// <summary>
    /// Unlike the other states, this one keeps its mythic value as a second field in the same class
    /// instead of a second config instance.
    /// </summary>
    public float holesRadiusMythic;
    public float holesLoadDuration;
    public float holesVanishDuration;
    public float timeBeforeFirstAttack;
    public float timeBetweenAttacks;
    public float timeBeforeBossDisappear;

    [Header("References")]
    public Transform[] bossPositions;
    public Transform[] holesPositions;
    public Animator lightZone;
    public Transform maskPosition1;
    public Transform maskPosition2;
    public Transform maskPosition3;


    [Header("Feedbacks")]
    public MMFeedbacks bossAppearFeedbacks;
    public MMFeedbacks holesStartLoadFeedbacks;
    public MMFeedbacks holesVanishFeedbacks;
    public MMFeedbacks lightZoneKillFeedbacks;
    public MMFeedbacks bossDisappearFeedbacks;
}

[Serializable]
public class LightSatellitesConfig
{
    [Header("Settings")]
    public int[] projectilesPerCircle;
    public float warningDuration;
    public float timeBeforeBossAppear;
    public float distanceBetweenCircles;
    public float timeBeforeFirstCircle;
    public float timeBeforeBallsMove;
    public float timeBetweenCircles;
    public float circleRotationSpeed;
    public float timeBeforeFirstExplosion;
    public float timeBetweenExplosions;
    public float timeBeforeBossDisappear;

    [Header("Prefabs")]
    public Animator circlePrefab;
    public Transform projectilePrefab;

    [Header("References")]
    public Transform bossPosition;

    [Header("Feedbacks")]
    public MMFeedbacks bossAppearFeedbacks;
    public MMFeedbacks circleAppearFeedbacks;
    public MMFeedbacks projectilesAppearFeedbacks;
    public MMFeedbacks projectileExplosionFeedbacks;
    public MMFeedbacks circlesDisappearFeedbacks;
    public MMFeedbacks bossDisappearFeedbacks;
}

[Serializable]
public class SwordPortalsConfig
{
    [Header("Settings")]
    public float warningDuration;
    public float timeBeforeBossAppear;
    public int portalAmount;
    public float portalsRotationSpeed;
    public float portalsDistanceFromKing;
    public float timeBeforeFirstPortal;
    public float timeBetweenPortals;
    public float timeBeforeSword;
    public float swordSpeed;
    public float timeBeforeRetreatSword;
    /// <summary>
    /// MaxValue caps this at 65 only when edited in the inspector; it sets no lower bound and does
    /// not clamp values assigned from code.
    /// </summary>
    [MaxValue(65)]
    public float maxSwordDistance;
    public float timeBeforeBossDisappear;

    [Header("Prefabs")]
    public QueenBossSwordPortal portalPrefab;

    [Header("References")]
    public Transform[] bossPositions;

    [Header("Feedbacks")]
    public MMFeedbacks bossAppearFeedbacks;
    public MMFeedbacks portalsAppearFeedbacks;
    public MMFeedbacks portalsHighLightFeedbacks;
    public MMFeedbacks swordAppearFeedbacks;
    public MMFeedbacks swordTopFeedbacks;
    public MMFeedbacks swordRetreatFeedbacks;
    public MMFeedbacks bossDisappearFeedbacks;
}

[Serializable]
public class OnrushesConfig
{
    [Header("Settings")] 
    public int onrushesAmount;
    public float timeBeforeFirstOnrush;
    public float timeBetweenOnrushes;
    public bool enableProjectiles;
    [MinMaxSlider(1, 30)]
    public Vector2 projectilesAmount;
    public float projectilesSpeed;
    public bool enableLightRings;
    /// <summary>
    /// Same x-as-lower, y-as-upper range encoding as projectilesAmount, also kept within 1 to 30.
    /// </summary>
    [MinMaxSlider(1, 30)]
    public Vector2 lightRingsAmount;

    [Header("Prefabs")]
    public Animator projectilePrefab;
    public Animator lightRingPrefab;

    [Header("References")]
    public Transform bossBody;
    public Transform laser;
    public Transform bossPositionTopLimit;
    public Transform bossPositionBottomLimit;
    public Transform projectilesLeftLimit;
    public Transform projectilesRightLimit;

    [Header("Feedbacks")]
    public MMFeedbacks onrushFeedbacks;
    public MMFeedbacks projectileFeedbacks;
    public MMFeedbacks lightRingFeedbacks;
}

[Serializable]
public class MeleeAttacksConfig
{
    [Header("Settings")]
    public int attacksAmount;
    public float warningDuration;
    public float timeBeforeFirstAttack;
    public float timeBetweenAttacks;
    public float distanceFromKing;
    public bool enableLightRings;
    public float timeBeforeFirstRing;
    public float timeBetweenRings;
    public float ringExplosionDelay;

    [Header("Prefabs")]
    public Animator lightRingPrefab;

    [Header("References")]
    public Transform[] lightRingPositions;

    [Header("Feedbacks")]
    public MMFeedbacks attack1Feedbacks;
    public MMFeedbacks attack2Feedbacks;
    public MMFeedbacks attack3Feedbacks;
    public MMFeedbacks lightRingFeedbacks;
}
