/*
 * Per-renderer shader settings. Serialized values are pushed into the renderer's
 * MaterialPropertyBlock on Start and whenever ApplyProperties is called, so renderers sharing one
 * material can still look different. LoadDefaultProperties goes the other way, copying the
 * material's current values into these fields. The public properties are plain accessors with no
 * clamping and no automatic apply, so callers set values and then call ApplyProperties.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class MaterialParameters : MonoBehaviour
{
    [Header("Color")]
    [SerializeField] private Color tint;
    [SerializeField] private Color fogColor;
    [SerializeField] private float HDRValue = 1;
    /// <summary>
    /// Range attributes here and below limit only the inspector; the property setters accept any
    /// value.
    /// </summary>
    [SerializeField, Range(0, 100)] private float Hue;
    [SerializeField] private float Alpha = 1;
    /// <summary>
    /// These three textures are not serialized, so they start null on load and ApplyProperties
    /// skips them until LoadDefaultProperties or a setter fills them.
    /// </summary>
    private Texture spriteTexture;
    private Texture maskTexture;
    private Texture normalTexture;
    [SerializeField, Range(0, 5)] private float blurAmount;

    [Header("Movement")]
    [SerializeField] private Vector2 windDirection;
    [SerializeField] private float windScale;
    [SerializeField] private float windStrength;
    [SerializeField] private float windSpeed;
    [SerializeField] private float windInfluenceMaskYPosition;

    [Header("Texture Scroll")]
    [SerializeField] private float ScrollX;
    [SerializeField] private float ScrollY;
    [SerializeField] private float SecondScroll;
    [SerializeField] private Texture SecondTexture;
    [SerializeField, Range(0, 1)] private float Blend;

    [Header("Masked Texture")]
    [SerializeField] private Texture maskedTexture;
    [SerializeField] private Vector2 maskTiling = new Vector2(1, 1);
    [SerializeField] private Vector2 maskOffset = new Vector2(0, 0);
    [SerializeField] private float maskRotation;
    [SerializeField] private float multiplyAlpha;
    [SerializeField] private Color textureDye;

    /// <summary>
    /// Property IDs are resolved once for the type; each one must match a property name in the
    /// material's shader, or the value set on the block has no visible effect.
    /// </summary>
    private static readonly int ShaderMainTex = Shader.PropertyToID("_MainTex");
    
    private static readonly int ShaderTint = Shader.PropertyToID("_Tint");
    private static readonly int ShaderFogColor = Shader.PropertyToID("_FogColor");
    private static readonly int ShaderMaskTex = Shader.PropertyToID("_MaskTex");
    private static readonly int ShaderNormalMap = Shader.PropertyToID("_NormalMap");
    private static readonly int ShaderBlurAmount = Shader.PropertyToID("_BlurAmount");
    
    /// <summary>
    /// The wind settings map to these IDs exactly as written; if the shader's property names
    /// change, these strings must change with them.
    /// </summary>
    private static readonly int ShaderWindDirection = Shader.PropertyToID("Vector2_AB971143");
    private static readonly int ShaderWindScale = Shader.PropertyToID("Vector1_52D24AB4");
    private static readonly int ShaderWindStrength = Shader.PropertyToID("Vector1_36BC0FD6");
    private static readonly int ShaderWindSpeed = Shader.PropertyToID("Vector1_3AEF5FB5");
    private static readonly int ShaderWindInfluenceMask = Shader.PropertyToID("Vector1_7AA64B76");

    private static readonly int ShaderHDR = Shader.PropertyToID("_HDR");
    private static readonly int ShaderHue = Shader.PropertyToID("_Hue");
    private static readonly int ShaderAlpha = Shader.PropertyToID("_alpha");
    
    private static readonly int ShaderScrollX = Shader.PropertyToID("_SpeedX");
    private static readonly int ShaderScrollY = Shader.PropertyToID("_SpeedY");
    private static readonly int ShaderSecondScroll = Shader.PropertyToID("_SecondScroll");
    private static readonly int ShaderSecondTexture = Shader.PropertyToID("_SecondTexture");
    private static readonly int ShaderBlend = Shader.PropertyToID("_Blend");
    
    private static readonly int ShaderMaskedText = Shader.PropertyToID("_MaskedTexture");
    private static readonly int ShaderMaskTiling = Shader.PropertyToID("_TextureTiling");
    private static readonly int ShaderMaskOffset = Shader.PropertyToID("_TextureOffset");
    private static readonly int ShaderMaskRotation = Shader.PropertyToID("_Rotation");
    private static readonly int ShaderMultiplyAlpha = Shader.PropertyToID("_MultiplyAlpha");
    private static readonly int ShaderDye = Shader.PropertyToID("_Dye");

    public Color Tint { get => tint;  set => tint = value; }
    public Color FogColor { get => fogColor; set => fogColor = value; }
    public float HdrValue { get => HDRValue; set => HDRValue = value; }
    public float Hue1 { get => Hue; set => Hue = value; }
    public float Alpha1 { get => Alpha; set => Alpha = value; }
    public Texture SpriteTexture { get => spriteTexture; set => spriteTexture = value; }
    public Texture MaskTexture { get => maskTexture; set => maskTexture = value; }
    public Texture NormalTexture { get => normalTexture; set => normalTexture = value; }
    public float BlurAmount { get => blurAmount; set => blurAmount = value; }

    public Vector2 WindDirection { get => windDirection; set => windDirection = value; }
    public float WindScale { get => windScale; set => windScale = value; }
    public float WindStrength { get => windStrength; set => windStrength = value; }
    public float WindSpeed { get => windSpeed; set => windSpeed = value; }
    public float WindInfluenceMaskYPosition { get => windInfluenceMaskYPosition; set => windInfluenceMaskYPosition = value; }
    public float ScrollX1 { get => ScrollX; set => ScrollX = value; }
    public float ScrollY1 { get => ScrollY; set => ScrollY = value; }
    public float SecondScroll1 { get => SecondScroll; set => SecondScroll = value; }
    public Texture SecondTexture1 { get => SecondTexture; set => SecondTexture = value; }
    public float Blend1 { get => Blend; set => Blend = value; }
    public Texture MaskedTexture { get => maskedTexture; set => maskedTexture = value; }
    public Vector2 MaskTiling { get => maskTiling; set => maskTiling = value; }
    public Vector2 MaskOffset { get => maskOffset; set => maskOffset = value; }
    public float MaskRotation { get => maskRotation; set => maskRotation = value; }
    public float MultiplyAlpha { get => multiplyAlpha; set => multiplyAlpha = value; }
    public Color TextureDye { get => textureDye; set => textureDye = value; }

    /// <summary>
    /// Runs once; later field edits need an explicit ApplyProperties call.
    /// </summary>
    private void Start() => ApplyProperties();

    public void LoadDefaultProperties()
    {
        // Reads through render.material, which in Unity gives this renderer its own material
        // instance, so calling this can create a material copy.
        var render = GetComponent<Renderer>();

        var propertyBlock = new MaterialPropertyBlock();
        render.GetPropertyBlock(propertyBlock);

        var material = render.material;

        // Only a SpriteRenderer updates spriteTexture, taking the sprite's texture or, with no
        // sprite, the material's main texture; other renderers keep the current value.
        if (render is SpriteRenderer)
        {
            var sprite = (SpriteRenderer) render;
            
            if (sprite.sprite)
            {
                spriteTexture = sprite.sprite.texture;
            }
            else
            {
                spriteTexture = material.GetTexture(ShaderMainTex);
            }
            
        }
        
        // Every other field is overwritten from the material, replacing whatever the inspector
        // held.
        tint = material.GetColor(ShaderTint);
        fogColor = material.GetColor(ShaderFogColor);
        maskTexture = material.GetTexture(ShaderMaskTex);
        normalTexture = material.GetTexture(ShaderNormalMap);
        blurAmount = material.GetFloat(ShaderBlurAmount);
        // GetVector returns a Vector4, and assigning it to a Vector2 field keeps only x and y.
        windDirection = material.GetVector(ShaderWindDirection);
        windScale = material.GetFloat(ShaderWindScale);
        windStrength = material.GetFloat(ShaderWindStrength);
        windSpeed = material.GetFloat(ShaderWindSpeed);
        windInfluenceMaskYPosition = material.GetFloat(ShaderWindInfluenceMask);
        HDRValue = material.GetFloat(ShaderHDR);
        Hue = material.GetFloat(ShaderHue);
        Alpha = material.GetFloat(ShaderAlpha);
        ScrollX = material.GetFloat(ShaderScrollX);
        ScrollY = material.GetFloat(ShaderScrollY);
        SecondScroll = material.GetFloat(ShaderSecondScroll);
        SecondTexture = material.GetTexture(ShaderSecondTexture);
        Blend = material.GetFloat(ShaderBlend);
        maskedTexture = material.GetTexture(ShaderMaskedText);
        // A material tiling of (2, 3, 0, 0) becomes maskTiling (2, 3).
        maskTiling = material.GetVector(ShaderMaskTiling);
        maskOffset = material.GetVector(ShaderMaskOffset);
        maskRotation = material.GetFloat(ShaderMaskRotation);
        multiplyAlpha = material.GetFloat(ShaderMultiplyAlpha);
        textureDye = material.GetColor(ShaderDye);
    }

    public void ApplyProperties()
    {
        // Starts from the renderer's current block so values other code set there survive; each
        // color, float and vector below is always written, each texture only when assigned.
        var render = GetComponent<Renderer>();
        
        var propertyBlock = new MaterialPropertyBlock();
        render.GetPropertyBlock(propertyBlock);

        // A null or destroyed texture is skipped, leaving the block's existing texture or the
        // material's own in place.
        if (spriteTexture) propertyBlock.SetTexture(ShaderMainTex, spriteTexture);

        propertyBlock.SetColor(ShaderTint, tint);
        propertyBlock.SetColor(ShaderFogColor, fogColor);

        if (maskTexture) propertyBlock.SetTexture(ShaderMaskTex, maskTexture);
        if (normalTexture) propertyBlock.SetTexture(ShaderNormalMap, normalTexture);
        if (SecondTexture) propertyBlock.SetTexture(ShaderSecondTexture, SecondTexture);
        if (maskedTexture) propertyBlock.SetTexture(ShaderMaskedText, maskedTexture);
        
        propertyBlock.SetFloat(ShaderBlurAmount, blurAmount);
        // Vector2 values are widened to Vector4 with z and w set to 0.
        propertyBlock.SetVector(ShaderWindDirection, windDirection);
        propertyBlock.SetFloat(ShaderWindScale, windScale);
        propertyBlock.SetFloat(ShaderWindStrength, windStrength);
        propertyBlock.SetFloat(ShaderWindSpeed, windSpeed);
        propertyBlock.SetFloat(ShaderWindInfluenceMask, windInfluenceMaskYPosition);
        propertyBlock.SetFloat(ShaderHDR, HDRValue);
        propertyBlock.SetFloat(ShaderHue, Hue);
        propertyBlock.SetFloat(ShaderAlpha, Alpha);
        propertyBlock.SetFloat(ShaderScrollX, ScrollX);
        propertyBlock.SetFloat(ShaderScrollY, ScrollY);
        propertyBlock.SetFloat(ShaderSecondScroll, SecondScroll);
        propertyBlock.SetFloat(ShaderBlend, Blend);
        propertyBlock.SetVector(ShaderMaskTiling, maskTiling);
        propertyBlock.SetVector(ShaderMaskOffset, maskOffset);
        propertyBlock.SetFloat(ShaderMaskRotation, maskRotation);
        propertyBlock.SetFloat(ShaderMultiplyAlpha, multiplyAlpha);
        propertyBlock.SetColor(ShaderDye, textureDye);
        
        // The block overrides matching material values for this renderer only, leaving the shared
        // material unchanged.
        render.SetPropertyBlock(propertyBlock);
    }

    public void ApplyPropertiesToAll()
    {
        // Finds every active MaterialParameters in the loaded scenes, not just this one;
        // components on inactive objects are not found.
        var all = FindObjectsOfType<MaterialParameters>();

        foreach (var material in all)
        {
            // Each call rebuilds that renderer's block from its own fields.
            material.ApplyProperties();
        }
    }
}
