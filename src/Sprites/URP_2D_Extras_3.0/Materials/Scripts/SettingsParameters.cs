/*
 * Defines serializable groups of material settings that a component can show in the Unity
 * inspector. They hold data only and have no behavior. NaughtyAttributes shapes how they appear:
 * ShowIf hides the fields that depend on a switch until that enum is non-zero, Required warns
 * about empty material slots, ReadOnly blocks editing, and Range turns numbers into bounded
 * sliders. The enum types come from UltimateUniversalMaterialParameters and MaterialManager.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Pairs a material choice with five material assets: opaque, opaque-wind, additive, alpha and
/// multiply. Each asset slot is Required, so the inspector shows a warning message while it is
/// empty.
/// </summary>
[Serializable]
public class SettingsParameters
{
    [SerializeField] public UltimateUniversalMaterialParameters.Mat material;
    [SerializeField, Required("Campo obligatorio")] public Material opaqueMaterial;
    [SerializeField, Required("Campo obligatorio")] public Material opaqueWindMaterial;
    [SerializeField, Required("Campo obligatorio")] public Material additiveMaterial;
    [SerializeField, Required("Campo obligatorio")] public Material alphaMaterial;
    [SerializeField, Required("Campo obligatorio")] public Material multiplyMaterial;
}
/// <summary>
/// Main texture plus a sprite rectangle. The rectangle starts at (0, 0, 1, 1) and is shown
/// read-only, so it can't be edited in the inspector.
/// </summary>
[Serializable]
public class GeneralParameters
{
    [SerializeField] public Texture mainText;
    [SerializeField, ReadOnly] public Vector4 spriteRect = new Vector4(0, 0, 1, 1);
}
/// <summary>
/// Depth color-fade settings. Every field except zColor is hidden until zColor is set to a value
/// other than zero.
/// </summary>
[Serializable]
public class DOFParameters
{
    [SerializeField] public UltimateUniversalMaterialParameters.Status zColor;
    [ShowIf("ZColorEnabled"), SerializeField] public float camZ;
    /// <summary>
    /// Both fade lengths are sliders from -100 to 1000.
    /// </summary>
    [ShowIf("ZColorEnabled"), SerializeField, Range(-100, 1000)] public float fadeLengthFront;
    [ShowIf("ZColorEnabled"), SerializeField, Range(-100, 1000)] public float fadeLengthBack;
    [ShowIf("ZColorEnabled"), SerializeField] public Color colorDistanceDecayFront;
    [ShowIf("ZColorEnabled"), SerializeField] public Color colorDistanceDecayBack;
    /// <summary>
    /// The ShowIf strings name this property, so renaming it means updating every attribute that
    /// refers to it.
    /// </summary>
    private bool ZColorEnabled => zColor != 0;
}
/// <summary>
/// Color adjustments. Hue, saturation and value are sliders from -1 to 1, and HDR runs from -2 to
/// 4. No field here is hidden; caustics and its color always show.
/// </summary>
[Serializable]
public class SpriteColorParameters
{
    [SerializeField, Range(-1, 1f)] public float hue;
    [SerializeField, Range(-1, 1f)] public float saturation;
    [SerializeField, Range(-1, 1f)] public float value;
    [SerializeField] public Color tint;
    [SerializeField] public Color fog;
    [SerializeField, Range(-2f, 4f)] public float HDR;
    [SerializeField] public UltimateUniversalMaterialParameters.Status caustics;
    [SerializeField] public Color causticsColor;
}
/// <summary>
/// UV scroll speeds on X and Y and a rotation around rotationCenter at rotationSpeed. None of these
/// has a range limit.
/// </summary>
[Serializable]
public class SpriteMovementParameters
{
    [SerializeField] public float xScrollSpeed;
    [SerializeField] public float yScrollSpeed;
    [SerializeField] public Vector2 rotationCenter;
    [SerializeField] public float rotationSpeed;
}
/// <summary>
/// Two decal slots with matching field sets, all hidden unless decalsActive is not zero. In each
/// slot, alpha is limited to 0 to 1 and the fixed rotation to 0 to 360, while rotation speed and
/// scroll modifier are unbounded.
/// </summary>
[Serializable]
public class DecalsParameters
{
    [SerializeField] public UltimateUniversalMaterialParameters.Status decalsActive;
    [ShowIf("DecalsEnabled"), SerializeField] public Color decalColor;
    [Header("Decal 01"), ShowIf("DecalsEnabled"), SerializeField] public Texture decal01;
    [ShowIf("DecalsEnabled"), SerializeField] public UltimateUniversalMaterialParameters.DecalMode decal1Mode;
    [ShowIf("DecalsEnabled"), SerializeField] public UltimateUniversalMaterialParameters.Position decal1Position;
    [ShowIf("DecalsEnabled"), SerializeField, Range(0f, 1f)] public float decal1Alpha;
    [ShowIf("DecalsEnabled"), SerializeField] public Vector2 decal1size;
    [ShowIf("DecalsEnabled"), SerializeField] public Vector2 decal1position;
    [ShowIf("DecalsEnabled"), SerializeField] public Vector2 decal1RotationCenter;
    [ShowIf("DecalsEnabled"), SerializeField, Range(0f, 360f)] public float decal1rotation;
    [ShowIf("DecalsEnabled"), SerializeField] public float decal1RotationSpeed;
    [ShowIf("DecalsEnabled"), SerializeField] public float decal1ScrollSpdMod;
    [Header("Decal 02"), OnValueChanged("ApplyProperties"), ShowIf("DecalsEnabled"), SerializeField] public Texture decal02;
    [ShowIf("DecalsEnabled"), SerializeField] public UltimateUniversalMaterialParameters.DecalMode decal2Mode;
    [ShowIf("DecalsEnabled"), SerializeField] public UltimateUniversalMaterialParameters.Position decal2Position;
    [ShowIf("DecalsEnabled"), SerializeField, Range(0f, 1f)] public float decal2Alpha;
    [ShowIf("DecalsEnabled"), SerializeField] public Vector2 decal2size;
    [ShowIf("DecalsEnabled"), SerializeField] public Vector2 decal2position;
    [ShowIf("DecalsEnabled"), SerializeField] public Vector2 decal2RotationCenter;
    [ShowIf("DecalsEnabled"), SerializeField, Range(0f, 360f)] public float decal2rotation;
    [ShowIf("DecalsEnabled"), SerializeField] public float decal2RotationSpeed;
    [ShowIf("DecalsEnabled"), SerializeField] public float decal2ScrollSpdMod;
    
    /// <summary>
    /// Both decal slots depend on this single switch; neither slot can be shown on its own.
    /// </summary>
    private bool DecalsEnabled => decalsActive != 0;

}
/// <summary>
/// Wind deformation settings, shown only while wind is not zero. Speeds are limited to -5 to 5,
/// maximum deformation to 0 to 20 and scale to 0.01 to 10.
/// </summary>
[Serializable]
public class WindParameters
{
    [SerializeField] public UltimateUniversalMaterialParameters.WindDirection wind;
    [ShowIf("WindEnabled"), SerializeField] public MaterialManager.ObjectSize objectSize;
    [ShowIf("WindEnabled"), SerializeField] public UltimateUniversalMaterialParameters.Position windPosition;
    /// <summary>
    /// NonSerialized means this seed is neither saved with the object nor shown in the inspector;
    /// it holds only what code assigns at runtime.
    /// </summary>
    [NonSerialized] public float windRandomSeed;
    [ShowIf("WindEnabled"), SerializeField, Range(-5f, 5f)] public float windSpeedX;
    [ShowIf("WindEnabled"), SerializeField, Range(-5f, 5f)] public float windSpeedY;
    [ShowIf("WindEnabled"), SerializeField, Range(0, 20)] public float windMaxDeformation;
    [ShowIf("WindEnabled"), SerializeField, Range(0.01f, 10)] public float windScale;
    [ShowIf("WindEnabled"), SerializeField] public UltimateUniversalMaterialParameters.WindMask mask;
    [ShowIf("WindEnabled"), SerializeField, Range(0, 10)] public float maskPower;
    /// <summary>
    /// The two invert switches are Status values, like the other toggles in these groups, rather
    /// than bools.
    /// </summary>
    [ShowIf("WindEnabled"), SerializeField] public UltimateUniversalMaterialParameters.Status maskInvertX;
    [ShowIf("WindEnabled"), SerializeField] public UltimateUniversalMaterialParameters.Status maskInvertY;
    [ShowIf("WindEnabled"), SerializeField] public float timeA;
    private bool WindEnabled => wind != 0;
}
/// <summary>
/// Distortion settings for noise and voronoi, shown only while deformation is not zero. Noise
/// brightness and voronoi intensity are held to the very small range 0 to 0.02.
/// </summary>
[Serializable]
public class DeformationParameters
{
    [SerializeField] public UltimateUniversalMaterialParameters.DeformationTypes deformation;
    [ShowIf("DeformationEnabled"), SerializeField] public UltimateUniversalMaterialParameters.Position deformationPosition;
    [ShowIf("DeformationEnabled"), SerializeField] public float xDeformationScroll;
    [ShowIf("DeformationEnabled"), SerializeField] public float yDeformationScroll;
    [ShowIf("DeformationEnabled"), SerializeField] public float distortionScale;
    [ShowIf("DeformationEnabled"), SerializeField, Range(0f, 0.02f)] public float noiseDeformationBrightness;
    [ShowIf("DeformationEnabled"), SerializeField] public float voronoiAngle;
    [ShowIf("DeformationEnabled"), SerializeField, Range(-1f, 1f)] public float voronoiContrast;
    [ShowIf("DeformationEnabled"), SerializeField, Range(0f, 2f)] public float voronoiBrightness;
    [ShowIf("DeformationEnabled"), SerializeField, Range(0f, 0.02f)] public float voronoiIntensity;
    
    private bool DeformationEnabled => deformation != 0;

}
/// <summary>
/// Emission texture, mask, color and animated wave and noise settings. None of them is hidden by
/// ShowIf. Intensity runs from 0 to 30. The centers, wave delay, noise side lerp and noise
/// intensity run from 0 to 1.
/// </summary>
[Serializable]
public class EmissionParameters
{
    [SerializeField] public UltimateUniversalMaterialParameters.EmissiveMode emmisiveMask;
    [SerializeField] public Texture emmisiveTex;
    [SerializeField] public Texture emmissiveMaskTex;
    [SerializeField] public Color emmColor;
    [SerializeField, Range(0f, 30f)] public float emmisionIntensity;
    [SerializeField] public float emmissiveScale;
    [SerializeField, Range(0f, 1f)] public float emmisiveCenterX;
    [SerializeField, Range(0f, 1f)] public float emmisiveCenterY;
    [SerializeField] public float emmisiveWaveSpeed;
    [SerializeField, Range(0f, 1f)] public float emmisiveWaveDelay;
    [SerializeField] public float emissiveMainMaskSize;
    [SerializeField] public Vector2 emissiveNoiseDir;
    [SerializeField] public float emissiveNoiseSize;
    [SerializeField, Range(0f, 1f)] public float emissiveNoiseSideLerp;
    [SerializeField] public float emissiveNoiseContrast;
    [SerializeField, Range(0f, 1f)] public float emissiveNoiseIntensity;
    [SerializeField] public UltimateUniversalMaterialParameters.Position emissivePosition;
    [SerializeField] public Vector2 emissiveSize;
    [SerializeField] public Vector2 emissiveOffset;
}
/// <summary>
/// Shine settings. Every field after shine is hidden until shine is not zero, and spot size is
/// limited to 0.1 to 1.
/// </summary>
[Serializable]
public class ShineParameters
{
    [ShowIf("IsAdditive"), SerializeField] public UltimateUniversalMaterialParameters.ShineMode shine;
    [ShowIf("ShineEnabled"), SerializeField] public float shineSpeed;
    [ShowIf("ShineEnabled"), SerializeField] public float shineRandomSeed;
    [ShowIf("ShineEnabled"), SerializeField] public float shineX;
    [ShowIf("ShineEnabled"), SerializeField] public float shineY;
    [ShowIf("ShineEnabled"), SerializeField] public Texture shineRadial;
    [ShowIf("ShineEnabled"), SerializeField] public float shineNoiseContrast;
    [ShowIf("ShineEnabled"), SerializeField] public float radShineModSpd;
    [ShowIf("ShineEnabled"), SerializeField, Range(0.1f, 1f)] public float shineSpotsSize;
    [ShowIf("ShineEnabled"), SerializeField] public Color shineColor;
    private bool ShineEnabled => shine != 0;
}
/// <summary>
/// Four alpha factors, each a slider from 0 to 1.
/// </summary>
[Serializable]
public class TransparencyParameters
{
    [SerializeField, Range(0f, 1f)] public float transparentAlphaBase;
    [SerializeField, Range(0f, 1f)] public float transparentAlphaMain;
    [SerializeField, Range(0f, 1f)] public float transparentAlphaDec1;
    [SerializeField, Range(0f, 1f)] public float transparentAlphaDec2;
}
/// <summary>
/// Normal map and its strength, plus sliders from 0 to 1 for normal offset, smoothness and
/// metallic. Strength has no limit.
/// </summary>
[Serializable]
public class ExtraParameters
{
    [SerializeField] public Texture normalMap;
    [SerializeField] public float normalStrength;
    [SerializeField, Range(0f, 1f)] public float normalOffset;
    [SerializeField, Range(0f, 1f)] public float smoothness;
    [SerializeField, Range(0f, 1f)] public float metallic;
}
/// <summary>
/// A screen-texture switch and a clip threshold from 0 to 1.
/// </summary>
[Serializable] 
public class OtherParameters
{
    [SerializeField] public UltimateUniversalMaterialParameters.Status screenTexture;
    [SerializeField, Range(0f, 1f)] public float clipThreshold;
}
/// <summary>
/// One mask-visibility choice.
/// </summary>
[Serializable]
public class TrueVisionMaskParameters
{
    [SerializeField] public UltimateUniversalMaterialParameters.MaskVisibility maskVisibility;
}
