/*
 * Chooses which shader material an object's SpriteRenderer, SpriteShapeRenderer or MeshRenderer
 * uses, based on the Mat value, and writes that object's shader values through a
 * MaterialPropertyBlock so the shared material assets stay unchanged. Settings live in grouped
 * serialized parameter objects, and the public properties expose them one field at a time.
 * LoadDefaultProperties copies the chosen material's stored values into those groups and then
 * calls ApplyProperties, which pushes the groups back out to the renderer. SetMaterials has to run
 * first, because five Opaque variants are static, shared by every instance and loaded from
 * Resources; OnEnable calls the two in that order.
 */
using UnityEngine;
using UnityEngine.U2D;

/// <summary>
/// Control a los materiales Ultimate Universal 2D por medio de un C.
/// </summary>
[ExecuteAlways]
public class UltimateUniversalMaterialParameters : MonoBehaviour
{
    /// <summary>
    /// These are shared by every instance of this component. SetMaterials loads each one from
    /// Resources once and reuses it. Each stays null until SetMaterials runs, and also if its
    /// resource isn't found, in which case the next SetMaterials call tries again. Unless
    /// legacyOpaque is set, ApplyPropertiesTo moves an Opaque object onto one of these. It also
    /// assigns them directly for the OpaqueDeform, OpaqueDecal, OpaqueEmissive, OpaqueScroll and
    /// OpaqueLow types.
    /// </summary>
    static Material opaqueDeformMaterial;
    static Material opaqueDecalMaterial;
    static Material opaqueEmissivesMaterial;
    static Material opaqueScrollMaterial;
    static Material opaqueLowMaterial;
    
    #region Propiedades de Ayuda

    /// <summary>
    /// Propiedad para obtener si es de tipo Opaque
    /// </summary>
    public bool IsOpaque => material == Mat.Opaque;

    /// <summary>
    /// Propiedad para obtener si es de tipo OpaqueWind
    /// </summary>
    public bool IsOpaqueWind => material == Mat.OpaqueWind;

    /// <summary>
    /// Propiedad para obtener si es de tipo OpaqueTrueVision
    /// </summary>
    public bool IsOpaqueTrueVision => material == Mat.OpaqueTrueVision;

    /// <summary>
    /// Propiedad para obtener si es de tipo Additive
    /// </summary>
    public bool IsAdditive => material == Mat.Additive;
    
    /// <summary>
    /// Propiedad para obtener si es de tipo Alpha
    /// </summary>
    public bool IsAlpha => material == Mat.Alpha;

    /// <summary>
    /// Propiedad para obtener si es de tipo AlphaTrueVision
    /// </summary>
    public bool IsAlphaTrueVision => material == Mat.AlphaTrueVision;
    
    /// <summary>
    /// Propiedad para obtener si es de tipo Multiply
    /// </summary>
    public bool IsMultiply => material == Mat.Multiply;

    /// <summary>
    /// Propiedad para obtener si es de tipo OpaqueDeform
    /// </summary>
    public bool IsOpaqueDeform => material == Mat.OpaqueDeform;
    
    /// <summary>
    /// Propiedad para obtener si es de tipo OpaqueDecal
    /// </summary>
    public bool IsOpaqueDecal => material == Mat.OpaqueDecal;

    /// <summary>
    /// Propiedad para obtener si es de tipo OpaqueEmissive
    /// </summary>
    public bool IsOpaqueEmissive => material == Mat.OpaqueEmissive;
    
    /// <summary>
    /// Propiedad para obtener si es de tipo OpaqueScroll
    /// </summary>
    public bool IsOpaqueScroll => material == Mat.OpaqueScroll;

    /// <summary>
    /// Propiedad para obtener si es de tipo OpaqueLow
    /// </summary>
    public bool IsOpaqueLow => material == Mat.OpaqueLow;
    #endregion

    /// <summary>
    /// El material que usara el objeto y que determinara sus opciones.
    /// </summary>
    public Mat Material
    {
        get => material;
        // Setting the type here only stores the value. Unlike an edit to the serialized field in
        // the inspector, it doesn't run MaterialChanged. Nothing on the renderer changes until
        // ApplyProperties or LoadDefaultProperties is called.
        set => material = value;
    }

    /// <summary>
    /// El material Opaque que se aplicara al objeto.
    /// </summary>
    public Material OpaqueMaterial
    {
        get => opaqueMaterial;
        // Assigning here only stores the reference. ApplyPropertiesTo and LoadDefaultProperties
        // check it only while Mat is Opaque; if it is empty they log an error and stop. The other
        // six assignable materials follow the same rule for their own type.
        set => opaqueMaterial = value;
    }

    /// <summary>
    /// El material OpaqueWind que se aplicara al objeto.
    /// </summary>
    public Material OpaqueWindMaterial
    {
        get => opaqueWindMaterial;
        set => opaqueWindMaterial = value;
    }

    /// <summary>
    /// El material OpaqueTrueVision que se aplicara al objeto.
    /// </summary>
    public Material OpaqueTrueVisionMaterial
    {
        get => opaqueTrueVisionMaterial;
        set => opaqueTrueVisionMaterial = value;
    }
    
    /// <summary>
    /// El material Additive que se aplicara al objeto.
    /// </summary>
    public Material AdditiveMaterial
    {
        get => additiveMaterial;
        set => additiveMaterial = value;
    }

    /// <summary>
    /// El material Alpha que se aplicara al objeto.
    /// </summary>
    public Material AlphaMaterial
    {
        get => alphaMaterial;
        set => alphaMaterial = value;
    }

    /// <summary>
    /// El material AlphaTrueVision que se aplicara al objeto.
    /// </summary>
    public Material AlphaTrueVisionMaterial
    {
        get => alphaTrueVisionMaterial;
        set => alphaTrueVisionMaterial = value;
    }
    
    /// <summary>
    /// El material Multiply que se aplicara al objeto.
    /// </summary>
    public Material MultiplyMaterial
    {
        get => multiplyMaterial;
        set => multiplyMaterial = value;
    }

    /// <summary>
    /// Si este objeto de manera individual ignora el DepthOfFieldManager
    /// </summary>
    public bool IgnoreDepthOfFieldManager
    {
        get => ignoreDepthOfFieldManager;
        set => ignoreDepthOfFieldManager = value;
    }

    /// <summary>
    /// Si este objeto de manera individual ignora el WindManager
    /// </summary>
    public bool IgnoreWindManager
    {
        get => ignoreWindManager;
        set => ignoreWindManager = value;
    }
    
    /// <summary>
    /// Stored in the wind group, but ApplyPropertiesTo never writes it to the property block
    /// itself. It only travels with this component when it is handed to
    /// MaterialManager.ApplySettings.
    /// </summary>
    public MaterialManager.ObjectSize ObjectSize
    {
        get => wind.objectSize;
        set => wind.objectSize = value;
    }

    /// <summary>
    /// For sprite renderers this is overwritten with the sprite's texture on every apply and on
    /// every load. For sprite shapes, ApplyPropertiesTo sets it to null, so a value set here
    /// doesn't survive an apply on those.
    /// </summary>
    public Texture MainText
    {
        get => general.mainText;
        set => general.mainText = value;
    }

    /// <summary>
    /// Overwritten on every apply. Sprites get their UV rect with the origin negated, while sprite
    /// shapes and meshes get (0, 0, 1, 1).
    /// </summary>
    public Vector4 SpriteRect
    {
        get => general.spriteRect;
        set => general.spriteRect = value;
    }

    /// <summary>
    /// Sent to the shader as the int 0 or 1, and read back from the material by
    /// LoadDefaultProperties.
    /// </summary>
    public Status ZColor
    {
        get => dof.zColor;
        set => dof.zColor = value;
    }

    /// <summary>
    /// ApplyDepthFog reads the camera z and both fade lengths from MaterialManager.Instance, not
    /// from these dof fields. Changing these values does not move the fog computed here.
    /// </summary>
    public float CamZ
    {
        get => dof.camZ;
        set => dof.camZ = value;
    }

    public float FadeLengthFront
    {
        get => dof.fadeLengthFront;
        set => dof.fadeLengthFront = value;
    }

    public float FadeLengthBack
    {
        get => dof.fadeLengthBack;
        set => dof.fadeLengthBack = value;
    }

    /// <summary>
    /// The fog colour written on apply comes from MaterialManager.Instance's front and back
    /// colours, chosen by which side of camZ the object is on. These dof colours are not used for
    /// that.
    /// </summary>
    public Color ColorDistanceDecayFront
    {
        get => dof.colorDistanceDecayFront;
        set => dof.colorDistanceDecayFront = value;
    }

    public Color ColorDistanceDecayBack
    {
        get => dof.colorDistanceDecayBack;
        set => dof.colorDistanceDecayBack = value;
    }

    /// <summary>
    /// The colour values are written to the block on every apply exactly as stored, with no
    /// clamping in this class.
    /// </summary>
    public float Hue
    {
        get => spriteColor.hue;
        set => spriteColor.hue = value;
    }

    public float Saturation
    {
        get => spriteColor.saturation;
        set => spriteColor.saturation = value;
    }

    public float Value
    {
        get => spriteColor.value;
        set => spriteColor.value = value;
    }

    public Color Tint
    {
        get => spriteColor.tint;
        set => spriteColor.tint = value;
    }

    public Color Fog
    {
        get => spriteColor.fog;
        set => spriteColor.fog = value;
    }

    public float Hdr
    {
        get => spriteColor.HDR;
        set => spriteColor.HDR = value;
    }

    public Status Caustics
    {
        get => spriteColor.caustics;
        set => spriteColor.caustics = value;
    }

    public Color CausticsColor
    {
        get => spriteColor.causticsColor;
        set => spriteColor.causticsColor = value;
    }

    /// <summary>
    /// If either scroll speed is not approximately zero, an Opaque object moves to the scroll
    /// variant, but only when deformation, decals and emission didn't already pick a variant.
    /// </summary>
    public float XScrollSpeed
    {
        get => spriteMovement.xScrollSpeed;
        set => spriteMovement.xScrollSpeed = value;
    }

    public float YScrollSpeed
    {
        get => spriteMovement.yScrollSpeed;
        set => spriteMovement.yScrollSpeed = value;
    }

    public Vector2 RotationCenter
    {
        get => spriteMovement.rotationCenter;
        set => spriteMovement.rotationCenter = value;
    }

    public float RotationSpeed
    {
        get => spriteMovement.rotationSpeed;
        set => spriteMovement.rotationSpeed = value;
    }

    /// <summary>
    /// On puts an Opaque object on the decal variant, unless deformation is active, which takes
    /// priority.
    /// </summary>
    public Status DecalsActive
    {
        get => decals.decalsActive;
        set => decals.decalsActive = value;
    }

    public Color DecalColor
    {
        get => decals.decalColor;
        set => decals.decalColor = value;
    }

    /// <summary>
    /// Written to the block only while a texture is assigned. Clearing it leaves whatever texture
    /// the block already held for that slot.
    /// </summary>
    public Texture Decal01
    {
        get => decals.decal01;
        set => decals.decal01 = value;
    }

    public DecalMode Decal1Mode
    {
        get => decals.decal1Mode;
        set => decals.decal1Mode = value;
    }

    public float Decal1Alpha
    {
        get => decals.decal1Alpha;
        set => decals.decal1Alpha = value;
    }

    public Vector2 Decal1Size
    {
        get => decals.decal1size;
        set => decals.decal1size = value;
    }

    public Vector2 Decal1Position
    {
        get => decals.decal1position;
        set => decals.decal1position = value;
    }

