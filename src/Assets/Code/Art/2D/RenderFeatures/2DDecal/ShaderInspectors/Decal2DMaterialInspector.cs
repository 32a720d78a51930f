/*
 * Serializable setting groups, one class per kind of 2D material (decal pair, scrolling, wind,
 * deformation, mesh, particle, weapon, simple enemy). Each holds plain public fields that Unity
 * shows in the inspector and saves with whatever component serializes them. The Range, Min and
 * Space attributes only shape and clamp inspector editing, so values set from code are not clamped
 * by them. Field initializers supply the defaults for new instances: scales start at 1, and
 * offsets, speeds and intensities start at 0.
 */
using NaughtyAttributes;
using UnityEngine;

[System.Serializable]
internal class DecalAttributes
{
    public Texture2D decal1;
    public MaterialPosition decal1UVs;
    public MaterialDecalMode decal1Mode;
    public Color decal1Color;
    public float decal1PosX=0;
    public float decal1PosY=0;
    /// <summary>
    /// Inspector slider limited to 0–360, so the rotation is edited as degrees over one full turn.
    /// </summary>
    [Range(0f, 360f)] public float decal1Rot=0;
    [Min(0)] public float decal1ScaleX=1;
    [Min(0)] public float decal1ScaleY=1;
    /// <summary>
    /// Adds a 10-pixel gap in the inspector before the second decal's fields.
    /// </summary>
    [Space(10)]
    public Texture2D decal2;
    public MaterialPosition decal2UVs;
    public MaterialDecalMode decal2Mode;
    public Color decal2Color;
    public float decal2PosX=0;
    public float decal2PosY=0;
    [Range(0f, 360f)] public float decal2Rot=0;
    [Min(0)] public float decal2ScaleX=1;
    [Min(0)] public float decal2ScaleY=1;
    /// <summary>
    /// One depth-write flag for the whole class, shared by both decal slots rather than kept per
    /// decal.
    /// </summary>
    public bool writeDepth=false;
}

[System.Serializable]
internal class ScrollAttributes
{
    public float scrollSpdX=0;
    public float scrollSpdY=0;
    public float rotationSpeed=0;
}

[System.Serializable]
internal class WindAttributes
{
    /// <summary>
    /// Wind intensities are slider-limited to 0–1 per axis in the inspector.
    /// </summary>
    [Range(0f, 1f)] public float windIntX=0;
    [Range(0f, 1f)] public float windIntY=0;
    public float windSpdX = 0;
    public float windSpdY = 0;
    [Min(0)] public float windScale = 0;
    public float windMaxDeformation;
    public MaterialWindMask mask;
    public MaterialType maskType;
    public float gradientSize=0;
    [Range(0f, 10f)] public float maskPower=0;
    /// <summary>
    /// Assigning the literal 0 converts to the enum's zero value, whatever that member is named.
    /// </summary>
    public MaterialStatus invertX=0;
    public MaterialStatus invertY=0;
    public Vector2 maskOffset=new Vector2(0,0);
}

[System.Serializable]
internal class DeformAttributes
{
    public MaterialStatus deformation;
    public MaterialPosition deformationMode;
    public float deformationIntensity=0;
    public float deformationSpeed=0;
    public float deformationSize=1;
    [Space(10)]
    public MaterialStatus vertexLevitation;
    public float vertexSpeedY=0;
    public float vertexSpeedX=0;
    public float vertexIntY=0;
    public float vertexIntX=0;
    public float speedRot=0;
    public float rotAmplitude=0;
    public Vector2 rotPivot=new Vector2(0,0);
}

[System.Serializable]
internal class MeshAttributes
{
    public bool meshTextureOverride;
    public Texture2D meshTexture;

    public float gradientSharp=1;
    public float gradientPos=0;

    [Space(10)]
    public MaterialStatus vertexLevitation;
    public float levSpeedX=0;
    public float levSpeedY=0;
    public float levDistance=0;

    [Space(10)]
    public MaterialStatus sphereShine;

    public float sphereMaskSharp=1;
    public PositionMode posMode;
    public Vector3 maskOffset=new Vector3(0,0,0);
    public Transform sphereMaskPos;
    public float sphereMaskSize=0;
    public Color sphereMaskColor;
}

[System.Serializable]
internal class ParticleAttributes
{
    public bool particleTextureOverride;
    public Texture2D baseTexture;
    public Texture2D trailTexture;
    public int redMaskColor;
    public BlendMode blendMode;
    public MaterialStatus deformation;
    public MaterialPosition deformationMode;
    public float deformationIntensity=0;
    public float deformationSpeed=0;
    public float deformationSize=1;
    public MaterialStatus teleportWithKing;
}

[System.Serializable]
internal class WeaponAttributes
{
    public Color teleportColor = Color.white;
}

[System.Serializable]
internal class SimpleEnemyAttributes
{
    public Color flickColor=new Color(1, 1, 1, 1);
    public float flickHDR=1f;
    public float frozenIntensity=0;
}
