// Stand-in for Unity's UnityEngine.Sprite: a rectangle of a texture with its pivot and pixels per unit.
using System;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;
        [SerializeField] float m_PixelsPerUnit = 100f;

        // A blank placeholder, as a scene would hold it: a 100x100 white texture, pivot in the centre.
        internal Sprite()
        {
            m_Texture = new Texture2D(100, 100);
            m_Rect = new Rect(0f, 0f, 100f, 100f);
            m_Pivot = new Vector2(50f, 50f);
        }

        Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            m_Texture = texture;
            m_Rect = rect;
            m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            m_PixelsPerUnit = pixelsPerUnit;
        }

        // The pivot is given as a fraction of the rectangle, as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite(texture, rect, pivot, pixelsPerUnit) { name = texture != null ? texture.name : "" };

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;

        public Bounds bounds
        {
            get
            {
                Vector2 size = m_Rect.size / m_PixelsPerUnit;
                Vector2 center = (m_Rect.size * 0.5f - m_Pivot) / m_PixelsPerUnit;
                return new Bounds(center, size);
            }
        }

        // The sprite's outline as a quad, in local units around the pivot.
        public Vector2[] vertices
        {
            get
            {
                // This always gives the four corners of the bounds. Unity gives the sprite mesh's
                // vertices, often more than four for a tight mesh.
                Bounds b = bounds;
                return new[] { new Vector2(b.min.x, b.min.y), new Vector2(b.min.x, b.max.y), new Vector2(b.max.x, b.max.y), new Vector2(b.max.x, b.min.y) };
            }
        }
    }
}