    public Vector2 Decal1RotationCenter
    {
        get => decals.decal1RotationCenter;
        set => decals.decal1RotationCenter = value;
    }

    public float Decal1Rotation
    {
        get => decals.decal1rotation;
        set => decals.decal1rotation = value;
    }

    public float Decal1RotationSpeed
    {
        get => decals.decal1RotationSpeed;
        set => decals.decal1RotationSpeed = value;
    }

    public float Decal1ScrollSpdMod
    {
        get => decals.decal1ScrollSpdMod;
        set => decals.decal1ScrollSpdMod = value;
    }

    public Texture Decal02
    {
        get => decals.decal02;
        set => decals.decal02 = value;
    }

    public DecalMode Decal2Mode
    {
        get => decals.decal2Mode;
        set => decals.decal2Mode = value;
    }

    public float Decal2Alpha
    {
        get => decals.decal2Alpha;
        set => decals.decal2Alpha = value;
    }

    public Vector2 Decal2Size
    {
        get => decals.decal2size;
        set => decals.decal2size = value;
    }

    public Vector2 Decal2Position
    {
        get => decals.decal2position;
        set => decals.decal2position = value;
    }

    public Vector2 Decal2RotationCenter
    {
        get => decals.decal2RotationCenter;
        set => decals.decal2RotationCenter = value;
    }

    public float Decal2Rotation
    {
        get => decals.decal2rotation;
        set => decals.decal2rotation = value;
    }
    
    public float Decal2RotationSpeed
    {
        get => decals.decal2RotationSpeed;
        set => decals.decal2RotationSpeed = value;
    }

    public float Decal2ScrollSpdMod
    {
        get => decals.decal2ScrollSpdMod;
        set => decals.decal2ScrollSpdMod = value;
    }

    public WindDirection Wind
    {
        get => wind.wind;
        set => wind.wind = value;
    }

    /// <summary>
    /// Apply replaces this with a new random value every time, so a seed set here doesn't reach the
    /// shader.
    /// </summary>
    public float WindRandomSeed
    {
        get => wind.windRandomSeed;
        set => wind.windRandomSeed = value;
    }

    public float WindSpeedX
    {
        get => wind.windSpeedX;
        set => wind.windSpeedX = value;
    }

    public float WindSpeedY
    {
        get => wind.windSpeedY;
        set => wind.windSpeedY = value;
    }

    public float WindMaxDeformation
    {
        get => wind.windMaxDeformation;
        set => wind.windMaxDeformation = value;
    }

    /// <summary>
    /// For sprite renderers this is not what the shader receives. ApplyPropertiesTo divides it by
    /// the sprite's UV proportion and multiplies by the object's y scale before writing it.
    /// </summary>
    public float WindScale
    {
        get => wind.windScale;
        set => wind.windScale = value;
    }

    public WindMask Mask
    {
        get => wind.mask;
        set => wind.mask = value;
    }

    public float MaskPower
    {
        get => wind.maskPower;
        set => wind.maskPower = value;
    }

    public Status MaskInvertX
    {
        get => wind.maskInvertX;
        set => wind.maskInvertX = value;
    }

    public Status MaskInvertY
    {
        get => wind.maskInvertY;
        set => wind.maskInvertY = value;
    }

    public float TimeA
    {
        get => wind.timeA;
        set => wind.timeA = value;
    }

    /// <summary>
    /// Any value other than None sends an Opaque object to the deform variant. This is the first
    /// check in the variant chain, so it overrides decals, emission and scroll.
    /// </summary>
    public DeformationTypes Deformation
    {
        get => deformation.deformation;
        set => deformation.deformation = value;
    }

    public float XDeformationScroll
    {
        get => deformation.xDeformationScroll;
        set => deformation.xDeformationScroll = value;
    }

    public float YDeformationScroll
    {
        get => deformation.yDeformationScroll;
        set => deformation.yDeformationScroll = value;
    }

    public float DistortionScale
    {
        get => deformation.distortionScale;
        set => deformation.distortionScale = value;
    }

    public float NoiseDeformationBrightness
    {
        get => deformation.noiseDeformationBrightness;
        set => deformation.noiseDeformationBrightness = value;
    }

    public float VoronoiAngle
    {
        get => deformation.voronoiAngle;
        set => deformation.voronoiAngle = value;
    }

    public float VoronoiContrast
    {
        get => deformation.voronoiContrast;
        set => deformation.voronoiContrast = value;
    }

    public float VoronoiBrightness
    {
        get => deformation.voronoiBrightness;
        set => deformation.voronoiBrightness = value;
    }

    public float VoronoiIntensity
    {
        get => deformation.voronoiIntensity;
        set => deformation.voronoiIntensity = value;
    }

    public Texture EmmisiveTex
    {
        get => emission.emmisiveTex;
        set => emission.emmisiveTex = value;
    }

    public Texture EmmissiveMaskTex
    {
        get => emission.emmissiveMaskTex;
        set => emission.emmissiveMaskTex = value;
    }

    public Color EmmColor
    {
        get => emission.emmColor;
        set => emission.emmColor = value;
    }

    /// <summary>
    /// Above 0.0001, this selects the emissive variant for an Opaque object when neither
    /// deformation nor decals apply. A value of exactly 0.0001 does not count.
    /// </summary>
    public float EmmisionIntensity
    {
        get => emission.emmisionIntensity;
        set => emission.emmisionIntensity = value;
    }

    public float EmmissiveScale
    {
        get => emission.emmissiveScale;
        set => emission.emmissiveScale = value;
    }

    public float EmmisiveCenterX
    {
        get => emission.emmisiveCenterX;
        set => emission.emmisiveCenterX = value;
    }

    public float EmmisiveCenterY
    {
        get => emission.emmisiveCenterY;
        set => emission.emmisiveCenterY = value;
    }

    public float EmmisiveWaveSpeed
    {
        get => emission.emmisiveWaveSpeed;
        set => emission.emmisiveWaveSpeed = value;
    }

    public float EmmisiveWaveDelay
    {
        get => emission.emmisiveWaveDelay;
        set => emission.emmisiveWaveDelay = value;
    }

    public float EmissiveMainMaskSize
    {
        get => emission.emissiveMainMaskSize;
        set => emission.emissiveMainMaskSize = value;
    }

    public Vector2 EmissiveNoiseDir
    {
        get => emission.emissiveNoiseDir;
        set => emission.emissiveNoiseDir = value;
    }

    public float EmissiveNoiseSize
    {
        get => emission.emissiveNoiseSize;
        set => emission.emissiveNoiseSize = value;
    }

    public float EmissiveNoiseSideLerp
    {
        get => emission.emissiveNoiseSideLerp;
        set => emission.emissiveNoiseSideLerp = value;
    }

    public float EmissiveNoiseContrast
    {
        get => emission.emissiveNoiseContrast;
        set => emission.emissiveNoiseContrast = value;
    }

    public float EmissiveNoiseIntensity
    {
        get => emission.emissiveNoiseIntensity;
        set => emission.emissiveNoiseIntensity = value;
    }

    public Position EmissivePosition
    {
        get => emission.emissivePosition;
        set => emission.emissivePosition = value;
    }

    public Vector2 EmissiveSize
    {
        get => emission.emissiveSize;
        set => emission.emissiveSize = value;
    }

    public Vector2 EmissiveOffset
    {
        get => emission.emissiveOffset;
        set => emission.emissiveOffset = value;
    }

    /// <summary>
    /// LoadDefaultProperties reloads the shine group only for Additive, but apply writes it for
    /// every type.
    /// </summary>
    public ShineMode Shine
    {
        get => shine.shine;
        set => shine.shine = value;
    }

    public float ShineSpeed
    {
        get => shine.shineSpeed;
        set => shine.shineSpeed = value;
    }

    public float ShineRandomSeed
    {
        get => shine.shineRandomSeed;
        set => shine.shineRandomSeed = value;
    }

    public float ShineX
    {
        get => shine.shineX;
        set => shine.shineX = value;
    }

    public float ShineY
    {
        get => shine.shineY;
        set => shine.shineY = value;
    }

    public Texture ShineRadial
    {
        get => shine.shineRadial;
        set => shine.shineRadial = value;
    }

    public float ShineNoiseContrast
    {
        get => shine.shineNoiseContrast;
        set => shine.shineNoiseContrast = value;
    }

    public float RadShineModSpd
    {
        get => shine.radShineModSpd;
        set => shine.radShineModSpd = value;
    }

    public float ShineSpotsSize
    {
        get => shine.shineSpotsSize;
        set => shine.shineSpotsSize = value;
    }

    public Color ShineColor
    {
        get => shine.shineColor;
        set => shine.shineColor = value;
    }

    /// <summary>
    /// The four alpha values are passed through unchanged. LoadDefaultProperties reloads them for
    /// every type.
    /// </summary>
    public float TransparentAlphaBase
    {
        get => transparency.transparentAlphaBase;
        set => transparency.transparentAlphaBase = value;
    }

    public float TransparentAlphaMain
    {
        get => transparency.transparentAlphaMain;
        set => transparency.transparentAlphaMain = value;
    }

    public float TransparentAlphaDec1
    {
        get => transparency.transparentAlphaDec1;
        set => transparency.transparentAlphaDec1 = value;
    }

    public float TransparentAlphaDec2
    {
        get => transparency.transparentAlphaDec2;
        set => transparency.transparentAlphaDec2 = value;
    }

    /// <summary>
    /// As with the other textures, a null map is skipped on apply instead of clearing the slot.
    /// </summary>
    public Texture NormalMap
    {
        get => extra.normalMap;
        set => extra.normalMap = value;
    }

    public float NormalStrength
    {
        get => extra.normalStrength;
        set => extra.normalStrength = value;
    }

    public float NormalOffset
    {
        get => extra.normalOffset;
        set => extra.normalOffset = value;
    }

    public float Smoothness
    {
        get => extra.smoothness;
        set => extra.smoothness = value;
    }

    public float Metallic
    {
        get => extra.metallic;
        set => extra.metallic = value;
    }

    /// <summary>
    /// LoadDefaultProperties reloads this only for Additive, Alpha and Multiply. For the other
    /// types it keeps its earlier value, which is still sent on apply.
    /// </summary>
    public Status ScreenTexture
    {
        get => other.screenTexture;
        set => other.screenTexture = value;
    }

    public float ClipThreshold
    {
        get => other.clipThreshold;
        set => other.clipThreshold = value;
    }

    /// <summary>
    /// Sent on every apply whatever the type, but read back from the material only when Mat is
    /// OpaqueTrueVision.
    /// </summary>
    public MaskVisibility TrueVisionMaskVisibility
    {
        get => trueVisionMaskParameters.maskVisibility;
        set => trueVisionMaskParameters.maskVisibility = value;
    }
    #region Métodos de Unity

    /// <summary>
    /// Returns false when Awake found no Renderer; otherwise it reports Unity's visibility flag for
    /// the cached renderer.
    /// </summary>
    public bool RendererIsVisible => _renderer && _renderer.isVisible;
    private Renderer _renderer;

    /// <summary>
    /// Caches the object's Renderer only for RendererIsVisible. ApplyPropertiesTo looks up its own
    /// renderer types on the target each time.
    /// </summary>
    void Awake() => _renderer = GetComponent<Renderer>();
    
    /// <summary>
    /// ExecuteAlways makes this run in edit mode too. Enabling the object in the editor loads the
    /// shared variants and then reapplies the stored values, unless kingOverride is set.
    /// </summary>
    private void OnEnable()
    {
        SetMaterials();
        ApplyProperties();
    }
    
