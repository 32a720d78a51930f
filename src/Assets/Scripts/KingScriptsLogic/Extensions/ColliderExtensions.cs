/*
 * Computes the four corners of a 2D box as world points for a caller-supplied array of at least
 * four entries.
 */
using UnityEngine;

public static class ColliderExtensions
{
    public static void GetBoxCollider2DCorners(this BoxCollider2D box, Vector2[] corners)
    {
        var halfSize = box.size * 0.5f;
        // The matrix places the box at its world bounds centre with the transform's local rotation
        // and scale. With size (2, 1), no rotation, scale 1 and centre (5, 0), the corners are (4,
        // 0.5), (4, -0.5), (6, -0.5), (6, 0.5).
        var tr = Matrix4x4.TRS(box.bounds.center, box.transform.localRotation, box.transform.localScale);

        // Corners are written top-left, bottom-left, bottom-right, top-right in the box's own
        // axes.
        corners[0] = tr.MultiplyPoint3x4(new Vector3(-halfSize.x, halfSize.y));
        corners[1] = tr.MultiplyPoint3x4(new Vector3(-halfSize.x, -halfSize.y));
        corners[2] = tr.MultiplyPoint3x4(new Vector3(halfSize.x, -halfSize.y));
        corners[3] = tr.MultiplyPoint3x4(new Vector3(halfSize.x, halfSize.y));
    }

    public static void GetCorners(this Bounds bounds, Transform boundsTransform, Vector2[] corners)
    {
        var halfSize = bounds.size * 0.5f;
        var tr = Matrix4x4.TRS(bounds.center, boundsTransform.localRotation, boundsTransform.localScale);

        corners[0] = tr.MultiplyPoint3x4(new Vector3(-halfSize.x, halfSize.y));
        corners[1] = tr.MultiplyPoint3x4(new Vector3(-halfSize.x, -halfSize.y));
        corners[2] = tr.MultiplyPoint3x4(new Vector3(halfSize.x, -halfSize.y));
        corners[3] = tr.MultiplyPoint3x4(new Vector3(halfSize.x, halfSize.y));
    }
}
