// Stand-in for Unity's 2D SpriteShape package (UnityEngine.U2D) and the UnityEngine.U2D.Animation namespace: the shape asset,
// its controller's settings and its renderer, which holds its color, materials and property block like any renderer.
using Unity.Jobs;

namespace UnityEngine.U2D
{
    public class SpriteShape : ScriptableObject
    {
    }

    public class SpriteShapeController : MonoBehaviour
    {
        [SerializeField] SpriteShape m_SpriteShape;
        [SerializeField] float m_FillPixelPerUnit = 100f;

        public SpriteShape spriteShape { get => m_SpriteShape; set => m_SpriteShape = value; }
        public float fillPixelsPerUnit { get => m_FillPixelPerUnit; set => m_FillPixelPerUnit = value; }

        // No mesh is made (nothing is drawn): the bake is complete at once.
        public JobHandle BakeMesh() => default;

        // The shape has no spline here, so the collider keeps the shape the scene gave it.
        public void BakeCollider() { }
    }

    public class SpriteShapeRenderer : Renderer
    {
        [SerializeField] Color m_Color = Color.white;

        public Color color { get => m_Color; set => m_Color = value; }
    }
}

namespace UnityEngine.U2D.Animation
{
    // The game's files name this namespace in a using line and take nothing from it.
    internal static class NamespaceMarker { }
}
