/*
 * Groups tuning values for the LastGaribaldi enemy: entry timing, combo chances, and timing and
 * counts for the charge, two-hands, sword, wall, safe-zone and async-cast phases.
 */
using UnityEngine;

/// <summary>
/// Serializable so an instance can be edited as a nested block in the Inspector.
/// </summary>
[System.Serializable]
public class LastGaribaldiEnemySettings
{
    public float timeBeforeEnterAnimation;
    public float enterAnimationTime;
    public float timeBeforeStart;
    
    public float comboInitialChance;
    public float comboVarianceUpChance;
    public float comboVarianceDownChance;
    public float timeBetweenAttacks;
    public float timeTired;
    /// <summary>
    /// The only field with an initializer; the other numbers start at zero until set in the
    /// Inspector.
    /// </summary>
    public float timeToTriggerSafeZoneSpears = 3;
    public float warningTime;
    public float vanishAnimationTime;

    public float timeBeforeVanishChargeState;
    public float chargeAttackSpeed;
    public float timeBeforeFirstCharge;
    /// <summary>
    /// Paired minimum and maximum counts, like swordMinAttacks and swordMaxAttacks below.
    /// </summary>
    public int chargeMinAttacks;
    public int chargeMaxAttacks;
    public float timeBetweenCharges;
    public MoreMountains.Feedbacks.MMFeedbacks chargeAttackSlamFeedbacks;

    public float timeBeforeVanishTwoHands;
    public float timeBeforeTwoHandsAttack;
    
    public float timeBeforeVanishSwordAttack;
    public float swordDistanceToKing;
    public float timeBeforeSwordSwing;
    public int swordMinAttacks;
    public int swordMaxAttacks;
    
    
    public float timeBeforeWallAttack;
    public float wallAttackSpeed;
    
    
    public float timeBeforeVanishSafeZone;
    public float timeCastingBeforeSafeZone;
    
    public float timeBeforeVanishCastAsync;
    public float timeCastingBetweenAsync;
}
