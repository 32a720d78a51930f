/*
 * Once, in Start, writes the current sprite's UV rect, with x and y negated, to _Rect1. It writes
 * through a block read from the renderer first, so other per-renderer values survive.
 */
using UnityEngine;

public class scrForgeEnemyDeath : MonoBehaviour
{
    private static readonly int Rect1 = Shader.PropertyToID("_Rect1");
    private SpriteRenderer rend;
    private MaterialPropertyBlock properties;
    
    private void Start()
    {
        rend = GetComponent<SpriteRenderer>();
        var activeSprite = rend.sprite;

        properties = new MaterialPropertyBlock();
        rend.GetPropertyBlock(properties);
        var uvs = activeSprite.GetUVs();
        var rect = new Vector4(-uvs.x, -uvs.y, uvs.width, uvs.height);
        properties.SetVector(Rect1, rect);
        rend.SetPropertyBlock(properties);
    }

}
