/*
 * Sets up a boss rush portal when it starts. It shows the crystal set that matches the current
 * run's difficulty and finds the config of the boss at the run's current position. It then passes
 * that boss's sprite and offset to the portal's shader through a MaterialPropertyBlock. Nothing
 * changes while the manager's BossRush is null.
 */
using System;
using System.Linq;
using UnityEngine;

public class BossRushPortalController : MonoBehaviour
{
    [SerializeField] private MeshRenderer meshRenderer;
    [SerializeField] private System.Collections.Generic.List<GameObject> level1Crystals;
    [SerializeField] private System.Collections.Generic.List<GameObject> level2Crystals;

    /// <summary>
    /// Per-renderer shader values, so this portal shows its own boss image without creating a
    /// separate material instance.
    /// </summary>
    private MaterialPropertyBlock _propertyBlock;
    
     
    private static readonly int BossPic = Shader.PropertyToID("_BossPic");
    private static readonly int SpriteRect = Shader.PropertyToID("_SpriteRect");

    private static readonly int ScaleOffset = Shader.PropertyToID("_ScaleOffset");

    private Sprite _sprite;
    
    private void Start()
    {
        var instance = BossRushManager.Instance;
        var bossRush = instance.BossRush;

        if (bossRush == null)
            return;

        // Normal and Hard show the first crystal set and Mythic shows the second; any other
        // difficulty hides both sets.
        foreach (var go in level1Crystals)
        {
            go.gameObject.SetActive(bossRush.CurrentInfo.diff is BossDifficulty.Normal or BossDifficulty.Hard);
        }
        
        foreach (var go in level2Crystals)
        {
            go.gameObject.SetActive(bossRush.CurrentInfo.diff is BossDifficulty.Mythic);
        }

        _propertyBlock = new MaterialPropertyBlock();

        Vector4 scaleOffset = new Vector4(1,1,0,0);
        Sprite sprite;
        // Both modes match on the id of bossList[current], and a missing match returns before the
        // renderer is touched. Group entries keep the default scale and offset of (1,1,0,0).
        switch (bossRush.mode)
        {
            case BossRushMode.Single:
            {
                var item = BossRushManager.Instance.SingleBossConfigs.FirstOrDefault(config => config.id == bossRush.bossList[bossRush.current].id);

                if (item == null)
                    return;

                sprite = item.image;
                scaleOffset = item.imageOffset;
            }
                break;
            case BossRushMode.Group:
            {
                var item = BossRushManager.Instance.GroupBossConfigs
                    .SelectMany(config => config.groupBossConfigs)
                    .FirstOrDefault(diffConfig => diffConfig.singleBossConfig.id == bossRush.bossList[bossRush.current].id);

                if (item == null)
                    return;

                sprite = item.singleBossConfig.image;
            }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Reads the renderer's current block first, so values already set on it are kept.
        meshRenderer.GetPropertyBlock(_propertyBlock);
        _propertyBlock.SetTexture(BossPic, sprite.texture);
        _propertyBlock.SetVector(ScaleOffset, scaleOffset);

        // A sprite may cover only part of its texture, so its UV rect is passed alongside the
        // texture as (x, y, width, height).
        var rect = sprite.GetUVs();
        _propertyBlock.SetVector(SpriteRect, new Vector4(rect.x, rect.y, rect.width, rect.height));
        
        meshRenderer.SetPropertyBlock(_propertyBlock);
    }
}
