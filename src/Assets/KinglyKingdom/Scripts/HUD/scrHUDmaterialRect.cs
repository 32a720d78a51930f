/*
 * Writes the Image sprite's rect into the material's _SpriteRect, in edit mode as well; OnEnable
 * sets it on activation and OnValidate repeats it whenever inspector values change.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

[ExecuteAlways]
public class scrHUDmaterialRect : MonoBehaviour
{
    
    private static readonly int SpriteRect = Shader.PropertyToID("_SpriteRect");

    Image img;
    Material mat;
    private Sprite spr;
    private void OnEnable()
    {
        img = GetComponent<Image>();
        mat = img.material;
        spr = img.sprite;
        var rect = spr.GetUVs();
        // Written to the material itself, not to a property block.
        mat.SetVector(SpriteRect, new Vector4(rect.x, rect.y, rect.width, rect.height));
    }

    private void OnValidate()
    {
        img = GetComponent<Image>();
        mat = img.material;
        spr = img.sprite;
        var rect = spr.GetUVs();
        mat.SetVector(SpriteRect, new Vector4(rect.x, rect.y, rect.width, rect.height));
    }
}
