/*
 * Gem IDs as an enum with explicit integer values from 73 to 115, grouped into blue, purple and
 * red by regions and by the prefix before the slash in each InspectorName. The Unity Inspector
 * shows that slash as a submenu, for example Blue then CrosshairBob. The numbers in the region
 * titles count entries within one color and are not the enum values. Unity stores enum fields by
 * their integer value, so changing a number here changes which gem existing scenes and assets
 * point to. Changing only an InspectorName label alters what the Inspector shows, not what is
 * stored.
 */
using UnityEngine;
// Guarda o ID de cada Gema do jogo

// Font: https://forum.unity.com/threads/solved-spaces-on-enums-that-i-show-in-the-inspector.463493/
public enum BossGems
{
    #region AZUL
    #region (0) - Mira para inimigos fora da tela
    /// <summary>
    /// Blue (0) is 73 and values rise by one per entry up to ParryShield (16) at 89, so blue index
    /// plus 73 gives the value for these first seventeen entries only.
    /// </summary>
    [InspectorName("Blue/CrosshairBob")]
    CrosshairBob = 73,
    #endregion

    #region (1) - Recarga da arma de matar inimigos
    [InspectorName("Blue/ClawStatic")]
    ClawStatic = 74,
    #endregion

    #region (2) - Dano com ataque corpo-a-corpo
    [InspectorName("Blue/MeeleDamageGem1")]
    MeeleDamageGem1 = 75,
    #endregion

    #region (3) - Reduz o custo de sangue para certas habilidades
    [InspectorName("Blue/BloodCostGem1")]
    BloodCostGem1 = 76,
    #endregion

    #region (4) - Aumenta a taxa de acerto crítico
    [InspectorName("Blue/CritRateGem1")]
    CritRateGem1 = 77,
    #endregion

    #region (5) - Aumenta o dano crítico
    [InspectorName("Blue/CritDamageGem1")]
    CritDamageGem1 = 78,
    #endregion

    #region (6) - Aumenta o dano de projétil
    [InspectorName("Blue/RangedDamageGem1")]
    RangedDamageGem1 = 79,
    #endregion

    #region (7) - Recarga das skills da Dark Shield
    [InspectorName("Blue/CooldownDarkShield")]
    CooldownDarkShield = 80,
    #endregion

    #region (8) - Dano máximo da flecha baseado na distância percorrida
    [InspectorName("Blue/SnipedArrow")]
    SnipedArrow = 81,
    #endregion

    #region (9) - Setinhas que atravessam
    [InspectorName("Blue/PierceArrow")]
    PierceArrow = 82,
    #endregion

    #region (10) - O2 é dividido em várias flechinhas
    [InspectorName("Blue/MultiShot")]
    MultiShot = 83,
    #endregion

    #region (11) - Atirar para onde você olha após seu personagem teleportar
    [InspectorName("Blue/InverseTPArrow")]
    InverseTPArrow = 84,
    #endregion

    #region (12) - Aumenta muito seu dano, mas você fica muito pequeno
    [InspectorName("Blue/CritSoul")]
    CritSoul = 85,
    #endregion

    #region (13) - Aumenta o alcance da Magnet Skill e reconhece Orbs
    [InspectorName("Blue/MegaMagnet")]
    MegaMagnet = 86,
    #endregion

    #region (14) - Aumenta a chance de Dark Drain acertar
    [InspectorName("Blue/WarlockSoul")]
    WarlockSoul = 87,
    #endregion

    #region (15) - Em todo hit recebe vida
    [InspectorName("Blue/TheVampire")]
    TheVampire = 88,
    #endregion

    #region (16) - Chance de Parryar um ataque quando seu escudo está com tempo de recarga, se parryar esse ataque recarrega o escudo
    [InspectorName("Blue/ParryShield")]
    ParryShield = 89,
    #endregion

    #region (17) - Persistent Soul
    /// <summary>
    /// From blue (17) on, values stop following 73 plus index: PersistentSoul is 110, placed after
    /// the red values 102 to 107 and after purple's 101.
    /// </summary>
    [InspectorName("Blue/PersistentSoul")]
    PersistentSoul = 110,
    #endregion

    #region (18) - Before active Blood Skill, Lock target
    [InspectorName("Blue/AdderJump")]
    AdderJump = 111,
    #endregion

    #region (19) - Big damage to small recharge
    [InspectorName("Blue/BigDamageSmallResistance")]
    BigDamageSmallResistance = 112,
    #endregion

