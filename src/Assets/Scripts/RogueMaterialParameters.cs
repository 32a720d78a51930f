/*
 * Picks one of several preassigned shared materials for the attached renderer according to a mode,
 * then pushes per-object shader values through a MaterialPropertyBlock. This lets many renderers
 * share one material yet differ in hue, fog, decals, wind, deformation and similar settings.
 * Awake, Reset and the public UpdateParameters each run SetMaterial and then
 * ApplyMaterialParameters, and ApplyMaterialParameters runs SetMaterial again before it builds the
 * block. The mode decides both which material is assigned and which attribute group is written,
 * and particle and mesh renderers force their own mode. Depth fog reads camera Z and fade settings
 * from MaterialManager.Instance, so that singleton must exist whenever the fog override is off.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.U2D;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Needs a Renderer on the same GameObject; without one, SetMaterial and ApplyMaterialParameters
/// both return without changing anything. Reset and the inspector buttons let it run in edit mode
/// as well as at runtime.
/// </summary>
public class RogueMaterialParameters : MonoBehaviour
{
    /// <summary>
    /// Candidate materials, one per mode or blend variant, shown read-only in the inspector, so
    /// they come from serialized data. SetMaterial copies the chosen one onto the renderer, so an
    /// unassigned field puts a null material there.
    /// </summary>
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material baseMat;
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material baseMeshMat;
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material decalMat;
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material decalDepthMat;
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material scrollMat;
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material windMat;
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material deformMat;
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material particleMat;
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material particleAddMat;
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material baseTrailMat;
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material baseAddTrailMat;
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material weaponMat;
    [NaughtyAttributes.ReadOnly][SerializeField]
    private Material simpleEnemyMat;
    
    /// <summary>
    /// Settings written for every mode by ApplyBasePropertyBlock; in Weapon mode only hue,
    /// saturation, HDR and tint are sent.
    /// </summary>
    [SerializeField] private MainAttributes mainAttributes = new MainAttributes();
    /// <summary>
    /// Fallback that SetMaterial writes into empty texture slots of the decal, mesh and particle
    /// groups, so the later SetTexture calls receive a texture whenever this field is assigned.
    /// </summary>
    [SerializeField] private Texture2D defaultTexture;
    /// <summary>
    /// Chooses both the material and the attribute group. SetMaterial overwrites it with Particle
    /// for a ParticleSystemRenderer and with Mesh for a MeshRenderer, so a value picked in the
    /// inspector only holds for other renderer types.
    /// </summary>
    [SerializeField] private MaterialMode MaterialMode;

    /// <summary>
    /// Each group is shown in the inspector only while its mode is active. ShowIf looks up its
    /// condition by the member name string, so renaming an Is* property below without updating
    /// these strings breaks the toggling. Hidden groups keep their serialized values.
    /// </summary>
    [ShowIf("IsDecal")] [SerializeField] private DecalAttributes decalAttributes = new DecalAttributes();
    [ShowIf("IsScroll")][SerializeField] private ScrollAttributes scrollAttributes = new ScrollAttributes();
    [ShowIf("IsWind")][SerializeField] private WindAttributes windAttributes = new WindAttributes();
    [ShowIf("IsDeform")][SerializeField] private DeformAttributes deformAttributes = new DeformAttributes();
    [ShowIf("IsMesh")][SerializeField] private MeshAttributes meshAttributes = new MeshAttributes();
    [ShowIf("IsParticle")][SerializeField] private ParticleAttributes particleAttributes = new ParticleAttributes();
    [ShowIf("IsWeapon")][SerializeField] private WeaponAttributes weaponAttributes = new WeaponAttributes();
    [ShowIf("IsSimpleEnemy")][SerializeField] private SimpleEnemyAttributes simpleEnemyAttributes = new SimpleEnemyAttributes();
    
    /// <summary>
    /// Conditions read by the ShowIf attributes above; ApplyBasePropertyBlock also uses IsWeapon to
    /// cut the base set short.
    /// </summary>
    private bool IsDecal => MaterialMode == MaterialMode.Decals;
    private bool IsScroll => MaterialMode == MaterialMode.Scroll;
    private bool IsWind => MaterialMode == MaterialMode.Wind;
    private bool IsDeform => MaterialMode == MaterialMode.Deform;
    private bool IsMesh => MaterialMode == MaterialMode.Mesh;
    private bool IsParticle => MaterialMode == MaterialMode.Particle;
    private bool IsWeapon => MaterialMode == MaterialMode.Weapon;
    private bool IsSimpleEnemy => MaterialMode == MaterialMode.SimpleEnemy;
    
    /// <summary>
    /// Shader property IDs are resolved once for the type. Each string must match the shader's
    /// property name exactly, or the value lands on an ID the shader never reads. Deform and
    /// Particle modes share the deformation and noise IDs below.
    /// </summary>
    private static readonly int ShaderRandomSeed = Shader.PropertyToID("_RandomSeed");
    private static readonly int ShaderDecal1 = Shader.PropertyToID("_Decal1");
    private static readonly int ShaderDecal1UVs = Shader.PropertyToID("_Decal1UVs");
    private static readonly int ShaderSpriteRect1 = Shader.PropertyToID("_SpriteRect");
    private static readonly int ShaderDecal1Mode = Shader.PropertyToID("_Decal1Mode");
    private static readonly int ShaderDecal1Color = Shader.PropertyToID("_Decal1Color");
    private static readonly int ShaderDecal1PosX = Shader.PropertyToID("_Decal1PosX");
    private static readonly int ShaderDecal1PosY = Shader.PropertyToID("_Decal1PosY");
    private static readonly int ShaderDecal1ScaleX = Shader.PropertyToID("_Decal1ScaleX");
    private static readonly int ShaderDecal1ScaleY = Shader.PropertyToID("_Decal1ScaleY");
    private static readonly int ShaderDecal1Rot = Shader.PropertyToID("_Decal1Rot");
    private static readonly int ShaderDecal2 = Shader.PropertyToID("_Decal2");
    private static readonly int ShaderDecal2UVs = Shader.PropertyToID("_Decal2UVs");
    private static readonly int ShaderDecal2Mode = Shader.PropertyToID("_Decal2Mode");
    private static readonly int ShaderDecal2Color = Shader.PropertyToID("_Decal2Color");
    private static readonly int ShaderDecal2PosX = Shader.PropertyToID("_Decal2PosX");
    private static readonly int ShaderDecal2PosY = Shader.PropertyToID("_Decal2PosY");
    private static readonly int ShaderDecal2ScaleX = Shader.PropertyToID("_Decal2ScaleX");
    private static readonly int ShaderDecal2ScaleY = Shader.PropertyToID("_Decal2ScaleY");
    private static readonly int ShaderDecal2Rot = Shader.PropertyToID("_Decal2Rot");
    
    private static readonly int ShaderScrollSpdX = Shader.PropertyToID("_ScrollSpdX");
    private static readonly int ShaderScrollSpdY = Shader.PropertyToID("_ScrollSpdY");
    private static readonly int ShaderRotationSpeed = Shader.PropertyToID("_RotationSpeed");
    
    private static readonly int ShaderWindIntX = Shader.PropertyToID("_WindIntX");
    private static readonly int ShaderWindIntY = Shader.PropertyToID("_WindIntY");
    private static readonly int ShaderWindSpeedX = Shader.PropertyToID("_WindSpeedX");
    private static readonly int ShaderWindSpeedY = Shader.PropertyToID("_WindSpeedY");
    private static readonly int ShaderWindScale = Shader.PropertyToID("_WindScale");
    private static readonly int ShaderWindMaxDeformation = Shader.PropertyToID("_WindMaxDeformation");
    private static readonly int ShaderMask = Shader.PropertyToID("_Mask");
    private static readonly int ShaderMaskType = Shader.PropertyToID("_MaskType");
    private static readonly int ShaderGradientSize = Shader.PropertyToID("_GradientSize");
    private static readonly int ShaderMaskPower = Shader.PropertyToID("_MaskPower");
    private static readonly int ShaderMaskInvertX = Shader.PropertyToID("_MaskInvertX");
    private static readonly int ShaderMaskInvertY = Shader.PropertyToID("_MaskInvertY");
    private static readonly int ShaderMaskOffset = Shader.PropertyToID("_MaskOffset");
    
    private static readonly int ShaderDeformation = Shader.PropertyToID("_Deformation");
    private static readonly int ShaderNoiseMode = Shader.PropertyToID("_NoiseMode");
    private static readonly int ShaderNoiseSize = Shader.PropertyToID("_NoiseSize");
    private static readonly int ShaderNoiseDefInt = Shader.PropertyToID("_NoiseDefInt");
    private static readonly int ShaderNoiseSpeed = Shader.PropertyToID("_NoiseSpeed");
    private static readonly int ShaderVertexLev = Shader.PropertyToID("_VertexLev");
    private static readonly int ShaderSpeedY = Shader.PropertyToID("_SpeedY");
    private static readonly int ShaderSpeedX = Shader.PropertyToID("_SpeedX");
    private static readonly int ShaderIntY = Shader.PropertyToID("_IntY");
    private static readonly int ShaderIntX = Shader.PropertyToID("_IntX");
    private static readonly int ShaderSpeedRot = Shader.PropertyToID("_SpeedRot");
    private static readonly int ShaderRotAmplitude = Shader.PropertyToID("_RotAmplitude");
    private static readonly int ShaderRotPivot = Shader.PropertyToID("_RotPivot");
    
    private static readonly int ShaderGradientPos = Shader.PropertyToID("_GradientPos");
    private static readonly int ShaderGradientSharp = Shader.PropertyToID("_GradientSharp");
    private static readonly int ShaderVertexLevitation = Shader.PropertyToID("_VertexLevitation");
    private static readonly int ShaderVertexSpdX = Shader.PropertyToID("_VertexSpdX");
    private static readonly int ShaderVertexSpdY = Shader.PropertyToID("_VertexSpdY");
    private static readonly int ShaderVertexDist = Shader.PropertyToID("_VertexDist");
    private static readonly int ShaderObjectSphereShine = Shader.PropertyToID("_ObjectSphereShine");
    private static readonly int ShaderPositionMode = Shader.PropertyToID("_PositionMode");
    private static readonly int ShaderSphereMaskCenterPos = Shader.PropertyToID("_SphereMaskCenterPos");
    private static readonly int ShaderSphereMaskSize = Shader.PropertyToID("_SphereMaskSize");
    private static readonly int ShaderSphereMaskSharp = Shader.PropertyToID("_SphereMaskSharp");
    private static readonly int ShaderSphereMaskColor = Shader.PropertyToID("_SphereMaskColor");
    private static readonly int ShaderMainTex = Shader.PropertyToID("_MainTex");
    private static readonly int ShaderTrailTex = Shader.PropertyToID("_TrailTex");
    private static readonly int ShaderWeaponTeleportColor = Shader.PropertyToID("_WeaponTeleportColor");
    
    private static readonly int ShaderClipThreshold = Shader.PropertyToID("_clipThreshold");
    private static readonly int ShaderHue = Shader.PropertyToID("_Hue");
    private static readonly int ShaderSaturation = Shader.PropertyToID("_Saturation");
    private static readonly int ShaderHDR = Shader.PropertyToID("_HDR");
    private static readonly int ShaderExtraColorTint = Shader.PropertyToID("_ExtraColorTint");
    private static readonly int ShaderOverrideFogColor = Shader.PropertyToID("_OverrideFogColor");
    private static readonly int ShaderFogColorBack = Shader.PropertyToID("_FogColorBack");
    private static readonly int ShaderCausticScale = Shader.PropertyToID("_CausticScale");
    private static readonly int ShaderCausticSpeed = Shader.PropertyToID("_CausticSpeed");
    private static readonly int ShaderCausticColor = Shader.PropertyToID("_CausticColor");
    private static readonly int ShaderRedMaskColor = Shader.PropertyToID("_RedMaskColor");
    
    private static readonly int ShaderFrozenIntensity = Shader.PropertyToID("_FrozenIntensity");
    private static readonly int ShaderFlickColor = Shader.PropertyToID("_FlickColor");
    private static readonly int ShaderFlickHDR = Shader.PropertyToID("_FlickHDR");
    
    private static readonly int ShaderTeleportWithKing = Shader.PropertyToID("_teleportWithKing");
    private static readonly int ShaderSelectable = Shader.PropertyToID("_Selectable");
    private static readonly int ShaderFogColor = Shader.PropertyToID("_FogColor");
    private static readonly int ShaderFogColorLerp = Shader.PropertyToID("_FogColorLerp");
    
    /// <summary>
    /// Rebuilt on every ApplyMaterialParameters call. ApplyBasePropertyBlock writes into it, so it
    /// may only run after that call has created the block.
    /// </summary>
    private MaterialPropertyBlock _propertyBlock;
    /// <summary>
    /// Cached renderer. SetMaterial fills it with GetComponent only while it has never been
    /// assigned, and ApplyMaterialParameters reassigns it through TryGetComponent.
    /// </summary>
    private Renderer _renderer;
    /// <summary>
    /// UV window of the sprite as (negated x, negated y, width, height), or (0,0,1,1) for renderers
    /// that are not sprites. Only Decals and Wind modes send it to the shader.
    /// </summary>
    private Vector4 _spriteRect;

    /// <summary>
    /// Runs when the object loads, so the renderer has its material and block before it first
    /// renders.
    /// </summary>
    private void Awake()
    {
        SetMaterial();
        ApplyMaterialParameters();
    }
    
    /// <summary>
    /// Unity calls this in the editor when the component is added or reset, so a fresh component
    /// configures its renderer at once.
    /// </summary>
    private void Reset()
    {
        SetMaterial();
        ApplyMaterialParameters();
    }

    /// <summary>
    /// Entry point for other code after it changes attributes at runtime; it runs the same sequence
    /// as Awake.
    /// </summary>
    public void UpdateParameters()
    {
        SetMaterial();
        ApplyMaterialParameters();
    }
    
    /// <summary>
    /// Chooses the material for the current mode and assigns it to the renderer. As a side effect
    /// it fills empty texture slots in the serialized attributes with defaultTexture.
    /// </summary>
    private void SetMaterial()
    {
        // ReferenceEquals bypasses Unity's overloaded null check, so the lookup happens only while
        // the field is truly unassigned. The next line uses the overloaded check, which also
        // treats a destroyed renderer as null.
        if (ReferenceEquals(_renderer, null))
        {
            _renderer = GetComponent<Renderer>();
        }
        if(_renderer == null) return;

        GetMaterials();

        // The renderer type overrides the serialized mode. For example, a ParticleSystemRenderer
        // set to Decals in the inspector ends up in Particle mode and uses particleMat or
        // particleAddMat.
        if (_renderer is ParticleSystemRenderer)
        {
            MaterialMode = MaterialMode.Particle;
        }
        else if (_renderer is MeshRenderer)
        {
            MaterialMode = MaterialMode.Mesh;
        }

        // Starting value for any mode or blend mode that the switch does not match; those cases
        // keep whatever shared material the renderer already has.
        Material material = _renderer.sharedMaterial;
        
        switch (MaterialMode)
        {
            case MaterialMode.Base:
                material = baseMat;
                break;
            case MaterialMode.Decals:
                // writeDepth selects the variant stored in decalDepthMat instead of decalMat.
                if (!decalAttributes.writeDepth)
                {
                    material = decalMat;
                }
                else
                {
                    material = decalDepthMat;
                }

                // Empty decal slots get defaultTexture here. As long as defaultTexture is set,
                // this keeps ApplyMaterialParameters from returning early at its decal null
                // checks.
                if (decalAttributes.decal1 == null)
                {
                    decalAttributes.decal1 = defaultTexture;
                }

                if (decalAttributes.decal2 == null)
                {
                    decalAttributes.decal2 = defaultTexture;
                }

                break;
            case MaterialMode.Scroll:
                material = scrollMat;
                break;
            case MaterialMode.Wind:
                material = windMat;
                break;
            case MaterialMode.Deform:
                material = deformMat;
                break;
            case MaterialMode.Mesh:
                material = baseMeshMat;
                // An empty meshTexture is filled with defaultTexture, but it only reaches the
                // shader when meshTextureOverride is set.
                if (meshAttributes.meshTexture == null)
                {
                    meshAttributes.meshTexture = defaultTexture;
                }
                break;
            case MaterialMode.Particle:
                // A blend mode other than Transparent or Additive leaves material at the
                // renderer's current shared material.
                switch (particleAttributes.blendMode)
                {
                    case BlendMode.Transparent:
                        material = particleMat;
                        break;
                    case BlendMode.Additive:
                        material = particleAddMat;
                        break;
                }

                if (particleAttributes.baseTexture == null)
                {
                    particleAttributes.baseTexture = defaultTexture;
                }
                
                // Only a ParticleSystemRenderer has a trail material. It is chosen by the same
                // blend mode as the main particle material.
                if (_renderer is ParticleSystemRenderer psRenderer)
                {
                    switch (particleAttributes.blendMode)
                    {
                        case BlendMode.Transparent:
                            psRenderer.trailMaterial = baseTrailMat;
                            break;
                        case BlendMode.Additive:
                            psRenderer.trailMaterial = baseAddTrailMat;
                            break;
                    }
                }
               
                if (particleAttributes.trailTexture == null)
                {
                    particleAttributes.trailTexture = defaultTexture;
                }
                
                break;
            case MaterialMode.Weapon:
                material = weaponMat;
                break;
            case MaterialMode.SimpleEnemy:
                material = simpleEnemyMat;
                break;
        }
        
        // Every material slot of a SpriteShapeRenderer or MeshRenderer gets the same material, and
        // the slot count is kept. For example, a mesh with three slots gets three references to
        // baseMeshMat. The return then skips the single assignment below.
        if (_renderer is SpriteShapeRenderer || _renderer is MeshRenderer)
        {
            var tempMaterials = new Material[_renderer.sharedMaterials.Length];
            for (int i = 0; i < _renderer.sharedMaterials.Length; i++)
            {
                tempMaterials[i] = material;
            }

            _renderer.sharedMaterials = tempMaterials;
            return;
        }
        
        // Sprites, particles and other renderers get the chosen material through the material
        // property, which covers the first slot.
        _renderer.material = material;
    }

    /// <summary>
    /// Writes the settings shared by all modes into _propertyBlock. Weapon mode stops after the
    /// colour adjustment, so for weapons the fog, caustic, clip and selectable values keep whatever
    /// the block already held from the renderer.
    /// </summary>
    private void ApplyBasePropertyBlock()
    {
        if (IsWeapon)
        {
            _propertyBlock.SetFloat(ShaderHue, mainAttributes.hue);
            _propertyBlock.SetFloat(ShaderSaturation, mainAttributes.saturation);
            _propertyBlock.SetFloat(ShaderHDR, mainAttributes.hdr);
            _propertyBlock.SetColor(ShaderExtraColorTint, mainAttributes.extraTintColor);
            return;
        }
        // Fog lerp and colour are computed from this object's Z at the time of the call, so a
        // moved object needs another apply to update them.
        ApplyDepthFog(_propertyBlock);
        // The shader receives the enum's underlying number, so the declared order of
        // MaterialStatus must stay in step with the shader.
        _propertyBlock.SetInt(ShaderOverrideFogColor, (int)mainAttributes.overrideFogColor);
        _propertyBlock.SetColor(ShaderFogColorBack, mainAttributes.fogColor);
        _propertyBlock.SetFloat(ShaderHue, mainAttributes.hue);
        _propertyBlock.SetFloat(ShaderSaturation, mainAttributes.saturation);
        _propertyBlock.SetFloat(ShaderHDR, mainAttributes.hdr);
        _propertyBlock.SetColor(ShaderExtraColorTint, mainAttributes.extraTintColor);
        _propertyBlock.SetFloat(ShaderCausticScale, mainAttributes.causticScale);
        _propertyBlock.SetFloat(ShaderCausticSpeed, mainAttributes.causticSpd);
        _propertyBlock.SetColor(ShaderCausticColor, mainAttributes.causticColor);
        _propertyBlock.SetFloat(ShaderClipThreshold, mainAttributes.clipThreshold);
        _propertyBlock.SetInt(ShaderSelectable, (int)mainAttributes.selectable);
    }

    /// <summary>
    /// Computes how strongly, and toward which colour, fog tints this object, and writes both
    /// values into the given block.
    /// </summary>
    private void ApplyDepthFog(MaterialPropertyBlock matProperties)
    {
        float fogColorLerp;
        Color lerpToColor;

        // With the override on, the fog colour's alpha doubles as the blend amount regardless of
        // depth. For example, an alpha of 0.25 is sent as _FogColorLerp 0.25.
        if (mainAttributes.overrideFogColor == MaterialStatus.On)
        {
            fogColorLerp = mainAttributes.fogColor.a; 
            lerpToColor = mainAttributes.fogColor;
        }
        else
        {
            // The back fade length is forced positive and the front one negative. Both are then
            // used directly as Z end points, not as distances added to camZ.
            float fadeLengthBack = Mathf.Abs(MaterialManager.Instance.FadeLengthBack);
            float fadeLengthFront = Mathf.Abs(MaterialManager.Instance.FadeLengthFront) * -1;

            float camZ = MaterialManager.Instance.CamZ;

            // Objects with Z at or above camera Z map between camZ and the back value, and the
            // result goes through ColorDistanceDecayCurve. With camZ -10, FadeLengthBack 30 and z
            // 5, InverseLerp gives 15/40 = 0.375 before the curve. InverseLerp clamps to 0..1 and
            // returns 0 if both end points are equal.
            if (transform.position.z >= camZ)
            {
                fogColorLerp = MaterialManager.Instance.ColorDistanceDecayCurve.Evaluate(Mathf.InverseLerp(camZ,fadeLengthBack,transform.position.z));

                lerpToColor = MaterialManager.Instance.ColorDistanceDecayBack;
            }
            else
            {
                // Objects with smaller Z than the camera use a linear ramp with no curve. With
                // camZ -10, FadeLengthFront 20 (used as -20) and z -15, the result is 0.5.
                fogColorLerp =  Mathf.InverseLerp(camZ, fadeLengthFront,transform.position.z);
                lerpToColor = MaterialManager.Instance.ColorDistanceDecayFront;
            }
        }
        
        matProperties.SetFloat(ShaderFogColorLerp, fogColorLerp);
        matProperties.SetColor(ShaderFogColor, lerpToColor);
    }

    /// <summary>
    /// NaughtyAttributes draws an inspector button that calls this method, so it can also run in
    /// edit mode.
    /// </summary>
    [Button("\n Apply Parameters \n")]
    private void ApplyMaterialParameters()
    {
        SetMaterial();
        
        _propertyBlock = new MaterialPropertyBlock();
        
        // Without a Renderer nothing is applied and the block is discarded.
        if(!TryGetComponent(out _renderer)) return;
        // Loads the renderer's existing block, so properties set elsewhere and not overwritten
        // here survive the SetPropertyBlock at the end.
        _renderer.GetPropertyBlock(_propertyBlock);
        // If GetUVs returns a rect at x 0.25, y 0.5 with width and height 0.25, the window becomes
        // (-0.25, -0.5, 0.25, 0.25).
        if (_renderer is SpriteRenderer spriteRenderer)
        {
            Rect uvRect = spriteRenderer.sprite.GetUVs();
            _spriteRect = new Vector4(-uvRect.x, -uvRect.y, uvRect.width, uvRect.height);
        }
        else
        {
            _spriteRect = new Vector4(0, 0, 1, 1);
        }
        ApplyBasePropertyBlock();

        // A new seed in 0..1 is drawn on every apply, so each load or button press gives the
        // object a different value. With randomizeSeed off, every such object gets the same seed
        // of 0.
        if (mainAttributes.randomizeSeed)
        {
            _propertyBlock.SetFloat(ShaderRandomSeed, Random.Range(0f, 1f));
        }
        else
        {
            _propertyBlock.SetFloat(ShaderRandomSeed, 0f);
        }

        switch (MaterialMode)
        {
            case MaterialMode.Decals:
                // Decals mode sends the sprite UV window computed above.
                _propertyBlock.SetVector(ShaderSpriteRect1, _spriteRect);
                
                //1
                if (decalAttributes.decal1 == null) return;
                // The null check above leaves the whole method, not just this case, so
                // SetPropertyBlock is skipped and the renderer keeps its old block. Because
                // SetMaterial replaced a null decal with defaultTexture, this only happens when
                // defaultTexture is also unset.
                _propertyBlock.SetTexture(ShaderDecal1, decalAttributes.decal1);
                _propertyBlock.SetInt(ShaderDecal1UVs, (int)decalAttributes.decal1UVs);
                _propertyBlock.SetInt(ShaderDecal1Mode, (int)decalAttributes.decal1Mode);
                _propertyBlock.SetColor(ShaderDecal1Color, decalAttributes.decal1Color);
                _propertyBlock.SetFloat(ShaderDecal1PosX, decalAttributes.decal1PosX);
                _propertyBlock.SetFloat(ShaderDecal1PosY, decalAttributes.decal1PosY);
                _propertyBlock.SetFloat(ShaderDecal1ScaleX, decalAttributes.decal1ScaleX);
                _propertyBlock.SetFloat(ShaderDecal1ScaleY,decalAttributes.decal1ScaleY);
                _propertyBlock.SetFloat(ShaderDecal1Rot, decalAttributes.decal1Rot);
                
                //2
                if (decalAttributes.decal2 == null) return;
                // The same rule holds for decal 2: an empty slot here leaves every value from this
                // call unapplied, including decal 1's.
                _propertyBlock.SetTexture(ShaderDecal2, decalAttributes.decal2);
                _propertyBlock.SetInt(ShaderDecal2UVs, (int)decalAttributes.decal2UVs);
                _propertyBlock.SetInt(ShaderDecal2Mode, (int)decalAttributes.decal2Mode);
                _propertyBlock.SetColor(ShaderDecal2Color, decalAttributes.decal2Color);
                _propertyBlock.SetFloat(ShaderDecal2PosX, decalAttributes.decal2PosX);
                _propertyBlock.SetFloat(ShaderDecal2PosY, decalAttributes.decal2PosY);
                _propertyBlock.SetFloat(ShaderDecal2ScaleX, decalAttributes.decal2ScaleX);
                _propertyBlock.SetFloat(ShaderDecal2ScaleY,decalAttributes.decal2ScaleY);
                _propertyBlock.SetFloat(ShaderDecal2Rot, decalAttributes.decal2Rot);
                
                break;
            
            case MaterialMode.Scroll:
                _propertyBlock.SetFloat(ShaderScrollSpdX, scrollAttributes.scrollSpdX);
                _propertyBlock.SetFloat(ShaderScrollSpdY, scrollAttributes.scrollSpdY);
                
                _propertyBlock.SetFloat(ShaderRotationSpeed, scrollAttributes.rotationSpeed);
                break;
            
            case MaterialMode.Wind:
                // Wind sends the sprite UV window too, followed by intensity, speed, scale,
                // maximum deformation and the mask settings. Enum and toggle fields go out as
                // ints.
                _propertyBlock.SetVector(ShaderSpriteRect1, _spriteRect);

                _propertyBlock.SetFloat(ShaderWindIntX, windAttributes.windIntX);
                _propertyBlock.SetFloat(ShaderWindIntY,windAttributes.windIntY);
                _propertyBlock.SetFloat(ShaderWindSpeedX, windAttributes.windSpdX);
                _propertyBlock.SetFloat(ShaderWindSpeedY,windAttributes.windSpdY);
                _propertyBlock.SetFloat(ShaderWindScale, windAttributes.windScale);
                
                _propertyBlock.SetFloat(ShaderWindMaxDeformation, windAttributes.windMaxDeformation);
                
                _propertyBlock.SetInt(ShaderMask, (int)windAttributes.mask);
                _propertyBlock.SetInt(ShaderMaskType, (int)windAttributes.maskType);
                _propertyBlock.SetFloat(ShaderGradientSize, windAttributes.gradientSize);
                _propertyBlock.SetFloat(ShaderMaskPower, windAttributes.maskPower);
                _propertyBlock.SetInt(ShaderMaskInvertX, (int)windAttributes.invertX);
                _propertyBlock.SetInt(ShaderMaskInvertY, (int)windAttributes.invertY);
                _propertyBlock.SetVector(ShaderMaskOffset, windAttributes.maskOffset);

                break;
            
            case MaterialMode.Deform:
                // Deform and Particle write the same _Deformation, _NoiseMode, _NoiseSize,
                // _NoiseDefInt and _NoiseSpeed IDs, so both modes drive the same shader inputs.
                _propertyBlock.SetInt(ShaderDeformation, (int)deformAttributes.deformation);
                _propertyBlock.SetInt(ShaderNoiseMode, (int)deformAttributes.deformationMode);
                _propertyBlock.SetFloat(ShaderNoiseSize, deformAttributes.deformationSize);
                _propertyBlock.SetFloat(ShaderNoiseDefInt, deformAttributes.deformationIntensity);
                _propertyBlock.SetFloat(ShaderNoiseSpeed, deformAttributes.deformationSpeed);
                _propertyBlock.SetInt(ShaderVertexLev, (int)deformAttributes.vertexLevitation);
                _propertyBlock.SetFloat(ShaderSpeedY,deformAttributes.vertexSpeedY);
                _propertyBlock.SetFloat(ShaderSpeedX,deformAttributes.vertexSpeedX);
                _propertyBlock.SetFloat(ShaderIntY, deformAttributes.vertexIntY);
                _propertyBlock.SetFloat(ShaderIntX, deformAttributes.vertexIntX);
                _propertyBlock.SetFloat(ShaderSpeedRot, deformAttributes.speedRot);
                _propertyBlock.SetFloat(ShaderRotAmplitude, deformAttributes.rotAmplitude);
                _propertyBlock.SetVector(ShaderRotPivot, deformAttributes.rotPivot);
                
                break;
            
            case MaterialMode.Mesh:
                _propertyBlock.SetFloat(ShaderGradientPos, meshAttributes.gradientPos);
                _propertyBlock.SetFloat(ShaderGradientSharp, meshAttributes.gradientSharp);
                _propertyBlock.SetInt(ShaderVertexLevitation, (int)meshAttributes.vertexLevitation);
                _propertyBlock.SetFloat(ShaderVertexSpdX, meshAttributes.levSpeedX);
                _propertyBlock.SetFloat(ShaderVertexSpdY,meshAttributes.levSpeedY);
                _propertyBlock.SetFloat(ShaderVertexDist,meshAttributes.levDistance);
                
                _propertyBlock.SetInt(ShaderObjectSphereShine, (int)meshAttributes.sphereShine);
                _propertyBlock.SetInt(ShaderPositionMode, (int)meshAttributes.posMode);
                // Without a tracking transform, the sphere mask centre is the world origin plus
                // maskOffset. With one, it is that transform's position plus the offset; for
                // example, (2,0,5) + (0,1,0) gives (2,1,5). The position is read once per apply,
                // so the centre does not follow a moving transform until the next apply.
                if (meshAttributes.sphereMaskPos == null)
                {
                    _propertyBlock.SetVector(ShaderSphereMaskCenterPos, Vector3.zero + meshAttributes.maskOffset);
                }
                else
                {
                    _propertyBlock.SetVector(ShaderSphereMaskCenterPos, meshAttributes.sphereMaskPos.position + meshAttributes.maskOffset);
                }
                _propertyBlock.SetFloat(ShaderSphereMaskSize,meshAttributes.sphereMaskSize);
                _propertyBlock.SetFloat(ShaderSphereMaskSharp,meshAttributes.sphereMaskSharp);
                _propertyBlock.SetColor(ShaderSphereMaskColor,meshAttributes.sphereMaskColor);
                // The texture is sent only when the override flag is on. Otherwise _MainTex keeps
                // whatever the loaded block or the material provides.
                if (meshAttributes.meshTextureOverride)
                {
                    _propertyBlock.SetTexture(ShaderMainTex, meshAttributes.meshTexture);
                }
                
                break;
            
            case MaterialMode.Particle:
                
                // Base and trail textures are sent together behind one flag; SetMaterial has
                // already swapped empty ones for defaultTexture.
                if (particleAttributes.particleTextureOverride)
                {
                    _propertyBlock.SetTexture(ShaderMainTex, particleAttributes.baseTexture);
                    _propertyBlock.SetTexture(ShaderTrailTex, particleAttributes.trailTexture);
                }
                _propertyBlock.SetInt(ShaderRedMaskColor, particleAttributes.redMaskColor);
                _propertyBlock.SetInt(ShaderDeformation, (int)particleAttributes.deformation);
                _propertyBlock.SetInt(ShaderNoiseMode, (int)particleAttributes.deformationMode);
                _propertyBlock.SetFloat(ShaderNoiseSize, particleAttributes.deformationSize);
                _propertyBlock.SetFloat(ShaderNoiseDefInt, particleAttributes.deformationIntensity);
                _propertyBlock.SetFloat(ShaderNoiseSpeed, particleAttributes.deformationSpeed);
                
                _propertyBlock.SetInt(ShaderTeleportWithKing, (int)particleAttributes.teleportWithKing);
                break;
            case MaterialMode.Weapon:
                
                // Weapon mode adds only the teleport colour on top of the reduced base set written
                // by ApplyBasePropertyBlock.
                _propertyBlock.SetColor(ShaderWeaponTeleportColor, weaponAttributes.teleportColor);
                
                break;
            
            case MaterialMode.SimpleEnemy:

                // SimpleEnemy mode sends the freeze intensity, the flicker colour and its HDR
                // factor.
                _propertyBlock.SetFloat(ShaderFrozenIntensity, simpleEnemyAttributes.frozenIntensity);
                _propertyBlock.SetColor(ShaderFlickColor, simpleEnemyAttributes.flickColor);
                _propertyBlock.SetFloat(ShaderFlickHDR, simpleEnemyAttributes.flickHDR);
                
                break;
        }
        // When a renderer exists, the decal null returns above are the only paths that skip this
        // assignment.
        _renderer.SetPropertyBlock(_propertyBlock);
    }

    /// <summary>
    /// Inspector button that reapplies the material and block on every loaded instance.
    /// FindObjectsOfType returns only components on active objects by default, so disabled objects
    /// are left out.
    /// </summary>
    [NaughtyAttributes.Button("\n Apply ALL Parameters \n")]
    private void ApplyParametersToAll()
    {
        var renderers = FindObjectsOfType<RogueMaterialParameters>();

        foreach (var t in renderers)
        {
            t.GetMaterials();
            t.ApplyMaterialParameters();
        }
    }

    private void GetMaterials()
    {
    }
    
    
    /// <summary>
    /// Maps value from the range fromMin..toMin onto fromMax..toMax, so the parameters run source
    /// start, source end, target start, target end. For example, Remap(5, 0, 10, 100, 200) = 5/10 *
    /// 100 + 100 = 150. Equal source bounds divide by zero and give infinity or NaN.
    /// </summary>
    private static float Remap(float value, float fromMin, float toMin, float fromMax, float toMax) {
        return (value - fromMin) / (toMin - fromMin) * (toMax - fromMax) + fromMax;
    }
    /// <summary>
    /// Subtracts min and divides by max: Remap01(3, 1, 4) = (3 - 1) / 4 = 0.5. A max of 0 gives
    /// infinity or NaN.
    /// </summary>
    private static float Remap01(float value, float min, float max) {
        return (value - min) / (max);
    }
    
}


/// <summary>
/// Serializable, so Unity stores it inline in the component. Range and Min limit values only in the
/// inspector, so code that assigns these fields directly can go outside them.
/// </summary>
[System.Serializable]
internal class MainAttributes
{
    /// <summary>
    /// Sent as _Hue; the inspector keeps it within 0..1.
    /// </summary>
    [Range(0,1)][Space(10)]public float hue;
    [Min(0f)] public float saturation = 1f;
    public float hdr = 1f;
    public Color extraTintColor = Color.white;
    /// <summary>
    /// With this On, fogColor becomes the fog target and its alpha the blend amount, and depth fog
    /// is skipped; otherwise depth fog comes from MaterialManager. In either case fogColor is also
    /// sent as _FogColorBack for every mode except Weapon.
    /// </summary>
    public MaterialStatus overrideFogColor;
    public Color fogColor;
    [Space(10)][Min(0f)]public float causticScale = 1f;
    public float causticSpd;
    public Color causticColor;
    /// <summary>
    /// Defaults to 0.5 and is sent as _clipThreshold; weapons never send it.
    /// </summary>
    [Space(10)][Range(0,1)]public float clipThreshold = 0.5f;
    public MaterialStatus selectable;
    public bool vertexDepth;
    /// <summary>
    /// True by default, so each instance gets a fresh random _RandomSeed on every apply.
    /// </summary>
    public bool randomizeSeed = true;
}