    /// <summary>
    /// Fills each static variant only while it is null, so the Resources lookup happens once per
    /// variant for all instances together. It must come before ApplyPropertiesTo: the Opaque
    /// variant choice and the five direct variant types assign these fields, which are null until
    /// loaded.
    /// </summary>
    public void SetMaterials()
    {
        if (opaqueDeformMaterial == null)
        {
            opaqueDeformMaterial = Resources.Load<Material>(OpaqueDeformMaterialPath);
        }
        if (opaqueDecalMaterial == null)
        {
            opaqueDecalMaterial = Resources.Load<Material>(OpaqueDecalMaterialPath);
        }
        if (opaqueEmissivesMaterial == null)
        {
            opaqueEmissivesMaterial = Resources.Load<Material>(OpaqueEmissiveMaterialPath);
        }
        if (opaqueScrollMaterial == null)
        {
            opaqueScrollMaterial = Resources.Load<Material>(OpaqueScrollMaterialPath);
        }
        if (opaqueLowMaterial == null)
        {
            opaqueLowMaterial = Resources.Load<Material>(OpaqueLowMaterialPath);
        }
    }
    #endregion

    #region Métodos Públicos

    /// <summary>
    /// Genera valores por defecto al script y los aplica inmediatamente.
    /// </summary>
    void Reset() => LoadDefaultProperties();

    /// <summary>
    /// Runs when the Mat field is edited in the inspector. If preserveSettingsOnChangeMaterial is
    /// true, the current values are pushed onto the new material. Otherwise every group is reloaded
    /// from the new material, discarding edits. Both paths are skipped when kingOverride is set.
    /// </summary>
    void MaterialChanged()
    {
        if(preserveSettingsOnChangeMaterial)
            ApplyProperties();
        else
            LoadDefaultProperties();
    }
    
