using System;
using UnityEngine.Serialization;

// Classe que guarda os valores iniciais das habilidades e itens do jogador
/// <summary>
/// Example of use
/// BaseValues.BasicAttackBaseDamage
/// </summary>
[Serializable]
public static class BaseValues
{
    #region CONSTANTES

    #region ATAQUE BÁSICO
    // No método BossPowerUp.cs está os valores alterados por itens
    // BossPowerUp.cs
    public const int BasicAttackBaseDamage = 30;
    #endregion

    #region ATAQUE FORTE
    // No método BossPowerUp.cs está os valores alterados por itens
    // BossPowerUp.cs
    public const int HardAttackBaseDamage = 150;
    #endregion

    #region ATAQUE 360
    // No método BossPowerUp.cs está os valores alterados por itens
    // BossPowerUp.cs
    public const int WhirlwindBaseDamage = 250;
    #endregion

    #region ATAQUE 360 FORTE
    // No método BossPowerUp.cs está os valores alterados por itens
    // BossPowerUp.cs
    public const int DragonSlayerBaseDamage = 400;
    #endregion

    #region TEMPO DE RECARGAS
    // No método BossPowerUp.cs está os valores alterados por itens BossPowerUp.cs

    #region BARREIRA (ESCUDO)
    public const float BarrierBaseCooldown = 30;
    #endregion

    #region ESCUDO (DASH)
    /// <summary>
    /// Every value here is const, so it is copied into each caller at compile time. Code in another
    /// assembly keeps the old value until it is rebuilt.
    /// </summary>
    public const int TotalNumberOfShields = 1;
    #endregion

    #region DASH
    /// <summary>
    /// Declared as float so it can hold fractional values. The int constants above can't, so
    /// changing a type changes how callers do arithmetic with it.
    /// </summary>
    public const float TotalDashCooldown = 1.5f;
    #endregion

    #region ORBS (PROJÉTEIS DE DANO)
    public const float OrbReload = 1f;
    #endregion

    #region FLECHA
    public const int ArrowBaseDamage = 90;
    #endregion
    #endregion

    #region ALCANCE DOS ATAQUES
    // No método BossPowerUp.cs está os valores alterados por itens BossPowerUp.cs

    #region ATAQUE BÁSICO
    public const int TotalBasicAttackRange = 0;
    #endregion

    #region ATAQUE FORTE
    /// <summary>
    /// All four range constants are 0, so any result that multiplies by them stays 0.
    /// </summary>
    public const int TotalHardAttackRange = 0;
    #endregion

    #region ATAQUE 360
    public const int TotalWhirlwindRange = 0;
    #endregion

    #region ATAQUE 360 FORTE
    public const int TotalDragonSlayerRange = 0;
    #endregion
    #endregion

    #endregion
}
