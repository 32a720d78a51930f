/*
 * Loads the King's saved abilities, health and counters from ESAsync into the components held in
 * KingVariables, and can rewrite that save first. Awake calls LoadSkills, which does nothing
 * unless KingVariables._theKing is set and otherwise runs one loader per ability group.
 * ResetSkillCoroutine either overwrites the save with the inspector values when loadCustomSkills
 * is on, or writes defaults only for missing keys. It then calls LoadSkills so the components pick
 * up the result. Key names must match between the writes and the loaders; for example, "nHearts"
 * and "currentHealth" are written in the coroutine and read in Hearts.
 */
using System.Collections;
using FluffyUnderware.DevTools;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using NaughtyAttributes;
using Scripts.Controller;
using UnityEngine;

public class ResetKingSkills : MonoBehaviour
{
  /// <summary>
  /// When on, the fields below are shown in the inspector through ShowIf, and ResetSkillCoroutine
  /// writes them into the save, replacing the values stored there.
  /// </summary>
  public bool loadCustomSkills;

  [BoxGroup("Currency")]
  [ShowIf("loadCustomSkills")]
  public int coins;

  /// <summary>
  /// Saved as "nHearts"; Hearts multiplies it by 30 to get maximum health.
  /// </summary>
  [BoxGroup("Life")]
  [ShowIf("loadCustomSkills")]
  [Max(10f, "", "")]
  public int maxHearts;

  /// <summary>
  /// Saved as "currentHealth" in health units at 30 per heart, not as a heart count.
  /// </summary>
  [BoxGroup("Life")]
  [ShowIf("loadCustomSkills")]
  [Max(10f, "", "")]
  public int currentHearts;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool dash;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool lifeSteal;

  /// <summary>
  /// Healing loads and resource are saved under the "CharacterHealing." keys that CharacterNGems
  /// reads back.
  /// </summary>
  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public int maxHealingLoads;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public int currentHealingLoads;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public float currentHealingResource;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool wallJump;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool doubleJump;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool hardAttack;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool scythe;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool scytheProjectile;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool spearAttack;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool katanaSlash;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool katanaFeint;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool dark;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool darkPortal;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public int darkPortalMaxLoads;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public int darkPortalCurrentLoads;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public bool darkShield;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public int potionMaxLoads;

  [BoxGroup("Skills")]
  [ShowIf("loadCustomSkills")]
  public int potionCurrentLoads;

  /// <summary>
  /// Also decides "HaveBow": any count above 0 saves it as true.
  /// </summary>
  [BoxGroup("Arrows")]
  [ShowIf("loadCustomSkills")]
  public int numberOfArrows;

  [BoxGroup("Arrows")]
  [ShowIf("loadCustomSkills")]
  public bool lightArrow;

  [BoxGroup("Arrows")]
  [ShowIf("loadCustomSkills")]
  public bool crystalArrow;

  [BoxGroup("Arrows")]
  [ShowIf("loadCustomSkills")]
  public bool darkArrow;

  [BoxGroup("Arrows")]
  [ShowIf("loadCustomSkills")]
  public bool bloodArrow;

  [BoxGroup("Arrows")]
  [ShowIf("loadCustomSkills")]
  public bool trueVisionArrow;

  /// <summary>
  /// Can only save "GotDash" as true; leaving this off keeps whatever value is already saved.
  /// </summary>
  [BoxGroup("Others")]
  [ShowIf("loadCustomSkills")]
  public bool enableTeleport;

  /// <summary>
  /// Applies the save as it currently stands; it does not reset anything.
  /// </summary>
  private void Awake()
  {
    LoadSkills();
  }

