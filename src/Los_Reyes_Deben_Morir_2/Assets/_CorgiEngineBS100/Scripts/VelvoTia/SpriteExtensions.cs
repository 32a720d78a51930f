/*
 * Converts a sprite's pixel rect into normalized texture UVs; a null sprite gives an empty rect.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.U2D.Animation;
using Rect = UnityEngine.Rect;

public static class SpriteExtensions
{
    public static Rect GetUVs(this Sprite sprite)
    {
        if (sprite == null) return new Rect();
        var t = sprite.texture;
        var tw = t.width;
        var th = t.height;
        var textureRect = sprite.rect;
        // A rect (128, 64, 64, 32) on a 512×256 texture becomes (0.25, 0.25, 0.125, 0.125).
        textureRect.x /= tw;
        textureRect.width /= tw;
        textureRect.y /= th;
        textureRect.height /= th;
        return textureRect;
    }
}
