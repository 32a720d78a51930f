/*
 * Draws an arbitrary 2D mesh as a UI graphic that can be masked, stretched to the RectTransform.
 * Awake measures the mesh's bounds once to get a scale factor. OnPopulateMesh then scales each
 * vertex by the rect size times that factor, and uses the mesh's UVs when it has them or else UVs
 * derived from those bounds. The graphic colour is pushed into the material's _ImageColor property
 * on Awake and on every rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasRenderer))]
public class CustomMeshImage : MaskableGraphic
{
	[Tooltip("2D mesh on the XY plane, with UVs, scaled to fit a unit square.")]
	public Mesh mesh;
	public float zThickness;
    
    [SerializeField]
    private Texture _texture;
    
    public Texture texture
    {
        get => _texture;
        
        set
        {
            // Assigning the same texture again skips the dirtying and the rebuild it triggers.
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
            // With no texture assigned, the built-in white texture is used, so the mesh still
            // renders in its tint colour.
            return _texture == null ? s_WhiteTexture : _texture;
		}
    }

    private float scaleFactor = 1;
    private Vector3 vertMax, vertMin;
    
    private static readonly int ImageColor = Shader.PropertyToID("_ImageColor");
    private bool scaleAdjust = true;
    public bool autoUpdateMesh = true;

    protected override void Awake()
    {
        base.Awake();

        material.SetColor(ImageColor, color);
        
        if( scaleAdjust )
        {
            // scaleAdjust starts true, so bounds and scale are computed here. Later rebuilds reuse
            // these values even if the mesh changes.
            CalcMeshScaleFactor();
        }

        SetVerticesDirty();
        SetMaterialDirty();
    }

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
            // The larger of the X and Y extents maps to 1. For example, a mesh spanning 2 units in
            // X and 1 in Y gets 0.5, so its width fills the rect.
            scaleFactor = 1 / vertRangeMax;
        }
        else
        {
            scaleFactor = 1;
        }
    }

    private Vector2 CalculateRectUV( Vector3 vPos )
    {
        // Relies on vertMin and vertMax from CalcMeshScaleFactor: a vertex at the minimum corner
        // gets (0,0) and one at the maximum corner gets (1,1).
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
            // Vertices beyond the mesh's colour array default to white. They are added in mesh
            // order, so the triangle indices below still refer to the right vertices.
            vh.AddVert( Vector3.Scale( mesh.vertices[i],  meshScale ), i < meshColors.Length ? meshColors[i] : Color.white, hasUVs ? mesh.uv[i] : CalculateRectUV( mesh.vertices[i] ) );
        }

        // The triangle list is read in groups of three indices.
        for( var j = 0; j < mesh.triangles.Length; j += 3 )
        {
            vh.AddTriangle(mesh.triangles[j + 0], mesh.triangles[j + 1], mesh.triangles[j + 2]);
        }
        
        material.SetColor(ImageColor, color);
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        // With autoUpdateMesh off, resizing the rect does not rebuild the mesh until UpdateMesh is
        // called.
        if(!autoUpdateMesh)
        {
            return;
        }
        
        SetVerticesDirty();
        SetMaterialDirty();
    }

    public void UpdateMesh()
    {
        SetVerticesDirty();
        SetMaterialDirty();
    }
}
