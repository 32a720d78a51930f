/*
 * Copies the SpriteShapeRenderer's color into the _Color shader property through a property block.
 * This happens at Start, in edit mode too, and again whenever the inspector button is pressed.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.U2D;

[ExecuteAlways]
public class SandShapeMaterialParameters : MonoBehaviour
{
    private static readonly int Color = Shader.PropertyToID("_Color");
    private SpriteShapeRenderer _renderer;
    private MaterialPropertyBlock _properties;

    [Button]
    private void Start()
    {
        _renderer = GetComponent<SpriteShapeRenderer>();
        _properties = new MaterialPropertyBlock();
        _renderer.GetPropertyBlock(_properties);
        _properties.SetColor(Color, _renderer.color);
        _renderer.SetPropertyBlock(_properties);
    }
}