  /// <summary>
  /// Waits one frame, writes the save in one of two modes, waits another frame, and then reloads
  /// every component through LoadSkills.
  /// </summary>
  public IEnumerator ResetSkillCoroutine()
  {
    yield return null;
    
    if (loadCustomSkills)
    {
      ESAsync.Save("Currency.CurrentCoins", coins);
      // Coins are also pushed into GameManager directly, because LoadSkills has no coin loader.
      GameManager.Instance.currentCoins = coins;

      ESAsync.Save("nHearts", maxHearts);
      // Example: currentHearts 3 saves 90, and maxHearts 4 becomes a maximum of 120 in Hearts.
      ESAsync.Save("currentHealth", currentHearts * 30);

      ESAsync.Save("HaveDash", dash);
      ESAsync.Save("HaveLifeSteal", lifeSteal);

      ESAsync.Save("CharacterHealing.Resource", currentHealingResource);
      ESAsync.Save("CharacterHealing.MaxLoads", maxHealingLoads);
      ESAsync.Save("CharacterHealing.CurrentLoads", currentHealingLoads);

      ESAsync.Save("HaveWallJump", wallJump);
      ESAsync.Save("HaveDoubleJump", doubleJump);

      ESAsync.Save("GotHardAttack", hardAttack);
      ESAsync.Save("HaveScythe", scythe);
      ESAsync.Save("HaveScytheProjectile", scytheProjectile);
      ESAsync.Save("HaveSpearAttack", spearAttack);
      ESAsync.Save("HaveKatanaSlash", katanaSlash);
      ESAsync.Save("HaveKatanaFeint", katanaFeint);

      // Example: 0 arrows saves "HaveBow" as false, and 5 arrows saves it as true.
      ESAsync.Save("HaveBow", this.numberOfArrows > 0);
      ESAsync.Save("NumberOfArrows", this.numberOfArrows);
      ESAsync.Save("HaveLightArrow", lightArrow);
      ESAsync.Save("HaveCrystalArrow", crystalArrow);
      ESAsync.Save("HaveDarkArrow", darkArrow);
      ESAsync.Save("HaveBloodArrow", bloodArrow);
      ESAsync.Save("HaveTrueVisionArrow", trueVisionArrow);

      ESAsync.Save("HaveDark", dark);

      ESAsync.Save("HaveDarkPortal", darkPortal);
      ESAsync.Save("DarkPortalMaxLoads", darkPortalMaxLoads);
      ESAsync.Save("DarkPortalCurrentLoads", darkPortalCurrentLoads);

      ESAsync.Save("PotionMaxLoads", potionMaxLoads);
      ESAsync.Save("PotionCurrentLoads", potionCurrentLoads);

      ESAsync.Save("HaveDarkShield", darkShield);
      
      if (enableTeleport)
      {
        ESAsync.Save("GotDash", true);
      }
    }
    else
    {
      // Seeds only keys that are missing, so existing progress is kept. A fresh save gets 4 hearts
      // and 120 health (4 × 30), a potion maximum of 1 and a critDamage of 110. This branch also
      // seeds the crit and marker keys, which the custom branch never writes.
      if (!ESAsync.KeyExists("nHearts")) ESAsync.Save("nHearts", 4);
      if (!ESAsync.KeyExists("currentHealth")) ESAsync.Save("currentHealth", 120);
      if (!ESAsync.KeyExists("HaveDash")) ESAsync.Save("HaveDash", false);
      if (!ESAsync.KeyExists("HaveLifeSteal")) ESAsync.Save("HaveLifeSteal", false);
      if (!ESAsync.KeyExists("CharacterHealing.Resource")) ESAsync.Save("CharacterHealing.Resource", 0.0f);
      if (!ESAsync.KeyExists("CharacterHealing.MaxLoads")) ESAsync.Save("CharacterHealing.MaxLoads", 0);
      if (!ESAsync.KeyExists("CharacterHealing.CurrentLoads")) ESAsync.Save("CharacterHealing.CurrentLoads", 0);
      if (!ESAsync.KeyExists("HaveWallJump")) ESAsync.Save("HaveWallJump", false);
      if (!ESAsync.KeyExists("HaveDoubleJump")) ESAsync.Save("HaveDoubleJump", false);
      if (!ESAsync.KeyExists("HaveScythe")) ESAsync.Save("HaveScythe", false);
      if (!ESAsync.KeyExists("HaveScytheProjectile")) ESAsync.Save("HaveScytheProjectile", false);
      if (!ESAsync.KeyExists("HaveSpearAttack")) ESAsync.Save("HaveSpearAttack", false);
      if (!ESAsync.KeyExists("HaveKatanaSlash")) ESAsync.Save("HaveKatanaSlash", false);
      if (!ESAsync.KeyExists("HaveKatanaFeint")) ESAsync.Save("HaveKatanaFeint", false);
      if (!ESAsync.KeyExists("GotHardAttack")) ESAsync.Save("GotHardAttack", false);
      if (!ESAsync.KeyExists("NumberOfArrows")) ESAsync.Save("NumberOfArrows", 0);
      if (!ESAsync.KeyExists("HaveBow")) ESAsync.Save("HaveBow", false);
      if (!ESAsync.KeyExists("HaveLightArrow")) ESAsync.Save("HaveLightArrow", false);
      if (!ESAsync.KeyExists("HaveCrystalArrow")) ESAsync.Save("HaveCrystalArrow", false);
      if (!ESAsync.KeyExists("HaveDarkArrow")) ESAsync.Save("HaveDarkArrow", false);
      if (!ESAsync.KeyExists("HaveBloodArrow")) ESAsync.Save("HaveBloodArrow", false);
      if (!ESAsync.KeyExists("HaveTrueVisionArrow")) ESAsync.Save("HaveTrueVisionArrow", false);
      if (!ESAsync.KeyExists("HaveDark")) ESAsync.Save("HaveDark", false);
      if (!ESAsync.KeyExists("HaveCritSlash")) ESAsync.Save("HaveCritSlash", false);
      if (!ESAsync.KeyExists("HaveDarkSlash")) ESAsync.Save("HaveDarkSlash", false);
      if (!ESAsync.KeyExists("HaveDarkPortal")) ESAsync.Save("HaveDarkPortal", false);
      if (!ESAsync.KeyExists("DarkPortalMaxLoads")) ESAsync.Save("DarkPortalMaxLoads", 0);
      if (!ESAsync.KeyExists("DarkPortalCurrentLoads")) ESAsync.Save("DarkPortalCurrentLoads", 0);
      if (!ESAsync.KeyExists("PotionMaxLoads")) ESAsync.Save("PotionMaxLoads", 1);
      if (!ESAsync.KeyExists("PotionCurrentLoads")) ESAsync.Save("PotionCurrentLoads", 0);
      if (!ESAsync.KeyExists("HaveDarkShield")) ESAsync.Save("HaveDarkShield", false);
      if (!ESAsync.KeyExists("critRate")) ESAsync.Save("critRate", 0);
      if (!ESAsync.KeyExists("critDamage")) ESAsync.Save("critDamage", 110);
      if (!ESAsync.KeyExists("MaxYellowMarkers")) ESAsync.Save("MaxYellowMarkers", 0);
      if (!ESAsync.KeyExists("MaxRedMarkers")) ESAsync.Save("MaxRedMarkers", 0);
      if (!ESAsync.KeyExists("MaxGreenMarkers")) ESAsync.Save("MaxGreenMarkers", 0);
    }

    yield return null;
    
    // Applies what was just written; it is still skipped if KingVariables._theKing is not set.
    LoadSkills();
  }

