/*
 * Renders a UI mesh like the plain custom mesh image, but drives a per-instance material with a
 * boss sprite and a random seed. Init clones the shared material and measures the mesh.
 * SetMaterialParameters then writes the colour, the sprite texture, the sprite's UV rectangle and
 * a random seed into that clone. OnPopulateMesh builds the scaled vertices and reapplies these
 * parameters on each rebuild. OnDestroy releases the clone only if Init created it.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

public class CustomMeshImageBossRush : MaskableGraphic
{
	[Tooltip("2D mesh on the XY plane, with UVs, scaled to fit a unit square.")]
	public Mesh mesh;
	public float zThickness;
    
    [SerializeField]
    private Texture _texture;
    
    [SerializeField]
    private Sprite bossSprite;

    [SerializeField]
    private Vector2 randomRange = new(-5f, 5f);
    
    private bool _changed;
    
    public Texture texture
    {
        get => _texture;
        
        set
        {
            if (_texture == value)
            {
                return;
            }

            _texture = value;
            SetVerticesDirty();
            SetMaterialDirty();
        }
    }
    
    public override Texture mainTexture
    {
        get
        {
            return _texture == null ? s_WhiteTexture : _texture;
        }
    }

    private float scaleFactor = 1;
    private Vector3 vertMax, vertMin;
    
    private static readonly int ImageColor = Shader.PropertyToID("_ImageColor");
    private static readonly int BossPic = Shader.PropertyToID("_BossPic");
    private static readonly int SpriteRect = Shader.PropertyToID("_SpriteRect");
    private static readonly int RandomSeed = Shader.PropertyToID("_RandomSeed");
    
    private readonly bool scaleAdjust = true;
    public bool autoUpdateMesh = true;
    
    [SerializeField]
    private bool autoSetMaterial;

    protected override void Awake()
    {
        // The material is cloned automatically only in play mode and only when autoSetMaterial is
        // set. Otherwise a caller must invoke Init, which also supplies the bounds that derived
        // UVs rely on.
        if(!autoSetMaterial || !Application.isPlaying)
        {
            return;
        }
        
        Init();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // _changed is set only by Init, so a shared material that was never cloned is left alone.
        if(!_changed)
        {
            return;
        }

        Destroy(material);
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        if(!autoUpdateMesh)
        {
            return;
        }
        // Unlike the plain version, a resize here also recomputes the bounds and scale factor.
        if( scaleAdjust )
        {
            CalcMeshScaleFactor();
        }
        
        SetVerticesDirty();
        SetMaterialDirty();
    }

    public void Init(Sprite sprite)
    {
        // The sprite is stored before Init because SetMaterialParameters reads bossSprite without
        // a null check.
        bossSprite = sprite;
        
        Init();
    }

    public void Init()
    {
        // The copy keeps the shader and values, so changes made through it no longer affect other
        // users of the same material.
        material = new Material(material)
        {
            name = material.name + " (Instance)"
        };
        _changed = true;
        
        if( scaleAdjust )
        {
            CalcMeshScaleFactor();
        }
        
        SetVerticesDirty();
        SetMaterialDirty();
        SetMaterialParameters();
    }

    /// <summary>
    /// NaughtyAttributes' Button exposes this method as an inspector button.
    /// </summary>
    [Button]
    private void SetMaterialParameters()
    {
        material.SetColor(ImageColor, color);
        material.SetTexture(BossPic, bossSprite.texture);
        // The vector holds the sprite UV rectangle's x divided by its width, its y divided by its
        // height, then its width and height.
        material.SetVector(SpriteRect, new Vector4(bossSprite.GetUVs().x / bossSprite.GetUVs().width, bossSprite.GetUVs().y / bossSprite.GetUVs().height, bossSprite.GetUVs().width, bossSprite.GetUVs().height));
        // A new seed in randomRange, for example between -5 and 5, is drawn on every call,
        // including each mesh rebuild.
        material.SetFloat(RandomSeed, Random.Range(randomRange.x, randomRange.y));
    }
    
    [Button]
    private void CalcMeshScaleFactor()
    {
        vertMax = new Vector3( float.MinValue, float.MinValue, float.MinValue );
        vertMin = new Vector3( float.MaxValue, float.MaxValue, float.MaxValue );

        foreach ( Vector3 vert in mesh.vertices )
        {
            vertMax = Vector3.Max( vertMax, vert );
            vertMin = Vector3.Min( vertMin, vert );
        }

        var vertRangeX = Mathf.Abs( vertMax.x - vertMin.x );
        var vertRangeY = Mathf.Abs( vertMax.y - vertMin.y );
        var vertRangeMax = Mathf.Max( vertRangeX, vertRangeY );
        
        if( vertRangeMax != 0 )
        {
            scaleFactor = 1 / vertRangeMax;
        }
        else
        {
            scaleFactor = 1;
        }
    }

    private Vector2 CalculateRectUV( Vector3 vPos )
    {
        return new Vector2( Map( vPos.x, vertMin.x, vertMax.x, 0, 1 ), Map( vPos.y, vertMin.y, vertMax.y, 0, 1 ) );
    }

    private float Map(float x, float aMin, float aMax, float bMin, float bMax)
    {
        return ((x - aMin) * (bMax - bMin) / (aMax - aMin)) + bMin;
    }
    
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        if( mesh == null )
        {
            return;
        }

        var hasUVs = mesh.uv != null && mesh.uv.Length > 0;
        
        var meshScale = new Vector3(rectTransform.rect.width, rectTransform.rect.height, zThickness);
        meshScale *= scaleFactor;
        var meshColors = mesh.colors;

        for( var i = 0; i < mesh.vertices.Length; i++ )
        {
            // Vertices without a matching colour default to white, and derived UVs are used when
            // the mesh has none.
            vh.AddVert( Vector3.Scale( mesh.vertices[i],  meshScale ), meshColors.Length > i ? meshColors[i] : Color.white, hasUVs ? mesh.uv[i] : CalculateRectUV( mesh.vertices[i] ) );
        }

        for( var j = 0; j < mesh.triangles.Length; j += 3 )
        {
            vh.AddTriangle(mesh.triangles[j + 0], mesh.triangles[j + 1], mesh.triangles[j + 2]);
        }
        
        SetMaterialParameters();
    }

    public void UpdateMeshBossRush()
    {
        SetVerticesDirty();
        SetMaterialDirty();
    }
}