    /// <summary>
    /// Aplica las propiedades de Amplify Shader al material del gameObject
    /// </summary>
    public void ApplyPropertiesTo(GameObject target)
    {

        // Stops before touching any renderer when the selected type's inspector-assigned material
        // is empty, and logs this object's path. Only the seven assignable types are checked here;
        // the five Opaque variants come from the static Resources fields.
        if (IsOpaque && !opaqueMaterial)
        {
            Debug.LogError("Falta Material Opaque: " + transform.GetPath());
            return;
        }

        if (IsOpaqueWind && !opaqueWindMaterial)
        {
            Debug.LogError("Falta Material OpaqueWind: " + transform.GetPath());
            return;
        }

        if (IsOpaqueTrueVision && !opaqueTrueVisionMaterial)
        {
            Debug.LogError("Falta Material OpaqueTrueVision: " + transform.GetPath());
            return;
        }
        
        if (IsAdditive && !additiveMaterial)
        {
            Debug.LogError("Falta Material Additive: " + transform.GetPath());
            return;
        }
        
        if (IsAlpha && !alphaMaterial)
        {
            Debug.LogError("Falta Material Alpha: " + transform.GetPath());
            return;
        }

        if (IsAlphaTrueVision && !alphaTrueVisionMaterial)
        {
            Debug.LogError("Falta Material AlphaTrueVision: " + transform.GetPath());
            return;
        }
        
        if (IsMultiply && !multiplyMaterial)
        {
            Debug.LogError("Falta Material Multiply: " + transform.GetPath());
            return;
        }

        // At most one of these ends up non-null. The branches try SpriteRenderer, then
        // SpriteShapeRenderer, then MeshRenderer, and the write-back at the end uses whichever one
        // was found.
        SpriteRenderer spriteRenderer = null;
        SpriteShapeRenderer spriteShapeRenderer = null;
        MeshRenderer meshRenderer = null;
        // Each branch fills this fresh block from the renderer through GetPropertyBlock. Any slot
        // this method leaves unset keeps the value the renderer already had.
        MaterialPropertyBlock matProperties = new MaterialPropertyBlock();

        if (target.TryGetComponent(out spriteRenderer))
        {

            // For Opaque, the base material goes on first. Unless legacyOpaque is set, the chain
            // below then replaces it with a variant based on which features are in use.
            if (IsOpaque)
            {

                spriteRenderer.sharedMaterial = opaqueMaterial;
                
                if(!legacyOpaque)
                {
                
                    // The checks run in priority order and the first match wins: deformation other
                    // than None, then decals On, then emission intensity above 0.0001, then a
                    // scroll speed that isn't approximately zero, and otherwise OpaqueLow. For
                    // example, with deformation None, decals Off, emission 0.5 and xScrollSpeed 2,
                    // the object gets the emissive variant, and its scroll speed is still written
                    // to the block.
                    if (deformation.deformation != DeformationTypes.None)
                    {
                        spriteRenderer.sharedMaterial = opaqueDeformMaterial;
                    }
                    else if (decals.decalsActive == Status.On)
                    {
                        spriteRenderer.sharedMaterial = opaqueDecalMaterial;
                    }
                    else if (emission.emmisionIntensity > 0.0001f)
                    {
                        spriteRenderer.sharedMaterial = opaqueEmissivesMaterial;
                    }
                    else if (!Mathf.Approximately(spriteMovement.xScrollSpeed, 0) ||
                             !Mathf.Approximately(spriteMovement.yScrollSpeed, 0))
                    {
                        spriteRenderer.sharedMaterial = opaqueScrollMaterial;
                    }
                    else
                    {
                        spriteRenderer.sharedMaterial = opaqueLowMaterial;
                    }
                }
            }

            else if (IsOpaqueWind)
            {
                spriteRenderer.sharedMaterial = opaqueWindMaterial;
            }

            else if (IsOpaqueTrueVision)
            {
                spriteRenderer.sharedMaterial = opaqueTrueVisionMaterial;
            }
            
            else if (IsAdditive)
            {
                spriteRenderer.sharedMaterial = additiveMaterial;
            }

            else if(IsAlpha)
            {
                spriteRenderer.sharedMaterial = alphaMaterial;
            }

            else if(IsAlphaTrueVision)
            {
                spriteRenderer.sharedMaterial = alphaTrueVisionMaterial;
            }
            
            else if(IsMultiply)
            {
                spriteRenderer.sharedMaterial = multiplyMaterial;
            }
            
            else if(IsOpaqueDeform)
            {
                // The explicit variant types skip the feature checks and always get their static
                // material, whatever the parameter values are.
                spriteRenderer.sharedMaterial = opaqueDeformMaterial;
            }
            
            else if(IsOpaqueDecal)
            {
                spriteRenderer.sharedMaterial = opaqueDecalMaterial;
            }
            
            else if(IsOpaqueEmissive)
            {
                spriteRenderer.sharedMaterial = opaqueEmissivesMaterial;
            }
            
            else if(IsOpaqueScroll)
            { 
                spriteRenderer.sharedMaterial = opaqueScrollMaterial;
            }

            else if (IsOpaqueLow)
            {
                spriteRenderer.sharedMaterial = opaqueLowMaterial;
            }

            // Read after the material is assigned, so the block starts from the renderer's current
            // per-object values.
            spriteRenderer.GetPropertyBlock(matProperties);

            Sprite sprite = spriteRenderer.sprite;

            // Without a sprite, mainText and spriteRect keep whatever they held before, and those
            // older values are what the shader receives.
            if (sprite)
            {
                general.mainText = sprite.texture;
                try
                {
                    Rect uvRect = sprite.GetUVs();
                    
                    // The GetUVs rect is stored with its origin negated. For example, x 0.5, y
                    // 0.25, width 0.25, height 0.5 gives (-0.5, -0.25, 0.25, 0.5).
                    general.spriteRect = new Vector4(-uvRect.x, -uvRect.y, uvRect.width, uvRect.height);
                }
                catch (System.NullReferenceException)
                {
                    // A NullReferenceException here ends the method after logging. No property
                    // block is written, although the material was already swapped.
                    Debug.LogError("El SpriteRenderer no tiene un Sprite: " + target.transform.GetPath());
                    return;
                }

            }
        }

        else if (target.TryGetComponent(out spriteShapeRenderer))
        {
            // Because this stays null, the _MainTex write further down is skipped for sprite
            // shapes, and they keep the texture their material or block already has.
            general.mainText = null;

            Material [] materials = spriteShapeRenderer.sharedMaterials;

            if (IsOpaque)
            {
                // Expects at least two material slots and gives both the same material. Slots past
                // index 1 keep their current material, and a sprite shape with fewer than two
                // slots throws IndexOutOfRangeException.
                materials[0] = opaqueMaterial;
                materials[1] = opaqueMaterial;
                
                if(!legacyOpaque)
                {
                    if (deformation.deformation != DeformationTypes.None)
                    {
                        materials[0] = opaqueDeformMaterial;
                        materials[1] = opaqueDeformMaterial;
                    }
                    else if (decals.decalsActive == Status.On)
                    {
                        materials[0] = opaqueDecalMaterial;
                        materials[1] = opaqueDecalMaterial;
                    }
                    else if (emission.emmisionIntensity > 0.0001f)
                    {
                        materials[0] = opaqueEmissivesMaterial;
                        materials[1] = opaqueEmissivesMaterial;
                    }
                    else if (!Mathf.Approximately(spriteMovement.xScrollSpeed, 0) ||
                             !Mathf.Approximately(spriteMovement.yScrollSpeed, 0))
                    {
                        materials[0] = opaqueScrollMaterial;
                        materials[1] = opaqueScrollMaterial;
                    }
                    else
                    {
                        materials[0] = opaqueLowMaterial;
                        materials[1] = opaqueLowMaterial;
                    }
                }
            }

            else if (IsOpaqueWind)
            {
                materials[0] = opaqueWindMaterial;
                materials[1] = opaqueWindMaterial;
            }

            else if (IsOpaqueTrueVision)
            {
                materials[0] = opaqueTrueVisionMaterial;
                materials[1] = opaqueTrueVisionMaterial;
            }
            
            else if (IsAdditive)
            {
                materials[0] = additiveMaterial;
                materials[1] = additiveMaterial;
            }

            else if(IsAlpha)
            {
                materials[0] = alphaMaterial;
                materials[1] = alphaMaterial;
            }

            else if(IsAlphaTrueVision)
            {
                materials[0] = alphaTrueVisionMaterial;
                materials[1] = alphaTrueVisionMaterial;
            }
            
            else if(IsMultiply)
            {
                materials[0] = multiplyMaterial;
                materials[1] = multiplyMaterial;
            }
            
            else if(IsOpaqueDeform)
            {
                materials[0] = opaqueDeformMaterial;
                materials[1] = opaqueDeformMaterial;
            }
            
            else if(IsOpaqueDecal)
            {
                materials[0] = opaqueDecalMaterial;
                materials[1] = opaqueDecalMaterial;
            }
            
            else if(IsOpaqueEmissive)
            {
                materials[0] = opaqueEmissivesMaterial;
                materials[1] = opaqueEmissivesMaterial;
            }
            else if(IsOpaqueScroll)
            {
                materials[0] = opaqueScrollMaterial;
                materials[1] = opaqueScrollMaterial;
            }
            else if(IsOpaqueLow)
            {
                materials[0] = opaqueLowMaterial;
                materials[1] = opaqueLowMaterial;
            }

            // Writes the edited slots back to the renderer. Until this line, the changes exist
            // only in the local array.
            spriteShapeRenderer.materials = materials;

            // Sprite shapes and meshes get the full unit rect with no offset, since they have no
            // sprite atlas rect to read.
            general.spriteRect = new Vector4(0, 0, 1, 1);

            // This reads the renderer-wide block, while the write at the end goes to each material
            // index separately.
            spriteShapeRenderer.GetPropertyBlock(matProperties);
        }

        else if(target.TryGetComponent(out meshRenderer))
        {
            Material [] materials = meshRenderer.sharedMaterials;

            if (IsOpaque)
            {
                // Only slot 0 is replaced, so other mesh materials stay as they are. A mesh
                // renderer with no material slots throws here.
                materials[0] = opaqueMaterial;
                
                if(!legacyOpaque)
                {
                    if (deformation.deformation != DeformationTypes.None)
                    {
                        materials[0] = opaqueDeformMaterial;
                    }
                    else if (decals.decalsActive == Status.On)
                    {
                        materials[0] = opaqueDecalMaterial;
                    }
                    else if (emission.emmisionIntensity > 0.0001f)
                    {
                        materials[0] = opaqueEmissivesMaterial;
                    }
                    else if (!Mathf.Approximately(spriteMovement.xScrollSpeed, 0) ||
                             !Mathf.Approximately(spriteMovement.yScrollSpeed, 0))
                    {
                        materials[0] = opaqueScrollMaterial;
                    }
                    else
                    {
                        materials[0] = opaqueLowMaterial;
                    }
                }
            }

            else if (IsOpaqueWind)
            {
                materials[0] = opaqueWindMaterial;
            }

            else if (IsOpaqueTrueVision)
            {
                materials[0] = opaqueTrueVisionMaterial;
            }
            
            else if (IsAdditive)
            {
                materials[0] = additiveMaterial;
            }

            else if(IsAlpha)
            {
                materials[0] = alphaMaterial;
            }

            else if(IsAlphaTrueVision)
            {
                materials[0] = alphaTrueVisionMaterial;
            }
            
            else if(IsMultiply)
            {
                materials[0] = multiplyMaterial;
            }
            
            else if(IsOpaqueDeform)
            {
                materials[0] = opaqueDeformMaterial;
            }
            
            else if(IsOpaqueDecal)
            {
                materials[0] = opaqueDecalMaterial;
            }
            
            else if(IsOpaqueEmissive)
            {
                materials[0] = opaqueEmissivesMaterial;
            }
            else if(IsOpaqueScroll)
            {
                materials[0] = opaqueScrollMaterial;
            }
            else if(IsOpaqueLow)
            {
                materials[0] = opaqueLowMaterial;
            }

            // Assigning the array commits the slot-0 change to the renderer.
            meshRenderer.materials = materials;
            general.spriteRect = new Vector4(0, 0, 1, 1);

            // Mesh renderers reach this point with mainText unchanged from earlier calls, so
            // whatever texture it holds is written below.
            meshRenderer.GetPropertyBlock(matProperties);
        }

        else{ return; }

        // Runs before any field is read into the block, so whatever state it leaves on this
        // component is what gets written. With no manager instance, the call is skipped.
        MaterialManager.Instance?.ApplySettings(this);
        
        // Null textures are skipped, so the slot keeps the texture that GetPropertyBlock brought
        // in.
        if (general.mainText)
            matProperties.SetTexture(ShaderMainText, general.mainText);
        
        matProperties.SetVector(ShaderSpriteRect, general.spriteRect);
        // Enum fields are written as their int values, matching the casts LoadDefaultProperties
        // uses when reading them back.
        matProperties.SetInt(ShaderZColor, (int)dof.zColor);

        // Fog is computed from this component's own transform, not the target's. Unlike
        // ApplySettings above, it needs MaterialManager.Instance to be set.
        ApplyDepthFog(matProperties);

        matProperties.SetFloat(ShaderHue, spriteColor.hue);
        matProperties.SetFloat(ShaderSaturation, spriteColor.saturation);
        matProperties.SetFloat(ShaderValue, spriteColor.value);
        matProperties.SetColor(ShaderTint, spriteColor.tint);
        matProperties.SetColor(ShaderFog, spriteColor.fog);
        matProperties.SetFloat(ShaderHDR, spriteColor.HDR);
        matProperties.SetInt(ShaderCaustics, (int)spriteColor.caustics);
        matProperties.SetColor(ShaderCausticsColor, spriteColor.causticsColor);

        matProperties.SetFloat(ShaderXScrollSpeed, spriteMovement.xScrollSpeed);
        matProperties.SetFloat(ShaderYScrollSpeed, spriteMovement.yScrollSpeed);
        matProperties.SetVector(ShaderRotationCenter, spriteMovement.rotationCenter);
        matProperties.SetFloat(ShaderRotationSpeed, spriteMovement.rotationSpeed);

        matProperties.SetInt(ShaderDecalsActive, (int)decals.decalsActive);
        matProperties.SetColor(ShaderDecalColor, decals.decalColor);
        if(decals.decal01)
            matProperties.SetTexture(ShaderDecal01, decals.decal01);
        matProperties.SetInt(ShaderDecal1Mode, (int)decals.decal1Mode);
        matProperties.SetInt(ShaderDecal1Position, (int)decals.decal1Position);
        matProperties.SetFloat(ShaderDecal1Alpha, decals.decal1Alpha);
        matProperties.SetVector(ShaderDecal1size, decals.decal1size);
        matProperties.SetVector(ShaderDecal1position, decals.decal1position);
        matProperties.SetVector(ShaderDecal1RotationCenter, decals.decal1RotationCenter);
        matProperties.SetFloat(ShaderDecal1rotation, decals.decal1rotation);
        matProperties.SetFloat(ShaderDecal1RotationSpeed, decals.decal1RotationSpeed);
        matProperties.SetFloat(ShaderDecal1ScrollSpdMod, decals.decal1ScrollSpdMod);
        if(decals.decal02)
            matProperties.SetTexture(ShaderDecal02, decals.decal02);
        matProperties.SetInt(ShaderDecal2Mode, (int)decals.decal2Mode);
        matProperties.SetInt(ShaderDecal2Position, (int)decals.decal2Position);
        matProperties.SetFloat(ShaderDecal2Alpha, decals.decal2Alpha);
        matProperties.SetVector(ShaderDecal2size, decals.decal2size);
        matProperties.SetVector(ShaderDecal2position, decals.decal2position);
        matProperties.SetVector(ShaderDecal2RotationCenter, decals.decal2RotationCenter);
        matProperties.SetFloat(ShaderDecal2rotation, decals.decal2rotation);
        matProperties.SetFloat(ShaderDecal2RotationSpeed, decals.decal2RotationSpeed);
        matProperties.SetFloat(ShaderDecal2ScrollSpdMod, decals.decal2ScrollSpdMod);

        matProperties.SetInt(ShaderWind, (int)wind.wind);
        matProperties.SetInt(ShaderWindPosition, (int)wind.windPosition);
        matProperties.SetFloat(ShaderWindSpeedX, wind.windSpeedX);
        matProperties.SetFloat(ShaderWindSpeedY, wind.windSpeedY);

        matProperties.SetFloat(ShaderWindMaxDeformation, wind.windMaxDeformation);

        // Wind scale is written only for sprite renderers with a texture. Sprite shapes and meshes
        // keep the _WindScale their material or existing block holds.
        if (general.mainText && spriteRenderer != null)
        {
            try
            {
                // The stored scale is divided by Proportion of the sprite's UV rect and multiplied
                // by the target's local y scale. For example, windScale 1, a UV rect of 0.25 by
                // 0.5 (Proportion 2) and y scale 3 give 1 / 2 * 3 = 1.5.
                float windScale = wind.windScale / Proportion(spriteRenderer.sprite.GetUVs()) * target.transform.localScale.y;
                matProperties.SetFloat(ShaderWindScale, windScale);
            }
            catch (System.NullReferenceException)
            {
                // If the sprite is missing, the method ends here without logging. Nothing gathered
                // in the block so far reaches the renderer.
                return;
            }
        }

        matProperties.SetInt(ShaderMask, (int)wind.mask);
        matProperties.SetFloat(ShaderMaskPower, wind.maskPower);
        matProperties.SetInt(ShaderMaskInvertX, (int)wind.maskInvertX);
        matProperties.SetInt(ShaderMaskInvertY, (int)wind.maskInvertY);
        matProperties.SetFloat(ShaderTimeA, wind.timeA);
        // A new seed between 1 and 1000 is drawn on every apply and stored back into the field.
        // This replaces any seed set through WindRandomSeed or loaded from the material.
        wind.windRandomSeed = UnityEngine.Random.Range(1f, 1000f);
        matProperties.SetFloat(ShaderWindRandomSeed, wind.windRandomSeed);
        matProperties.SetInt(ShaderDeformation, (int)deformation.deformation);
        matProperties.SetInt(ShaderDeformationPosition, (int)deformation.deformationPosition);
        matProperties.SetFloat(ShaderXDeformationScroll, deformation.xDeformationScroll);
        matProperties.SetFloat(ShaderYDeformationScroll, deformation.yDeformationScroll);
        matProperties.SetFloat(ShaderDistortionScale, deformation.distortionScale);
        matProperties.SetFloat(ShaderNoiseDeformationBrightness, deformation.noiseDeformationBrightness);
        matProperties.SetFloat(ShaderVoronoiAngle, deformation.voronoiAngle);
        matProperties.SetFloat(ShaderVoronoiContrast, deformation.voronoiContrast);
        matProperties.SetFloat(ShaderVoronoiBrightness, deformation.voronoiBrightness);
        matProperties.SetFloat(ShaderVoronoiIntensity, deformation.voronoiIntensity);

        // Written as an int, while LoadDefaultProperties reads this property as a float and
        // truncates it.
        matProperties.SetInt(ShaderEmmisiveMask, (int)emission.emmisiveMask);
        if(emission.emmisiveTex)
            matProperties.SetTexture(ShaderEmmisiveTex, emission.emmisiveTex);
        if(emission.emmissiveMaskTex)
            matProperties.SetTexture(ShaderEmmissiveMaskTex, emission.emmissiveMaskTex);
        matProperties.SetColor(ShaderEmmColor, emission.emmColor);
        matProperties.SetFloat(ShaderEmmisionIntensity, emission.emmisionIntensity);
        matProperties.SetFloat(ShaderEmmissiveScale, emission.emmissiveScale);
        matProperties.SetFloat(ShaderEmmisiveCenterX, emission.emmisiveCenterX);
        matProperties.SetFloat(ShaderEmmisiveCenterY, emission.emmisiveCenterY);
        matProperties.SetFloat(ShaderEmmisiveWaveSpeed, emission.emmisiveWaveSpeed);
        matProperties.SetFloat(ShaderEmmisiveWaveDelay, emission.emmisiveWaveDelay);
        matProperties.SetFloat(ShaderEmissiveMainMaskSize, emission.emissiveMainMaskSize);
        matProperties.SetVector(ShaderEmissiveNoiseDir, emission.emissiveNoiseDir);
        matProperties.SetFloat(ShaderEmissiveNoiseSize, emission.emissiveNoiseSize);
        matProperties.SetFloat(ShaderEmissiveNoiseSideLerp, emission.emissiveNoiseSideLerp);
        matProperties.SetFloat(ShaderEmissiveNoiseContrast, emission.emissiveNoiseContrast);
        matProperties.SetFloat(ShaderEmissiveNoiseIntensity, emission.emissiveNoiseIntensity);
        matProperties.SetInt(ShaderEmissivePosition, (int)emission.emissivePosition);
        matProperties.SetVector(ShaderEmissiveSize, emission.emissiveSize);
        matProperties.SetVector(ShaderEmissiveOffset, emission.emissiveOffset);

        matProperties.SetInt(ShaderShine, (int)shine.shine);
        matProperties.SetFloat(ShaderShineSpeed, shine.shineSpeed);
        matProperties.SetFloat(ShaderShineRandomSeed, shine.shineRandomSeed);
        matProperties.SetFloat(ShaderShineX, shine.shineX);
        matProperties.SetFloat(ShaderShineY, shine.shineY);
        if(shine.shineRadial)
            matProperties.SetTexture(ShaderShineRadial, shine.shineRadial);
        matProperties.SetFloat(ShaderShineNoiseContrast, shine.shineNoiseContrast);
        matProperties.SetFloat(ShaderRadShineModSpd, shine.radShineModSpd);
        matProperties.SetFloat(ShaderShineSpotsSize, shine.shineSpotsSize);
        matProperties.SetColor(ShaderShineColor, shine.shineColor);

        matProperties.SetFloat(ShaderTransparentAlphaBase, transparency.transparentAlphaBase);
        matProperties.SetFloat(ShaderTransparentAlphaMain, transparency.transparentAlphaMain);
        matProperties.SetFloat(ShaderTransparentAlphaDec1, transparency.transparentAlphaDec1);
        matProperties.SetFloat(ShaderTransparentAlphaDec2, transparency.transparentAlphaDec2);

        if(extra.normalMap)
            matProperties.SetTexture(ShaderNormalMap, extra.normalMap);
        matProperties.SetFloat(ShaderNormalStrength, extra.normalStrength);
        matProperties.SetFloat(ShaderNormalOffset, extra.normalOffset);
        matProperties.SetFloat(ShaderSmoothness, extra.smoothness);
        matProperties.SetFloat(ShaderMetallic, extra.metallic);

        matProperties.SetInt(ShaderScreenTexture, (int)other.screenTexture);
        matProperties.SetFloat(ShaderClipThreshold, other.clipThreshold);

        matProperties.SetInt(ShaderMaskVisibility, (int)trueVisionMaskParameters.maskVisibility);

        // _Flick is reset to 0 on every apply, whatever value it had before.
        matProperties.SetInt(ShaderFlick, 0);

        // Only the renderer kind found above is non-null, so exactly one of these branches runs.
        if (spriteRenderer)
        {
            spriteRenderer.SetPropertyBlock(matProperties);
        }

        else if (spriteShapeRenderer)
        {
            // The same block is written once per material index. Every slot receives these values,
            // including slots beyond those this method reassigned.
            for (int i = 0; i < spriteShapeRenderer.sharedMaterials.Length; i++)
            { 
                spriteShapeRenderer.SetPropertyBlock(matProperties, i);
            }
        }
        
        else if (meshRenderer)
        {
            for (int i = 0; i < meshRenderer.sharedMaterials.Length; i++)
            { 
                meshRenderer.SetPropertyBlock(matProperties, i);
            }
        }
    }