  /// <summary>
  /// Cached property ID used by Dark to publish the immunity flag to shaders.
  /// </summary>
  private static readonly int ShaderImmuneToDark = Shader.PropertyToID("ImmuneToDark");

  /// <summary>
  /// The Button attribute lets this be run from the inspector as well as from Awake and the
  /// coroutine.
  /// </summary>
  [Button]
  public void LoadSkills()
  {
    // Every loader dereferences components stored in KingVariables, so none of them runs while the
    // King is absent.
    if (KingVariables._theKing)
    {
      // This avoid the fail of this method when loading the game in checkpoints
      Hearts();
      // CharacterHealing and CharacterNGems both write to KingVariables._characterHealing: the
      // first sets the permission, the second sets the loads and resource.
      CharacterDash();
      CharacterHealing();
      CharacterNGems();
      CharacterWalljump();
      Arrows();
      NumberOfJumps();
      ScytheAttackAllowed();
      SpearAttack();
      KatanaAttacks();
      HardAttackAllowed();
      Dark();
      DarkPortal();
      DarkShield();
      Potion();
      Markers();
    }
  }

  public void Hearts()
  {
    Health health = KingVariables._health;
    // Example: "nHearts" 5 gives a maximum of 150; a missing key gives 4 × 30 = 120.
    health.MaximumHealth = ESAsync.Load("nHearts", 4) * 30;
    health.InitialHealth = health.MaximumHealth;
    // Current health is read separately and is not limited to the maximum here.
    health.CurrentHealth = ESAsync.Load("currentHealth", 120);
  }

  public void ScytheAttackAllowed()
  {
    SkillController skillController = KingVariables._skillController;
    // Passing the field's current value as the default keeps the component's own value when a key
    // is missing. DarkPortal, DarkShield, Potion, SpearAttack, KatanaAttacks and Arrows follow the
    // same pattern.
    skillController.scytheAttackAllowed = ESAsync.Load("HaveScythe", skillController.scytheAttackAllowed);
    skillController.throwScytheAllowed = ESAsync.Load("HaveScytheProjectile", skillController.throwScytheAllowed);
  }

  public void DarkPortal()
  {
    SkillController skillController = KingVariables._skillController;
    skillController.darkPortalAllowed = ESAsync.Load("HaveDarkPortal", skillController.darkPortalAllowed);
    skillController.darkPortalMaxLoads = ESAsync.Load("DarkPortalMaxLoads", skillController.darkPortalMaxLoads);
    skillController.darkPortalCurrentLoads =
      ESAsync.Load("DarkPortalCurrentLoads", skillController.darkPortalCurrentLoads);
  }

  public void DarkShield()
  {
    SkillController skillController = KingVariables._skillController;
    skillController.darkShieldAllowed = ESAsync.Load("HaveDarkShield", skillController.darkShieldAllowed);
  }

  public void Potion()
  {
    SkillController skillController = KingVariables._skillController;
    skillController.potionMaxLoads = ESAsync.Load("PotionMaxLoads", skillController.potionMaxLoads);
    skillController.potionCurrentLoads = ESAsync.Load("PotionCurrentLoads", skillController.potionCurrentLoads);
  }
  
