// Enum que define os valores de powerup que melhoram o personagem
public enum BossSkill
{
    /// <summary>
    /// Hearts is 0 and values run to GemSlot at 20. Add new skills after GemSlot.
    /// </summary>
    Hearts,
    SkillPoint,
    BloodGem,
    BloodVessel,
    WallJump,
    DoubleJump,
    AmmoArrow,
    LightArrow,
    CrystalArrow,
    DarkArrow,
    BloodArrow,
    TrueVisionArrow,
    Axe,
    Scythe,
    Spear,
    Shuriken,
    Katana,
    Dark,
    Shield,
    Potion,
    GemSlot

}