    /// <summary>
    /// Computes a 0 to 1 fog weight from this object's z position. It uses the camera z, the fade
    /// endpoints and the decay curve held by MaterialManager.Instance, then writes the weight and
    /// the matching front or back fog colour to the block.
    /// </summary>
    void ApplyDepthFog(MaterialPropertyBlock matProperties)
    {
        float fogColorLerp;
        Color fogColor;
    
        // Both endpoints are forced to a fixed sign, positive behind and negative in front, so a
        // front length of 5 or -5 both give -5. Each one is then used as an absolute z position,
        // not as an offset from camZ.
        float fadeLengthBack = Mathf.Abs(MaterialManager.Instance.FadeLengthBack);
        float fadeLengthFront = Mathf.Abs(MaterialManager.Instance.FadeLengthFront) * -1f;
        float camZ = MaterialManager.Instance.CamZ;
        
        // An object exactly at camZ takes the back side.
        if (transform.position.z >= camZ)
        {
            // InverseLerp clamps its result to the range 0 to 1. With camZ 0, back 20 and z 5, the
            // curve input is 0.25, and at z 20 or beyond it is 1. If camZ equals the endpoint,
            // InverseLerp returns 0.
            fogColorLerp = MaterialManager.Instance.ColorDistanceDecayCurve.Evaluate(Mathf.InverseLerp(camZ, fadeLengthBack, transform.position.z));
            fogColor = MaterialManager.Instance.ColorDistanceDecayBack;
        }
        else
        {
            // With camZ 0 and a front length of 5 (so -5), z -2 gives a curve input of 0.4, and z
            // -8 clamps to 1.
            fogColorLerp = MaterialManager.Instance.ColorDistanceDecayCurve.Evaluate(Mathf.InverseLerp(camZ, fadeLengthFront, transform.position.z));
            fogColor = MaterialManager.Instance.ColorDistanceDecayFront;
        }
        
        matProperties.SetFloat(ShaderFogColorLerp, fogColorLerp);
        matProperties.SetColor(ShaderFogColor, fogColor);
    }

    /// <summary>
    /// Aplica las propiedades de Amplify Shader al material del gameObject de manera instantanea
    /// </summary>
    [NaughtyAttributes.Button("\nAplicar Cambios\n", enabledMode: NaughtyAttributes.EButtonEnableMode.Always)]
    public void ApplyProperties()
    {
        // Because OnEnable and every inspector edit go through here, kingOverride freezes this
        // object's block against all of them.
        if (kingOverride)
        {
            return;
        }

        ApplyPropertiesTo(gameObject);
    }

    /// <summary>
    /// Aplica las propiedades de Amplify Shader a todos los gameObject en escena de manera instantanea
    /// </summary>
    [NaughtyAttributes.Button("\nAplicar A Cada Objeto Su Configuración\n", enabledMode: NaughtyAttributes.EButtonEnableMode.Always)]
    public void ApplyPropertiesToAll()
    {
        if (kingOverride)
        {
            return;
        }

        // The true argument includes components on inactive objects. Only the caller's
        // kingOverride is checked above, but each component's ApplyProperties still checks its own
        // flag.
        UltimateUniversalMaterialParameters[] scripts = FindObjectsOfType<UltimateUniversalMaterialParameters>(true);

        foreach (var t in scripts)
        {
            var uumpScript = t;

            uumpScript.ApplyProperties();
        }
    }