  public void SpearAttack()
  {
    SkillController skillController = KingVariables._skillController;
    skillController.spearAttackAllowed = ESAsync.Load("HaveSpearAttack", skillController.spearAttackAllowed);
  }

  public void KatanaAttacks()
  {
    SkillController skillController = KingVariables._skillController;
    skillController.katanaSlashAllowed = ESAsync.Load("HaveKatanaSlash", skillController.katanaSlashAllowed);
    skillController.katanaFeintAllowed = ESAsync.Load("HaveKatanaFeint", skillController.katanaFeintAllowed);
  }

  public void HardAttackAllowed()
  {
    // When the key is absent, hardAttack keeps its existing value.
    if (ESAsync.KeyExists("GotHardAttack"))
    {
      KingVariables._skillController.hardAttack = ESAsync.Load("GotHardAttack", false);
    }
  }

  public void Arrows()
  {
    BowController bowController = KingVariables._bowController;
    // ShotAmount receives the saved arrow count, falling back to its current value.
    bowController.ShotAmount = ESAsync.Load("NumberOfArrows", bowController.ShotAmount);
    bowController.lightArrowPermitted = ESAsync.Load("HaveLightArrow", bowController.lightArrowPermitted);
    bowController.crystalArrowPermitted = ESAsync.Load("HaveCrystalArrow", bowController.crystalArrowPermitted);
    bowController.darkArrowPermitted = ESAsync.Load("HaveDarkArrow", bowController.darkArrowPermitted);
    bowController.bloodArrowPermitted = ESAsync.Load("HaveBloodArrow", bowController.bloodArrowPermitted);
    bowController.trueVisionArrowPermitted = ESAsync.Load("HaveTrueVisionArrow", bowController.trueVisionArrowPermitted);
  }

  public void NumberOfJumps()
  {
    // Unlike the guarded loaders, this always applies; a missing key counts as false.
    KingVariables._characterJump.SetTotalJump("HaveDoubleJump", ESAsync.Load("HaveDoubleJump", false));
  }

  public void CharacterWalljump()
  {
    if (ESAsync.KeyExists("HaveWallJump"))
    {
      // The single "HaveWallJump" flag drives both wall jumping and wall clinging.
      KingVariables._characterWalljump.AbilityPermitted = ESAsync.Load("HaveWallJump", false);
      KingVariables._characterWallClinging.AbilityPermitted = ESAsync.Load("HaveWallJump", false);
    }
  }

  public void CharacterHealing()
  {
    if (ESAsync.KeyExists("HaveLifeSteal"))
    {
      KingVariables._characterHealing.AbilityPermitted =
        ESAsync.Load("HaveLifeSteal", false);
    }
  }

  public void CharacterNGems()
  {
    // Each healing value is applied only when its own key exists, so a partial save changes only
    // those fields.
    if (ESAsync.KeyExists("CharacterHealing.MaxLoads"))
    {
      KingVariables._characterHealing.MaxHealingLoads = ESAsync.Load("CharacterHealing.MaxLoads", 0);
    }

    if (ESAsync.KeyExists("CharacterHealing.CurrentLoads"))
    {
      KingVariables._characterHealing.CurrentHealingLoads = ESAsync.Load("CharacterHealing.CurrentLoads", 0);
    }

    if (ESAsync.KeyExists("CharacterHealing.Resource"))
    {
      // A negative saved resource is raised to zero; for example, -2.5 loads as 0.
      KingVariables._characterHealing.CurrentHealingResource =
        Mathf.Max(0.0f, ESAsync.Load("CharacterHealing.Resource", 0.0f));
    }
  }

  public void CharacterDash()
  {
    if (ESAsync.KeyExists("HaveDash"))
    {
      KingVariables._characterDash.AbilityPermitted =
        ESAsync.Load("HaveDash", false);
    }
  }

  public void Dark()
  {
    if (ESAsync.KeyExists("HaveDark"))
    {
      KingVariables._health.ImmuneToDark = ESAsync.Load("HaveDark", false);
      
      // Sets a global shader int, 1 when immune and 0 otherwise, so shaders reading ImmuneToDark
      // follow the King's flag.
      Shader.SetGlobalInt(ShaderImmuneToDark, KingVariables._health.ImmuneToDark ? 1 : 0);
    }
  }

  public void Markers()
  {
    // Missing keys load as 0. These go into static fields on KingVariables rather than into a
    // component.
    KingVariables.maxRedMarkers = ESAsync.Load("MaxRedMarkers", 0);
    KingVariables.maxYellowMarkers = ESAsync.Load("MaxYellowMarkers", 0);
    KingVariables.maxGreenMarkers = ESAsync.Load("MaxGreenMarkers", 0);
  }
}
