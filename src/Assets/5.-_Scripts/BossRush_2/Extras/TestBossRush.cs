/*
 * Editor shortcuts for jumping straight into a boss fight. Each method is shown as an inspector
 * button through NaughtyAttributes, writes a BossDifficulty into the GameManager singleton, and
 * then asks the Corgi Engine LevelManager singleton to load a named boss rush scene. The
 * difficulty is assigned before GotoLevel, so the value is already in place when the scene change
 * begins. No method depends on another, and their only shared state is that one difficulty field,
 * which the last button pressed decides. Scene names are plain strings, so each has to match a
 * loadable scene exactly.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class TestBossRush : MonoBehaviour
{
    /// <summary>
    /// Beholder at Easy difficulty; the Normal label maps to Easy, as in the other two-button
    /// bosses.
    /// </summary>
    [NaughtyAttributes.Button]
    public void BeholderNormal()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushBeholder");
    }

    /// <summary>
    /// Same Beholder scene as the button above; only the difficulty changes.
    /// </summary>
    [NaughtyAttributes.Button]
    public void BeholderMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushBeholder");
    }

    /// <summary>
    /// The Cradle buttons share one scene and differ only in difficulty: V1 is Easy.
    /// </summary>
    [NaughtyAttributes.Button]
    public void CradleV1()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushCradleBoss");
    }
    /// <summary>
    /// V2 pairs Normal difficulty with the same Cradle scene.
    /// </summary>
    [NaughtyAttributes.Button]
    public void CradleV2()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Normal;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushCradleBoss");
    }

    /// <summary>
    /// Mythic on the same Cradle scene as V1 and V2.
    /// </summary>
    [NaughtyAttributes.Button]
    public void CradleMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushCradleBoss");
    }

    /// <summary>
    /// Dark King has two buttons, Easy and Mythic, loading one scene.
    /// </summary>
    [NaughtyAttributes.Button]
    public void DarkKingNormal()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushDarkKing");
    }
    [NaughtyAttributes.Button]
    public void DarkKingMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushDarkKing");
    }

    /// <summary>
    /// Devourer V1 is Easy on the DevourerNormal scene.
    /// </summary>
    [NaughtyAttributes.Button]
    public void DevourerV1()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushDevourerNormal");
    }
    /// <summary>
    /// V2 sets Normal difficulty but loads the DevourerMythic scene, the scene the Mythic button
    /// also uses.
    /// </summary>
    [NaughtyAttributes.Button]
    public void DevourerV2()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Normal;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushDevourerMythic");
    }

    /// <summary>
    /// Mythic loads the same scene as V2, so those two buttons differ only by difficulty.
    /// </summary>
    [NaughtyAttributes.Button]
    public void DevourerMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushDevourerMythic");
    }

    /// <summary>
    /// Emperor: Easy here and Mythic below, on the same scene.
    /// </summary>
    [NaughtyAttributes.Button]
    public void EmperorNormal()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushEmperor");
    }

    [NaughtyAttributes.Button]
    public void EmperorMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushEmperor");
    }

    /// <summary>
    /// Garibaldi is the only boss with buttons for all four difficulties; V1 (Easy) and V2 (Normal)
    /// each load their own scene.
    /// </summary>
    [NaughtyAttributes.Button]
    public void GaribaldiV1()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushGaribaldiV1");
    }
    [NaughtyAttributes.Button]
    public void GaribaldiV2()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Normal;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushGaribaldiV2");
    }
    /// <summary>
    /// V3 sets Hard and shares the GaribaldiMythic scene with the Mythic button.
    /// </summary>
    [NaughtyAttributes.Button]
    public void GaribaldiV3()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Hard;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushGaribaldiMythic");
    }
    /// <summary>
    /// Mythic Garibaldi on the same scene as V3.
    /// </summary>
    [NaughtyAttributes.Button]
    public void GaribaldiMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushGaribaldiMythic");
    }

    /// <summary>
    /// The IA buttons step through Easy, Normal and Mythic on a single scene.
    /// </summary>
    [NaughtyAttributes.Button]
    public void IAV1()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushIA");
    }
    [NaughtyAttributes.Button]
    public void IAV2()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Normal;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushIA");
    }
    [NaughtyAttributes.Button]
    public void IAMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushIA");
    }

    /// <summary>
    /// The sword boss buttons load the LightTowerBoss scene, Easy here and Mythic below.
    /// </summary>
    [NaughtyAttributes.Button]
    public void SwordBossNormal()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushLightTowerBoss");
    }

    [NaughtyAttributes.Button]
    public void SwordBossMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushLightTowerBoss");
    }

    /// <summary>
    /// Phoenix: Easy and Mythic on one scene.
    /// </summary>
    [NaughtyAttributes.Button]
    public void PhoenixNormal()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushPhoenix");
    }

    [NaughtyAttributes.Button]
    public void PhoenixMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushPhoenix");
    }

    /// <summary>
    /// Queen and Queen General are separate scenes, each with an Easy and a Mythic button.
    /// </summary>
    [NaughtyAttributes.Button]
    public void QueenNormal()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushQueen");
    }

    [NaughtyAttributes.Button]
    public void QueenMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushQueen");
    }

    [NaughtyAttributes.Button]
    public void QueenGeneralNormal()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushQueenGeneral");
    }

    [NaughtyAttributes.Button]
    public void QueenGeneralMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushQueenGeneral");
    }

    /// <summary>
    /// Slime: Easy and Mythic on one scene.
    /// </summary>
    [NaughtyAttributes.Button]
    public void SlimeNormal()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushSlime");
    }

    [NaughtyAttributes.Button]
    public void SlimeMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushSlime");
    }

    /// <summary>
    /// Worm loads a separate scene per difficulty: WormNormal for Easy here, WormMythic for Mythic
    /// below.
    /// </summary>
    [NaughtyAttributes.Button]
    public void WormNormal()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Easy;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushWormNormal");
    }
    [NaughtyAttributes.Button]
    public void WormMythic()
    {
        GameManager.Instance.BossDifficulty = BossDifficulty.Mythic;
        MoreMountains.Tools.Singleton<MoreMountains.CorgiEngine.LevelManager>.Instance.GotoLevel("BossRushWormMythic");
    }
}