    /// <summary>
    /// Carga las propiedades desde el material.
    /// </summary>
    [NaughtyAttributes.Button("\nReiniciar Valores\n", enabledMode: NaughtyAttributes.EButtonEnableMode.Always)]
    public void LoadDefaultProperties()
    {
        // Works in the opposite direction to ApplyPropertiesTo. It puts the selected material on
        // this object's own renderer, copies that material's stored shader values into the
        // parameter groups, and then applies them.
        if (kingOverride)
        {
            return;
        }

        // These are the same seven assignable-material checks as in ApplyPropertiesTo. A missing
        // material stops the load before the renderer or any field changes.
        if (IsOpaque && !opaqueMaterial)
        {
            Debug.LogError("Falta Material Opaque: " + transform.GetPath());
            return;
        }

        if (IsOpaqueWind && !opaqueWindMaterial)
        {
            Debug.LogError("Falta Material OpaqueWind: " + transform.GetPath());
            return;
        }
        
        if (IsOpaqueTrueVision && !opaqueTrueVisionMaterial)
        {
            Debug.LogError("Falta Material OpaqueTrueVision: " + transform.GetPath());
            return;
        }

        if (IsAdditive && !additiveMaterial)
        {
            Debug.LogError("Falta Material Additive: " + transform.GetPath());
            return;
        }

        if (IsAlpha && !alphaMaterial)
        {
            Debug.LogError("Falta Material Alpha: " + transform.GetPath());
            return;
        }
        
        if (IsAlphaTrueVision && !alphaTrueVisionMaterial)
        {
            Debug.LogError("Falta Material AlphaTrueVision: " + transform.GetPath());
            return;
        }

        if (IsMultiply && !multiplyMaterial)
        {
            Debug.LogError("Falta Material Multiply: " + transform.GetPath());
            return;
        }

        // Ends up as the material just placed in the first slot, and every Get call below reads
        // from it.
        Material material;

        SpriteRenderer spriteRenderer;

        if (TryGetComponent(out spriteRenderer))
        {

            // Opaque gets the base material here, never a variant, so the defaults are read from
            // opaqueMaterial. The variant is picked only when ApplyProperties runs at the end.
            if (IsOpaque)
            {
                spriteRenderer.sharedMaterial = opaqueMaterial;
            }

            else if (IsOpaqueWind)
            {
                spriteRenderer.sharedMaterial = opaqueWindMaterial;
            }

            else if (IsOpaqueTrueVision)
            {
                spriteRenderer.sharedMaterial = opaqueTrueVisionMaterial;
            }
            
            else if (IsAdditive)
            {
                spriteRenderer.sharedMaterial = additiveMaterial;
            }

            else if (IsAlpha)
            {
                spriteRenderer.sharedMaterial = alphaMaterial;
            }

            else if(IsAlphaTrueVision)
            {
                spriteRenderer.sharedMaterial = alphaTrueVisionMaterial;
            }
            
            else if (IsMultiply)
            {
                spriteRenderer.sharedMaterial = multiplyMaterial;
            }

            else if(IsOpaqueDeform)
            {
                spriteRenderer.sharedMaterial = opaqueDeformMaterial;
            }
            
            else if(IsOpaqueDecal)
            {
                spriteRenderer.sharedMaterial = opaqueDecalMaterial;
            }

            else if(IsOpaqueEmissive)
            {
                spriteRenderer.sharedMaterial = opaqueEmissivesMaterial;
            }
            
            else if(IsOpaqueScroll)
            {
                spriteRenderer.sharedMaterial = opaqueScrollMaterial;
            }

            else if(IsOpaqueLow)
            {
                spriteRenderer.sharedMaterial = opaqueLowMaterial;
            }

            material = spriteRenderer.sharedMaterial;

            Sprite sprite = spriteRenderer.sprite;

            // Without a sprite, mainText and spriteRect keep their earlier values.
            if (sprite)
            {
                general.mainText = sprite.texture;

                try
                {
                    Rect uvRect = sprite.GetUVs();
                    
                    general.spriteRect = new Vector4(-uvRect.x, -uvRect.y, uvRect.width, uvRect.height);
                }
                catch (System.NullReferenceException)
                {
                    Debug.LogError("El SpriteRenderer no tiene un Sprite: " + transform.GetPath());
                    return;
                }

            }
        }

        else
        {

            SpriteShapeRenderer spriteShapeRenderer;

            if (TryGetComponent(out spriteShapeRenderer))
            {
                Material [] materials = spriteShapeRenderer.sharedMaterials;

                if (IsOpaque)
                {
                    // As in ApplyPropertiesTo, the first two slots must exist and both receive the
                    // same material.
                    materials[0] = opaqueMaterial;
                    materials[1] = opaqueMaterial;
                }

                else if (IsOpaqueWind)
                {
                    materials[0] = opaqueWindMaterial;
                    materials[1] = opaqueWindMaterial;
                }

                else if (IsOpaqueTrueVision)
                {
                    materials[0] = opaqueTrueVisionMaterial;
                    materials[1] = opaqueTrueVisionMaterial;
                }
                
                else if (IsAdditive)
                {
                    materials[0] = additiveMaterial;
                    materials[1] = additiveMaterial;
                }

                else if (IsAlpha)
                {
                    materials[0] = alphaMaterial;
                    materials[1] = alphaMaterial;
                }

                else if(IsAlphaTrueVision)
                {
                    materials[0] = alphaTrueVisionMaterial;
                    materials[1] = alphaTrueVisionMaterial;
                }
                
                else if (IsMultiply)
                {
                    materials[0] = multiplyMaterial;
                    materials[1] = multiplyMaterial;
                }
                
                else if(IsOpaqueDeform)
                {
                    materials[0] = opaqueDeformMaterial;
                    materials[1] = opaqueDeformMaterial;
                }
                
                else if(IsOpaqueDecal)
                {
                    materials[0] = opaqueDecalMaterial;
                    materials[1] = opaqueDecalMaterial;
                }
                
                else if(IsOpaqueEmissive)
                {
                    materials[0] = opaqueEmissivesMaterial;
                    materials[1] = opaqueEmissivesMaterial;
                }
                else if(IsOpaqueScroll)
                {
                    materials[0] = opaqueScrollMaterial;
                    materials[1] = opaqueScrollMaterial;
                }
                else if(IsOpaqueLow)
                {
                    materials[0] = opaqueLowMaterial;
                    materials[1] = opaqueLowMaterial;
                }

                spriteShapeRenderer.materials = materials;
                material = materials[0];

                // The texture comes from the newly assigned material, not from the one the sprite
                // shape used before. If the new material has none, mainText keeps its old value.
                Texture mainTexture = materials[0].mainTexture;

                if (mainTexture)
                {
                    general.mainText = mainTexture;
                }
            }

            else
            {
                MeshRenderer meshRenderer;

                if(TryGetComponent(out meshRenderer))
                {
                    Material [] materials = meshRenderer.sharedMaterials;

                    // This is read before the slot is replaced, so a mesh keeps its previous
                    // material's texture in preference to the new one's. It expects slot 0 to hold
                    // a material.
                    Texture mainTexture = materials[0].mainTexture;

                    if (mainTexture)
                    {
                        general.mainText = mainTexture;
                    }

                    if (IsOpaque)
                    {
                        materials[0] = opaqueMaterial;
                    }

                    else if (IsOpaqueWind)
                    {
                        materials[0] = opaqueWindMaterial;
                    }

                    else if (IsOpaqueTrueVision)
                    {
                        materials[0] = opaqueTrueVisionMaterial;
                    }
                    
                    else if (IsAdditive)
                    {
                        materials[0] = additiveMaterial;
                    }

                    else if (IsAlpha)
                    {
                        materials[0] = alphaMaterial;
                    }

                    else if(IsAlphaTrueVision)
                    {
                        materials[0] = alphaTrueVisionMaterial;
                    }
                    
                    else if (IsMultiply)
                    {
                        materials[0] = multiplyMaterial;
                    }

                    else if(IsOpaqueDeform)
                    {
                        materials[0] = opaqueDeformMaterial;
                    }
                    
                    else if(IsOpaqueDecal)
                    {
                        materials[0] = opaqueDecalMaterial;
                    }
                    
                    else if(IsOpaqueEmissive)
                    {
                        materials[0] = opaqueEmissivesMaterial;
                    }
                    else if(IsOpaqueScroll)
                    {
                        materials[0] = opaqueScrollMaterial;
                    }
                    else if(IsOpaqueLow)
                    {
                        materials[0] = opaqueLowMaterial;
                    }

                    meshRenderer.materials = materials;
                    material = materials[0];

                    // Falls back to the new material's texture only when the old material had
                    // none.
                    if (!mainTexture)
                    {

                        mainTexture = materials[0].mainTexture;

                        if (mainTexture)
                        {
                            general.mainText = mainTexture;
                        }
                    }
                    
                    // Meshes always get the full unit rect. Sprite shapes are given it later, by
                    // ApplyPropertiesTo.
                    general.spriteRect = new Vector4(0, 0, 1, 1);
                }

                else{ return; }
            }
        }

        // Keeps a scrMaterialArrowTrueVision component on the object only while Mat is a
        // TrueVision type. It is added if missing, and otherwise removed with DestroyImmediate,
        // which also works in edit mode.
        if (IsOpaqueTrueVision || IsAlphaTrueVision)
        {
            if (!GetComponent<scrMaterialArrowTrueVision>())
                gameObject.AddComponent<scrMaterialArrowTrueVision>();
        }
        else
        {
            scrMaterialArrowTrueVision oldScriptHandler;
            
            if (TryGetComponent(out oldScriptHandler))
                DestroyImmediate(oldScriptHandler);
        }

        // From here, each group is overwritten from the material's stored properties, and enum
        // fields are read as ints and cast back.
        dof.zColor = (Status)material.GetInt(ShaderZColor);

        spriteColor.hue = material.GetFloat(ShaderHue);
        spriteColor.saturation = material.GetFloat(ShaderSaturation);
        spriteColor.value = material.GetFloat(ShaderValue);
        spriteColor.tint = material.GetColor(ShaderTint);
        spriteColor.fog = material.GetColor(ShaderFog);
        spriteColor.HDR = material.GetFloat(ShaderHDR);
        spriteColor.caustics = (Status)material.GetInt(ShaderCaustics);
        spriteColor.causticsColor = material.GetColor(ShaderCausticsColor);

        spriteMovement.xScrollSpeed = material.GetFloat(ShaderXScrollSpeed);
        spriteMovement.yScrollSpeed = material.GetFloat(ShaderYScrollSpeed);
        spriteMovement.rotationCenter = material.GetVector(ShaderRotationCenter);
        spriteMovement.rotationSpeed = material.GetFloat(ShaderRotationSpeed);

        decals.decalsActive = (Status)material.GetInt(ShaderDecalsActive);
        decals.decalColor = material.GetColor(ShaderDecalColor);
        decals.decal01 = material.GetTexture(ShaderDecal01);
        decals.decal1Mode = (DecalMode)material.GetInt(ShaderDecal1Mode);
        decals.decal1Position = (Position)material.GetInt(ShaderDecal1Position);
        decals.decal1Alpha = material.GetFloat(ShaderDecal1Alpha);
        decals.decal1size = material.GetVector(ShaderDecal1size);
        decals.decal1position = material.GetVector(ShaderDecal1position);
        decals.decal1RotationCenter = material.GetVector(ShaderDecal1RotationCenter);
        decals.decal1rotation = material.GetFloat(ShaderDecal1rotation);
        decals.decal1RotationSpeed = material.GetFloat(ShaderDecal1RotationSpeed); 
        decals.decal1ScrollSpdMod = material.GetFloat(ShaderDecal1ScrollSpdMod);
        decals.decal02 = material.GetTexture(ShaderDecal02);
        decals.decal2Mode = (DecalMode)material.GetInt(ShaderDecal2Mode);
        decals.decal2Position = (Position)material.GetInt(ShaderDecal2Position);
        decals.decal2Alpha = material.GetFloat(ShaderDecal2Alpha);
        decals.decal2size = material.GetVector(ShaderDecal2size);
        decals.decal2position = material.GetVector(ShaderDecal2position);
        decals.decal2RotationCenter = material.GetVector(ShaderDecal2RotationCenter);
        decals.decal2rotation = material.GetFloat(ShaderDecal2rotation);
        decals.decal2RotationSpeed = material.GetFloat(ShaderDecal2RotationSpeed); 
        decals.decal2ScrollSpdMod = material.GetFloat(ShaderDecal2ScrollSpdMod);

        wind.wind = (WindDirection)material.GetInt(ShaderWind);
        wind.windPosition = (Position)material.GetInt(ShaderWindPosition);
        wind.windSpeedX = material.GetFloat(ShaderWindSpeedX);
        wind.windSpeedY = material.GetFloat(ShaderWindSpeedY);
        wind.windMaxDeformation = material.GetFloat(ShaderWindMaxDeformation);
        // Loaded as stored, although for sprite renderers ApplyPropertiesTo sends a scaled value
        // instead.
        wind.windScale = material.GetFloat(ShaderWindScale);
        wind.mask = (WindMask)material.GetInt(ShaderMask);
        wind.maskPower = material.GetFloat(ShaderMaskPower);
        wind.maskInvertX = (Status)material.GetInt(ShaderMaskInvertX);
        wind.maskInvertY = (Status)material.GetInt(ShaderMaskInvertY);
        wind.timeA = material.GetFloat(ShaderTimeA);
        // Replaced by a fresh random seed as soon as ApplyProperties runs at the end.
        wind.windRandomSeed = material.GetFloat(ShaderWindRandomSeed);

        deformation.deformation = (DeformationTypes)material.GetInt(ShaderDeformation);
        deformation.deformationPosition = (Position)material.GetInt(ShaderDeformationPosition);
        deformation.xDeformationScroll = material.GetFloat(ShaderXDeformationScroll);
        deformation.yDeformationScroll = material.GetFloat(ShaderYDeformationScroll);
        deformation.distortionScale = material.GetFloat(ShaderDistortionScale);
        deformation.noiseDeformationBrightness = material.GetFloat(ShaderNoiseDeformationBrightness);
        deformation.voronoiAngle = material.GetFloat(ShaderVoronoiAngle);
        deformation.voronoiContrast = material.GetFloat(ShaderVoronoiContrast);
        deformation.voronoiBrightness = material.GetFloat(ShaderVoronoiBrightness);
        deformation.voronoiIntensity = material.GetFloat(ShaderVoronoiIntensity);

        // Read as a float and truncated to int, unlike the other enums, which use GetInt. For
        // example, a stored 2.0 becomes Linear.
        emission.emmisiveMask = (EmissiveMode)((int)material.GetFloat(ShaderEmmisiveMask));
        emission.emmisiveTex = material.GetTexture(ShaderEmmisiveTex);
        emission.emmissiveMaskTex = material.GetTexture(ShaderEmmissiveMaskTex);
        emission.emmColor = material.GetColor(ShaderEmmColor);
        emission.emmisionIntensity = material.GetFloat(ShaderEmmisionIntensity);
        emission.emmissiveScale = material.GetFloat(ShaderEmmissiveScale);
        emission.emmisiveCenterX = material.GetFloat(ShaderEmmisiveCenterX);
        emission.emmisiveCenterY = material.GetFloat(ShaderEmmisiveCenterY);
        emission.emmisiveWaveSpeed = material.GetFloat(ShaderEmmisiveWaveSpeed);
        emission.emmisiveWaveDelay = material.GetFloat(ShaderEmmisiveWaveDelay);
        emission.emissiveMainMaskSize = material.GetFloat(ShaderEmissiveMainMaskSize);
        emission.emissiveNoiseDir = material.GetVector(ShaderEmissiveNoiseDir);
        emission.emissiveNoiseSize = material.GetFloat(ShaderEmissiveNoiseSize);
        emission.emissiveNoiseSideLerp = material.GetFloat(ShaderEmissiveNoiseSideLerp);
        emission.emissiveNoiseContrast = material.GetFloat(ShaderEmissiveNoiseContrast);
        emission.emissivePosition = (Position)material.GetInt(ShaderEmissivePosition);
        emission.emissiveSize = material.GetVector(ShaderEmissiveSize);
        emission.emissiveOffset = material.GetVector(ShaderEmissiveOffset);

        // Shine is reloaded only for Additive. For other types the shine group keeps its previous
        // values, and apply still writes them.
        if(IsAdditive){
        shine.shine = (ShineMode)material.GetInt(ShaderShine);
        shine.shineSpeed = material.GetFloat(ShaderShineSpeed);
        shine.shineRandomSeed = material.GetFloat(ShaderShineRandomSeed);
        shine.shineX = material.GetFloat(ShaderShineX);
        shine.shineY = material.GetFloat(ShaderShineY);
        shine.shineRadial = material.GetTexture(ShaderShineRadial);
        shine.shineNoiseContrast = material.GetFloat(ShaderShineNoiseContrast);
        shine.radShineModSpd = material.GetFloat(ShaderRadShineModSpd);
        shine.shineSpotsSize = material.GetFloat(ShaderShineSpotsSize);
        shine.shineColor = material.GetColor(ShaderShineColor);
        }

        transparency.transparentAlphaBase = material.GetFloat(ShaderTransparentAlphaBase);
        transparency.transparentAlphaMain = material.GetFloat(ShaderTransparentAlphaMain);
        transparency.transparentAlphaDec1 = material.GetFloat(ShaderTransparentAlphaDec1);
        transparency.transparentAlphaDec2 = material.GetFloat(ShaderTransparentAlphaDec2);

        extra.normalMap = material.GetTexture(ShaderNormalMap);
        extra.normalStrength = material.GetFloat(ShaderNormalStrength);
        extra.normalOffset = material.GetFloat(ShaderNormalOffset);
        extra.smoothness = material.GetFloat(ShaderSmoothness);
        extra.metallic = material.GetFloat(ShaderMetallic);

        // screenTexture is reloaded only for Additive, Alpha and Multiply, while clipThreshold is
        // reloaded for every type.
        if (IsAdditive || IsAlpha || IsMultiply)
            other.screenTexture = (Status)material.GetInt(ShaderScreenTexture);
        other.clipThreshold = material.GetFloat(ShaderClipThreshold);

        // Only OpaqueTrueVision reloads the mask visibility. AlphaTrueVision keeps its earlier
        // value.
        if (IsOpaqueTrueVision)
        {
            trueVisionMaskParameters.maskVisibility = (MaskVisibility)material.GetInt(ShaderMaskVisibility);
        }

        // ApplyProperties below reaches ApplySettings again through ApplyPropertiesTo, so with a
        // manager present it runs twice per load.
        MaterialManager.Instance?.ApplySettings(this);

        // This is where an Opaque object finally moves to its feature variant, and where the wind
        // seed is redrawn.
        ApplyProperties();
        
    }

