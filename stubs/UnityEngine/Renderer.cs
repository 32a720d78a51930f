// Stand-in for Unity's renderers (Renderer, SpriteRenderer, MeshRenderer, LineRenderer), MeshFilter and Mesh:
// they hold their materials, property blocks, sprites and colors so they can be read back. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] int m_SortingOrder;
        [NonSerialized] bool[] m_Instanced = new bool[0];
        [NonSerialized] MaterialPropertyBlock m_Block;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        // A renderer is seen when it is on, active, and its bounds meet the view of an enabled camera.
        public bool isVisible => m_Enabled && m_GameObject.activeInHierarchy && Camera.allCameras.Any(c => c.Sees(bounds));

        [NonSerialized] Bounds? m_BoundsOverride;

        // Bounds set by a script stand until reset, as Unity's do.
        public Bounds bounds { get => m_BoundsOverride ?? ComputeBounds(); set => m_BoundsOverride = value; }
        internal virtual Bounds ComputeBounds() => new Bounds(transform.position, Vector3.zero);

        // The material a new renderer of this kind has, as the editor would give it.
        internal virtual Material DefaultMaterial() => null;

        public Material sharedMaterial
        {
            get { EnsureDefault(); return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) { m_Materials = new Material[1]; m_Instanced = new bool[1]; }
                m_Materials[0] = value;
                if (m_Instanced.Length > 0) m_Instanced[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { EnsureDefault(); return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_Instanced = new bool[m_Materials.Length]; }
        }

        // Reading material gives this renderer its own copy of the shared material once, as Unity does.
        public Material material
        {
            get { EnsureDefault(); return m_Materials.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; if (m_Instanced.Length > 0) m_Instanced[0] = true; }
        }

        public Material[] materials
        {
            get { EnsureDefault(); for (int i = 0; i < m_Materials.Length; i++) Instance(i); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = true; }
        }

        void EnsureDefault()
        {
            if (m_Materials.Length == 0)
            {
                var d = DefaultMaterial();
                if (d != null) { m_Materials = new[] { d }; m_Instanced = new bool[1]; }
            }
            if (m_Instanced.Length != m_Materials.Length) Array.Resize(ref m_Instanced, m_Materials.Length);
        }

        Material Instance(int i)
        {
            if (!m_Instanced[i] && m_Materials[i] != null)
            {
                m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                m_Instanced[i] = true;
            }
            return m_Materials[i];
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null || properties.isEmpty) { m_Block = null; return; }
            m_Block ??= new MaterialPropertyBlock();
            m_Block.m_Values.CopyFrom(properties.m_Values);
        }

        /// <summary>
        /// The material index is ignored in this stub, so the renderer holds a single block for all
        /// its materials; Unity keeps a separate block for each material index.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (m_Block != null) dest.m_Values.CopyFrom(m_Block.m_Values);
            else dest.Clear();
        }

        /// <summary>
        /// The index is ignored here as well, so this returns the renderer's one shared block;
        /// Unity returns the block set for that material index.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) => GetPropertyBlock(dest);

        // The world box of a local box under this renderer's transform.
        internal Bounds WorldBounds(Bounds local)
        {
            var t = transform;
            Vector3 min = local.min, max = local.max;
            var b = new Bounds(t.TransformPoint(min), Vector3.zero);
            b.Encapsulate(t.TransformPoint(new Vector3(min.x, max.y, min.z)));
            b.Encapsulate(t.TransformPoint(new Vector3(max.x, min.y, min.z)));
            b.Encapsulate(t.TransformPoint(new Vector3(max.x, max.y, max.z)));
            b.Encapsulate(t.TransformPoint(new Vector3(min.x, min.y, max.z)));
            b.Encapsulate(t.TransformPoint(new Vector3(max.x, max.y, min.z)));
            return b;
        }
    }

    public class SpriteRenderer : Renderer
    {
        static Material defaultMaterial;

        static SpriteRenderer()
        {
            EngineLoop.ResetHooks.Add(() => defaultMaterial = null);
        }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX;
        [SerializeField] bool m_FlipY;
        [SerializeField] SpriteDrawMode m_DrawMode;
        [SerializeField] Vector2 m_Size = Vector2.one;

        internal override Material DefaultMaterial() =>
            defaultMaterial ??= new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default", color = Color.white };

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                if (value != null && m_DrawMode == SpriteDrawMode.Simple) m_Size = value.bounds.size;
            }
        }

        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
        public bool flipY { get => m_FlipY; set => m_FlipY = value; }
        public SpriteDrawMode drawMode { get => m_DrawMode; set => m_DrawMode = value; }
        public Vector2 size { get => m_Size; set => m_Size = value; }

        internal override Bounds ComputeBounds()
        {
            if (m_Sprite == null) return new Bounds(transform.position, Vector3.zero);
            Bounds local = m_Sprite.bounds;
            if (m_DrawMode != SpriteDrawMode.Simple) local = new Bounds(Vector3.zero, m_Size);
            if (m_FlipX) local.center = new Vector3(-local.center.x, local.center.y, 0f);
            if (m_FlipY) local.center = new Vector3(local.center.x, -local.center.y, 0f);
            return WorldBounds(local);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds ComputeBounds()
        {
            var filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? WorldBounds(filter.sharedMesh.bounds) : base.ComputeBounds();
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public Mesh mesh { get => m_Mesh ??= new Mesh(); set => m_Mesh = value; }
    }

    public sealed class Mesh : Object
    {
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] Vector2[] m_Uv = new Vector2[0];
        [SerializeField] int[] m_Triangles = new int[0];
        [SerializeField] Color[] m_Colors = new Color[0];
        [SerializeField] Bounds m_Bounds;

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        public int[] triangles { get => (int[])m_Triangles.Clone(); set => m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[2];

        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
    }
}
