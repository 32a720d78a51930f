// Stand-in for Unity's UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, Text, VertexHelper): nothing is drawn;
// they hold the colour, material, sprite, fill and text set on them so that they can be read back.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly List<Graphic> s_Dirty = new List<Graphic>();
        static Material s_DefaultUI;
        static Texture2D s_White;

        static Graphic()
        {
            EngineLoop.ResetHooks.Add(() => { s_Dirty.Clear(); s_DefaultUI = null; s_White = null; });
            EngineLoop.AfterLateUpdate.Add(RebuildDirty);
        }

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;

        protected static Texture2D s_WhiteTexture => s_White ??= new Texture2D(4, 4) { name = "UnityWhite" };

        public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }

        // With no material of its own a graphic shows (and shares) the default UI material, as in Unity.
        public virtual Material defaultMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default"));
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Texture mainTexture => s_WhiteTexture;

        public RectTransform rectTransform => transform as RectTransform;

        // The nearest canvas above the graphic.
        public Canvas canvas => GetComponentInParent<Canvas>(true);

        // The vertices the graphic's OnPopulateMesh gave at its last rebuild (nothing is drawn with them).
        internal VertexHelper m_Vertices;

        protected override void OnEnable()
        {
            base.OnEnable();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        // A graphic whose vertices changed is rebuilt once at the end of the frame, as the canvas would.
        public virtual void SetVerticesDirty()
        {
            if (!s_Dirty.Contains(this)) s_Dirty.Add(this);
        }

        // Materials are not rendered: nothing to rebuild for them.
        public virtual void SetMaterialDirty() { }

        static void RebuildDirty()
        {
            var dirty = s_Dirty.ToArray();
            s_Dirty.Clear();
            foreach (var g in dirty)
            {
                if (g == null || !g.IsActive()) continue;
                var vh = new VertexHelper();
                try
                {
                    g.OnPopulateMesh(vh);
                    g.m_Vertices = vh;
                }
                catch (Exception e)
                {
                    Debug.LogException(e, g);
                }
            }
        }

        // By default a graphic is a quad over its rectangle in its colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (rectTransform == null) return;
            Rect r = rectTransform.rect;
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_UseSpriteMesh;
        Sprite m_OverrideSprite;

        public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetVerticesDirty(); } }

        // What is shown: the override sprite when one is set, else the sprite.
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set { m_OverrideSprite = value; SetVerticesDirty(); } }

        public Type type { get => m_Type; set => m_Type = value; }
        public FillMethod fillMethod { get => m_FillMethod; set => m_FillMethod = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool useSpriteMesh { get => m_UseSpriteMesh; set => m_UseSpriteMesh = value; }

        public override Texture mainTexture => overrideSprite != null && overrideSprite.texture != null ? overrideSprite.texture : s_WhiteTexture;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";

        public virtual string text { get => m_Text; set { m_Text = value ?? ""; SetVerticesDirty(); } }
    }

    // The vertices and triangles a graphic's OnPopulateMesh gives.
    public class VertexHelper
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        readonly List<Color32> m_Colors = new List<Color32>();
        readonly List<Vector2> m_Uvs = new List<Vector2>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Positions.Count;
        public int currentIndexCount => m_Indices.Count;

        public void Clear()
        {
            m_Positions.Clear();
            m_Colors.Clear();
            m_Uvs.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            m_Positions.Add(position);
            m_Colors.Add(color);
            m_Uvs.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }
    }
}