    /// <summary>
    /// Carga las propiedades desde el material en todos los gameObject en escena
    /// </summary>
    public void LoadDefaultPropertiesToAll()
    {
        // Unlike its siblings, this has no Button attribute, so only code calls it.
        if (kingOverride)
        {
            return;
        }

        // Inactive objects are included, and each component's own kingOverride still gates its
        // load.
        UltimateUniversalMaterialParameters[] scripts = FindObjectsOfType<UltimateUniversalMaterialParameters>(true);
        foreach (var t in scripts)
        {
            var uumpScript = t;

            uumpScript.LoadDefaultProperties();
        }
    }
    #endregion

    #region Métodos Privados

    /// <summary>
    /// Returns the smaller of 1/width and 1/height, which is one over the larger side. For example,
    /// width 0.25 and height 0.5 give min(4, 2) = 2. A zero side makes its term infinite, so the
    /// other term wins; if both are zero the result is infinity, and the wind scale becomes 0.
    /// </summary>
    float Proportion(Rect rect)
    {
        float w = 1f/rect.width;
        float h = 1f/rect.height;
        return (w < h) ? w : h;   
   }
    #endregion

    #region Parámetros
    /// <summary>
    /// Read only by MaterialChanged. It decides whether a change of Mat keeps the current values
    /// (true) or reloads them from the new material (false).
    /// </summary>
    [Header("Settings")] [SerializeField]
    bool preserveSettingsOnChangeMaterial = false;

    /// <summary>
    /// An inspector edit here triggers MaterialChanged, while a change made through the Material
    /// property does not.
    /// </summary>
    [SerializeField][NaughtyAttributes.OnValueChanged(nameof(MaterialChanged))]
    Mat material;

    /// <summary>
    /// The Required attribute flags an empty field in the inspector. The runtime checks for it are
    /// in ApplyPropertiesTo and LoadDefaultProperties, and only for the matching type.
    /// </summary>
    [SerializeField] [NaughtyAttributes.Required("Campo obligatorio")]
    Material opaqueMaterial;
    [SerializeField] [NaughtyAttributes.Required("Campo obligatorio")]
    Material opaqueWindMaterial;
    [SerializeField] [NaughtyAttributes.Required("Campo obligatorio")]
    Material opaqueTrueVisionMaterial;
    [SerializeField] [NaughtyAttributes.Required("Campo obligatorio")]
    Material additiveMaterial;
    [SerializeField] [NaughtyAttributes.Required("Campo obligatorio")]
    Material alphaMaterial;
    [SerializeField] [NaughtyAttributes.Required("Campo obligatorio")]
    Material alphaTrueVisionMaterial;
    [SerializeField] [NaughtyAttributes.Required("Campo obligatorio")]
    Material multiplyMaterial;
    /// <summary>
    /// When true, ApplyProperties, ApplyPropertiesToAll, LoadDefaultProperties and
    /// LoadDefaultPropertiesToAll return at once, so OnEnable, inspector edits and Reset leave the
    /// renderer alone. ApplyPropertiesTo and SetMaterials do not check this flag.
    /// </summary>
    public bool kingOverride;

    /// <summary>
    /// Hidden in the inspector while Mat is Multiply or Additive. The stored value is kept and can
    /// still be reached through IgnoreDepthOfFieldManager.
    /// </summary>
    [SerializeField] [NaughtyAttributes.HideIf(NaughtyAttributes.EConditionOperator.Or, nameof(IsMultiply),
        nameof(IsAdditive))]
    bool ignoreDepthOfFieldManager;

    [SerializeField] 
    bool ignoreWindManager;

    /// <summary>
    /// When true, an Opaque object keeps opaqueMaterial on apply instead of moving to one of the
    /// static variants.
    /// </summary>
    [SerializeField] 
    bool legacyOpaque;
    #region General

    /// <summary>
    /// For every group with OnValueChanged, an inspector edit inside it reapplies the whole
    /// component through ApplyProperties, subject to kingOverride.
    /// </summary>
    [Header("Parameters")] 
    [SerializeField] [Space(10f)] [NaughtyAttributes.OnValueChanged(nameof(ApplyProperties))]
    GeneralParameters general = new GeneralParameters();
    #endregion

    #region DepthOfField
    [SerializeField][Space(10f)][NaughtyAttributes.OnValueChanged(nameof(ApplyProperties))]
    DOFParameters dof = new DOFParameters();
    #endregion

    #region SpriteColor
    [SerializeField][Space(10f)][NaughtyAttributes.OnValueChanged(nameof(ApplyProperties))]
    SpriteColorParameters spriteColor = new SpriteColorParameters();
    #endregion

    #region SpriteMovement
    [SerializeField][Space(10f)][NaughtyAttributes.OnValueChanged(nameof(ApplyProperties))]
    SpriteMovementParameters spriteMovement = new SpriteMovementParameters();
    #endregion

    #region Decals
    [SerializeField][Space(10f)][NaughtyAttributes.OnValueChanged(nameof(ApplyProperties))]
    DecalsParameters decals = new DecalsParameters();
    #endregion

    #region Wind
    [SerializeField][Space(10f)][NaughtyAttributes.OnValueChanged(nameof(ApplyProperties))]
    WindParameters wind = new WindParameters();
    #endregion

    #region Deformation
    [SerializeField][Space(10f)][NaughtyAttributes.OnValueChanged(nameof(ApplyProperties))]
    DeformationParameters deformation = new DeformationParameters();
    #endregion

    #region Emission
    [SerializeField][Space(10f)][NaughtyAttributes.OnValueChanged(nameof(ApplyProperties))]
    EmissionParameters emission = new EmissionParameters();
    #endregion

    #region Shine
    /// <summary>
    /// This group has no OnValueChanged, so inspector edits to shine reach the renderer only when
    /// something else triggers an apply.
    /// </summary>
    [SerializeField][Space(10f)]
    ShineParameters shine = new ShineParameters();
    #endregion

    #region Transparency
    [SerializeField][Space(10f)][NaughtyAttributes.OnValueChanged(nameof(ApplyProperties))]
    TransparencyParameters transparency = new TransparencyParameters();
    #endregion

    #region Extra
    [SerializeField][Space(10f)][NaughtyAttributes.OnValueChanged(nameof(ApplyProperties))]
    ExtraParameters extra = new ExtraParameters();
    #endregion

    #region Other
    [SerializeField][Space(10f)][NaughtyAttributes.OnValueChanged(nameof(ApplyProperties))]
    OtherParameters other = new OtherParameters();
    #endregion

    #region MaskVisibility
    /// <summary>
    /// Edits here reapply at once, even though the value is reloaded from the material only for
    /// OpaqueTrueVision.
    /// </summary>
    [SerializeField][Space(10f)] [NaughtyAttributes.OnValueChanged(nameof(ApplyProperties))]
    TrueVisionMaskParameters trueVisionMaskParameters = new TrueVisionMaskParameters();
    #endregion

   
    #endregion

