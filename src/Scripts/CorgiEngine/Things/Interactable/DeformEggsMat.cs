/*
 * Gives each sprite its own random _Seed between 0 and 1 at Awake, through a property block, so
 * copies sharing one material can differ.
 */
using UnityEngine;

public class DeformEggsMat : MonoBehaviour
{
    private static readonly int ShaderSeed = Shader.PropertyToID("_Seed");

    private void Awake()
    {
        if (TryGetComponent<SpriteRenderer>(out var spriteRenderer))
        {
            var properties = new MaterialPropertyBlock();

            spriteRenderer.GetPropertyBlock(properties);

            properties.SetFloat(ShaderSeed, Random.value);

            spriteRenderer.SetPropertyBlock(properties);
        }
    }
}