    #region (20) - Potions Chance
    /// <summary>
    /// PotionsChance is declared last in blue but holds 109, below the 110 to 112 declared above
    /// it, so declaration order and value order differ here.
    /// </summary>
    [InspectorName("Blue/PotionsChance")]
    PotionsChance = 109,
    #endregion

    #endregion

    #region ROXO
    #region (0) - Aumenta o alcance da espada
    /// <summary>
    /// Purple continues the numbering at 90, right after ParryShield's 89, and rises by one per
    /// entry to KatanaNoStun at 101.
    /// </summary>
    [InspectorName("Purple/SwordRange1")]
    SwordRange1 = 90,
    #endregion

    #region (1) - Alcança muito longe a espada
    [InspectorName("Purple/SwordRange2")]
    SwordRange2 = 91,
    #endregion

    #region (2) - Mais ataque mais sangue
    [InspectorName("Purple/ScytheMoreBlood")]
    ScytheMoreBlood = 92,
    #endregion

    #region (3) - Ataque sem animar
    [InspectorName("Purple/ScytheInstant")]
    ScytheInstant = 93,
    #endregion

    #region (4) - Tempo de cooldown do machado squared
    [InspectorName("Purple/AxeRechargeTime")]
    AxeRechargeTime = 94,
    #endregion

    #region (5) - Dano do machado
    [InspectorName("Purple/AxeDamage")]
    AxeDamage = 95,
    #endregion

    #region (6) - Ganha dano de spike a cada placa passada
    [InspectorName("Purple/SpearSpikeDamage")]
    SpearSpikeDamage = 96,
    #endregion

    #region (7) - Onda do projétil do spear dispara inimigos com spikes
    [InspectorName("Purple/SpearWave")]
    SpearWave = 97,
    #endregion

    #region (8) - Atirar mais uma shuriken
    [InspectorName("Purple/ShurikenExtraHit1")]
    ShurikenExtraHit1 = 98,
    #endregion

    #region (9) - Atirar mais duas shuriken
    [InspectorName("Purple/ShurikenExtraHit2")]
    ShurikenExtraHit2 = 99,
    #endregion

    #region (10) - Ataque com a katana muito forte
    [InspectorName("Purple/KatanaHardAttack")]
    KatanaHardAttack = 100,
    #endregion
    
    #region (11) - Ataque sem congelar o inimigo
    [InspectorName("Purple/KatanaNoStun")]
    KatanaNoStun = 101,
    #endregion

    #region (12) - Para cada 20% do sangue tem mais 20% de dano, só ativa se o sangue estiver full
    /// <summary>
    /// The last two purple gems take 113 and 114, so the purple values do not form one contiguous
    /// range.
    /// </summary>
    [InspectorName("Purple/BigDamageWhenFullBlood")]
    BigDamageWhenFullBlood = 113,
    #endregion

    #region (13) - Habilitando para qualquer gema roxa,
    // que leia do chance produceBlueGemParry na BossPowerUp.cs,
    // se é maior que zero pode encaixar na slot roxa
    [InspectorName("Purple/AutoParried")]
    AutoParried = 114,
    #endregion

    #endregion

    #region VERMELHO
    #region (0) - Dano extra contra inimigos Mini Boss e Boss
    /// <summary>
    /// Red begins at 102, right after purple's 101, and rises by one per entry to TheLordVampire at
    /// 107.
    /// </summary>
    [InspectorName("Red/Cronofragment")]
    Cronofragment = 102,
    #endregion

    #region (1) - Comandante do exercito da Luz
    [InspectorName("Red/TheImperator")]
    TheImperator = 103,
    #endregion

    #region (2) - Flecha atravessa os inimigos atacando onde a mira está
    [InspectorName("Red/Archer")]
    Archer = 104,
    #endregion
    
    #region (3) - Dano com aumento do custo de sangue
    [InspectorName("Red/BigBloodCost")]
    BigBloodCost = 105,
    #endregion

    #region (4) - Dash acerta projétil
    [InspectorName("Red/DashReloadArrow")]
    DashReloadArrow = 106,
    #endregion

    #region (5) - Reduz a vida total e aumenta os ataques
    [InspectorName("Red/TheLordVampire")]
    TheLordVampire = 107,
    #endregion
    #region (6) - Invencible when dodge
    /// <summary>
    /// DodgeInvulnerable holds 115, the highest value in the whole enum.
    /// </summary>
    [InspectorName("Red/DodgeInvulnerable")]
    DodgeInvulnerable = 115,
    #endregion

    #endregion
}