    #region Propiedades del Shader
    /// <summary>
    /// Property IDs are computed once, so each apply passes ints instead of strings. Each string
    /// must match the shader's property name exactly, including case such as _Zcolor and
    /// _XdeformationScroll; otherwise the value is set under a name the shader never reads.
    /// </summary>
    static readonly int ShaderMainText = Shader.PropertyToID("_MainTex");
    static readonly int ShaderAlphaClipThreshold = Shader.PropertyToID("_AlphaClipThreshold");
    static readonly int ShaderSpriteRect = Shader.PropertyToID("_SpriteRect");
    static readonly int ShaderZColor = Shader.PropertyToID("_Zcolor");
    static readonly int ShaderCamZ = Shader.PropertyToID("_CamZ");
    static readonly int ShaderFadeLengthFront = Shader.PropertyToID("_FadeLengthFront");
    static readonly int ShaderFadeLengthBack = Shader.PropertyToID("_FadeLengthBack");
    static readonly int ShaderColorDistanceDecayFront = Shader.PropertyToID("_ColorDistanceDecayFront");
    static readonly int ShaderColorDistanceDecayBack = Shader.PropertyToID("_ColorDistanceDecayBack");
    static readonly int ShaderHue = Shader.PropertyToID("_Hue");
    static readonly int ShaderSaturation = Shader.PropertyToID("_Saturation");
    static readonly int ShaderValue = Shader.PropertyToID("_Value");
    static readonly int ShaderTint = Shader.PropertyToID("_Tint");
    static readonly int ShaderFog = Shader.PropertyToID("_Fog");
    static readonly int ShaderHDR = Shader.PropertyToID("_HDR");
    static readonly int ShaderCaustics = Shader.PropertyToID("_Caustics");
    static readonly int ShaderCausticsColor = Shader.PropertyToID("_CausticsColor");
    static readonly int ShaderXScrollSpeed = Shader.PropertyToID("_XScrollSpeed");
    static readonly int ShaderYScrollSpeed = Shader.PropertyToID("_YScrollSpeed");
    static readonly int ShaderRotationCenter = Shader.PropertyToID("_RotationCenter");
    static readonly int ShaderRotationSpeed = Shader.PropertyToID("_RotationSpeed");
    static readonly int ShaderDecalsActive = Shader.PropertyToID("_DecalsActive");
    static readonly int ShaderDecalColor = Shader.PropertyToID("_DecalColor");
    static readonly int ShaderDecal01 = Shader.PropertyToID("_Decal01");
    static readonly int ShaderDecal1Mode = Shader.PropertyToID("_Decal1Mode");
    static readonly int ShaderDecal1Position = Shader.PropertyToID("_Decal1Position");
    static readonly int ShaderDecal1Alpha = Shader.PropertyToID("_Decal1Alpha");
    static readonly int ShaderDecal1size = Shader.PropertyToID("_Decal1size");
    static readonly int ShaderDecal1position = Shader.PropertyToID("_Decal1position");
    static readonly int ShaderDecal1RotationCenter = Shader.PropertyToID("_Decal1RotationCenter");
    static readonly int ShaderDecal1rotation = Shader.PropertyToID("_Decal1rotation");
    static readonly int ShaderDecal1RotationSpeed = Shader.PropertyToID("_Decal1RotationSpeed");
    static readonly int ShaderDecal1ScrollSpdMod = Shader.PropertyToID("_Decal1ScrollSpdMod");
    static readonly int ShaderDecal02 = Shader.PropertyToID("_Decal02");
    static readonly int ShaderDecal2Mode = Shader.PropertyToID("_Decal2Mode");
    static readonly int ShaderDecal2Position = Shader.PropertyToID("_Decal2Position");
    static readonly int ShaderDecal2Alpha = Shader.PropertyToID("_Decal2Alpha");
    static readonly int ShaderDecal2size = Shader.PropertyToID("_Decal2size");
    static readonly int ShaderDecal2position = Shader.PropertyToID("_Decal2position");
    static readonly int ShaderDecal2RotationCenter = Shader.PropertyToID("_Decal2RotationCenter");
    static readonly int ShaderDecal2rotation = Shader.PropertyToID("_Decal2rotation");
    static readonly int ShaderDecal2RotationSpeed = Shader.PropertyToID("_Decal2RotationSpeed");
    static readonly int ShaderDecal2ScrollSpdMod = Shader.PropertyToID("_Decal2ScrollSpdMod");
    static readonly int ShaderWind = Shader.PropertyToID("_Wind");
    static readonly int ShaderWindPosition = Shader.PropertyToID("_WindPosition");
    static readonly int ShaderWindSpeedX = Shader.PropertyToID("_WindSpeedX");
    static readonly int ShaderWindSpeedY = Shader.PropertyToID("_WindSpeedY");
    static readonly int ShaderWindMaxDeformation = Shader.PropertyToID("_WindMaxDeformation");
    static readonly int ShaderWindScale = Shader.PropertyToID("_WindScale");
    static readonly int ShaderMask = Shader.PropertyToID("_Mask");
    static readonly int ShaderMaskPower = Shader.PropertyToID("_MaskPower");
    static readonly int ShaderMaskInvertX = Shader.PropertyToID("_MaskInvertX");
    static readonly int ShaderMaskInvertY = Shader.PropertyToID("_MaskInvertY");
    static readonly int ShaderTimeA = Shader.PropertyToID("_TimeA");
    static readonly int ShaderWindRandomSeed = Shader.PropertyToID("_WindRandomSeed");
    static readonly int ShaderDeformation = Shader.PropertyToID("_Deformation");
    static readonly int ShaderDeformationPosition = Shader.PropertyToID("_DeformationPosition");
    static readonly int ShaderXDeformationScroll = Shader.PropertyToID("_XdeformationScroll");
    static readonly int ShaderYDeformationScroll = Shader.PropertyToID("_YdeformationScroll");
    static readonly int ShaderDistortionScale = Shader.PropertyToID("_DistortionScale");
    static readonly int ShaderNoiseDeformationBrightness = Shader.PropertyToID("_NoiseDeformationBrightness");
    static readonly int ShaderVoronoiAngle = Shader.PropertyToID("_VoronoiAngle");
    static readonly int ShaderVoronoiContrast = Shader.PropertyToID("_VoronoiContrast");
    static readonly int ShaderVoronoiBrightness = Shader.PropertyToID("_VoronoiBrightness");
    static readonly int ShaderVoronoiIntensity = Shader.PropertyToID("_VoronoiIntensity");
    static readonly int ShaderEmmisiveMask = Shader.PropertyToID("_EmmMask");
    static readonly int ShaderEmmisiveTex = Shader.PropertyToID("_EmmisiveTex");
    static readonly int ShaderEmmissiveMaskTex = Shader.PropertyToID("_EmmissiveMaskTex");
    static readonly int ShaderEmmColor = Shader.PropertyToID("_EmmColor");
    static readonly int ShaderEmmisionIntensity = Shader.PropertyToID("_EmmisionIntensity");
    static readonly int ShaderEmmissiveScale = Shader.PropertyToID("_EmmissiveScale");
    static readonly int ShaderEmmisiveCenterX = Shader.PropertyToID("_EmmisiveCenterX");
    static readonly int ShaderEmmisiveCenterY = Shader.PropertyToID("_EmmisiveCenterY");
    static readonly int ShaderEmmisiveWaveSpeed = Shader.PropertyToID("_EmmisiveWaveSpeed");
    static readonly int ShaderEmmisiveWaveDelay = Shader.PropertyToID("_EmmisiveWaveDelay");
    static readonly int ShaderEmissiveMainMaskSize = Shader.PropertyToID("_EmissiveMainMaskSize");
    static readonly int ShaderEmissiveNoiseDir = Shader.PropertyToID("_EmissiveNoiseDir");
    static readonly int ShaderEmissiveNoiseSize = Shader.PropertyToID("_EmissiveNoiseSize");
    static readonly int ShaderEmissiveNoiseSideLerp = Shader.PropertyToID("_EmissiveNoiseSideLerp");
    static readonly int ShaderEmissiveNoiseContrast = Shader.PropertyToID("_EmissiveNoiseContrast");
    static readonly int ShaderEmissiveNoiseIntensity = Shader.PropertyToID("_EmissiveNoiseIntensity");
    static readonly int ShaderEmissivePosition = Shader.PropertyToID("_EmissivePosition");
    static readonly int ShaderEmissiveSize = Shader.PropertyToID("_Emissivesize");
    static readonly int ShaderEmissiveOffset = Shader.PropertyToID("_Emissiveoffset");
    static readonly int ShaderShine = Shader.PropertyToID("_Shine");
    static readonly int ShaderShineSpeed = Shader.PropertyToID("_ShineSpeed");
    static readonly int ShaderShineRandomSeed = Shader.PropertyToID("_ShineRandomSeed");
    static readonly int ShaderShineX = Shader.PropertyToID("_ShineX");
    static readonly int ShaderShineY = Shader.PropertyToID("_ShineY");
    static readonly int ShaderShineRadial = Shader.PropertyToID("_ShineRadial");
    static readonly int ShaderShineNoiseContrast = Shader.PropertyToID("_ShineNoiseContrast");
    static readonly int ShaderRadShineModSpd = Shader.PropertyToID("_RadShineModSpd");
    static readonly int ShaderShineSpotsSize = Shader.PropertyToID("_ShineSpotsSize");
    static readonly int ShaderShineColor = Shader.PropertyToID("_ShineColor");
    static readonly int ShaderTransparentAlphaBase = Shader.PropertyToID("_TransparentAlphaBase");
    static readonly int ShaderTransparentAlphaMain = Shader.PropertyToID("_TransparentAlphaMain");
    static readonly int ShaderTransparentAlphaDec1 = Shader.PropertyToID("_TransparentAlphaDec1");
    static readonly int ShaderTransparentAlphaDec2 = Shader.PropertyToID("_TransparentAlphaDec2");
    static readonly int ShaderNormalMap = Shader.PropertyToID("_NormalMap");
    static readonly int ShaderNormalStrength = Shader.PropertyToID("_NormalStrength");
    static readonly int ShaderNormalOffset = Shader.PropertyToID("_NormalOffset");
    static readonly int ShaderSmoothness = Shader.PropertyToID("_Smoothness");
    static readonly int ShaderMetallic = Shader.PropertyToID("_Metallic");
    static readonly int ShaderScreenTexture = Shader.PropertyToID("_ScreenTexture");
    static readonly int ShaderClipThreshold = Shader.PropertyToID("_ClipThreshold");
    static readonly int ShaderMaskVisibility = Shader.PropertyToID("_MaskVisibility");
    static readonly int ShaderFlick = Shader.PropertyToID("_Flick");
    static readonly int ShaderFogColor = Shader.PropertyToID("_FogColor");
    static readonly int ShaderFogColorLerp = Shader.PropertyToID("_FogColorLerp");

    /// <summary>
    /// Resource names for the five static Opaque variants, passed to Resources.Load. Each material
    /// must sit in a Resources folder under exactly this name, without an extension.
    /// </summary>
    static readonly string OpaqueDeformMaterialPath = "BrarolioAmplifyMatOpaqueDeform";
    static readonly string OpaqueDecalMaterialPath = "BrarolioAmplifyMatOpaqueDecal";
    static readonly string OpaqueEmissiveMaterialPath = "BrarolioAmplifyMatOpaqueEmissives";
    static readonly string OpaqueScrollMaterialPath = "BrarolioAmplifyMatOpaqueScroll";
    static readonly string OpaqueLowMaterialPath = "BrarolioAmplifyMatOpaqueLow";
    #endregion

    #region Enums
    /// <summary>
    /// Written to the shader as 0, 1 or 2, for both decal slots.
    /// </summary>
    public enum DecalMode
    {
        Overlay = 0,
        Multiply = 1,
        Additive = 2,
    }

    /// <summary>
    /// Besides being sent to the shader, any value other than None makes an Opaque object use the
    /// deform variant.
    /// </summary>
    public enum DeformationTypes
    {
        None = 0,
        SimpleNoise = 1,
        Voronoi = 2,
    }

    /// <summary>
    /// Stored in the material as a float and truncated to this enum on load.
    /// </summary>
    public enum EmissiveMode
    {
        None = 0,
        Radial = 1,
        Linear = 2,
    }

    /// <summary>
    /// Sent as 0 or 1 through _MaskVisibility on every apply.
    /// </summary>
    public enum MaskVisibility
    {
        Inside = 0,
        Outside = 1,
    }

    /// <summary>
    /// Serialized as its int value, so renumbering would change the type that saved objects load
    /// with. The numbers don't follow the order of the if-chains, which test Opaque, OpaqueWind,
    /// OpaqueTrueVision, Additive, Alpha, AlphaTrueVision and Multiply, then the five Opaque
    /// variants.
    /// </summary>
    public enum Mat
    {
        Opaque = 0,
        OpaqueWind = 1,
        Additive = 2,
        Alpha = 3,
        Multiply = 4,
        OpaqueTrueVision = 5,
        AlphaTrueVision = 6,
        OpaqueDeform = 7,
        OpaqueDecal = 8,
        OpaqueEmissive = 9,
        OpaqueScroll = 10,
        OpaqueLow = 11,
    }

    /// <summary>
    /// Used for the decal, wind, deformation and emission position switches, each written as 0 or
    /// 1.
    /// </summary>
    public enum Position
    {
        Object = 0,
        World = 1,
    }

    /// <summary>
    /// Written as 0, 1 or 2 through _Shine.
    /// </summary>
    public enum ShineMode
    {
        None = 0,
        Linear = 1,
        Radial = 2,
    }

    /// <summary>
    /// Off maps to 0 and On to 1 wherever a toggle is sent to the shader.
    /// </summary>
    public enum Status
    {
        Off = 0,
        On = 1,
    }

    /// <summary>
    /// None is 0, and the single axes and both axes follow as 1, 2 and 3 in the _Wind int.
    /// </summary>
    public enum WindDirection
    {
        None = 0,
        X = 1,
        Y = 2,
        XY = 3,
    }

    /// <summary>
    /// Picks the axis for the wind mask. MaskInvertX and MaskInvertY are separate toggles written
    /// next to it.
    /// </summary>
    public enum WindMask
    {
        X = 0,
        Y = 1,
    }
    #endregion
}
