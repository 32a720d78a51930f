/*
 * Gives each egg sprite its own shader seed and beat values through a MaterialPropertyBlock, so
 * renderers that share one material can still look different.
 */
using UnityEngine;

public class DeformUltimaEggMat : MonoBehaviour
{
    /// <summary>
    /// Property IDs are looked up once for the class instead of by string on every set.
    /// </summary>
    private static readonly int ShaderSeed =
        Shader.PropertyToID("_Seed");

    private static readonly int BeatPhase =
        Shader.PropertyToID("_BeatPhase");

    private static readonly int BeatMin =
        Shader.PropertyToID("_BeatMin");

    private static readonly int BeatMax =
        Shader.PropertyToID("_BeatMax");

    [SerializeField] private float seedValue;
    [SerializeField] private float beatPhase;
    [SerializeField] private float beatMin;
    [SerializeField] private float beatMax;

    private void Awake()
    {
        // Without a SpriteRenderer, nothing is set.
        if (!TryGetComponent(out SpriteRenderer spriteRenderer)) return;

        var propertyBlock = new MaterialPropertyBlock();
        // Reads the current block first, so values set elsewhere on this renderer are kept.
        spriteRenderer.GetPropertyBlock(propertyBlock);
        propertyBlock.SetFloat(ShaderSeed, seedValue);
        propertyBlock.SetFloat(BeatPhase, beatPhase);
        propertyBlock.SetFloat(BeatMin, beatMin);
        propertyBlock.SetFloat(BeatMax, beatMax);
        spriteRenderer.SetPropertyBlock(propertyBlock);
    }
}
