/*
 * Per-phase settings for the emperor boss: the set of enabled attacks, health for each difficulty
 * and for boss rush, attack-count thresholds for switching styles, and one settings object per
 * attack type.
 */
using NaughtyAttributes;
using UnityEngine;

[System.Serializable]
public class EmperorBossConfig
{
    [Header("Phase Settings")]
    [EnumFlags] public EmperorBossController.Attack enabledAttacks;
    public int easyHealth;
    public int normalHealth;
    public int hardHealth;
    public int bossRushHealth;
    public int minAttacksToSwitchToMelee;
    public int minAttacksToSwitchToSword;
    
    [Header("Phase Attacks Settings")]
    public SwordSlashConfig swordSlashConfig;
    public SwordVerticalAttackConfig swordVerticalAttackConfig;
    public SwordTrowWallConfig swordTrowWallConfig;
    public SwordThrowProjectileConfig swordThrowProjectileConfig;
    public SwordRecoverNormalConfig swordRecoverNormalConfig;
    public SwordRecoverAttackConfig swordRecoverAttackConfig;
    public MeleeVerticalFingerConfig meleeVerticalFingerConfig;
    public MeleeHorizontalFingerConfig meleeHorizontalFingerConfig;
    public MeleeVerticalKickConfig meleeVerticalKickConfig;
    public MeleeHorizontalKickConfig meleeHorizontalKickConfig;
    public RecoverFlyingSwordConfig recoverFlyingSwordConfig;
    public MeleeFingerProjectiles meleeFingerProjectiles;
}
