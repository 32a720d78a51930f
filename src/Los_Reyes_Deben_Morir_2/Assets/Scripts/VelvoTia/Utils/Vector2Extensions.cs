/*
 * Angle helpers, plus random picks from a (min, max) pair stored in a Vector2.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public static class Vector2Extensions
{
    public static Vector2 Mirror(this Vector2 vector, float mirrorAngle)
    {
        var angle = Vector2.SignedAngle(Vector2.right, vector);
        // Reflects across the line at mirrorAngle degrees by rotating through twice the angular
        // gap: (1, 0) with mirrorAngle 45 turns 90° to (0, 1).
        return Quaternion.AngleAxis((mirrorAngle - angle) * 2f, Vector3.forward) * vector;
    }

    public static Vector2 Mirror(this Vector2 vector, Vector2 mirrorVector)
    {
        var angle = Vector2.SignedAngle(Vector2.right, mirrorVector);

        return Mirror(vector, angle);
    }

    public static float Angle360(this Vector2 vector, Vector2 otherVector)
    {
        var angle = Vector2.SignedAngle(vector, otherVector);

        // SignedAngle gives -180 to 180; shifting negatives gives 0 to 360, so -90 becomes 270.
        if (angle < 0) angle += 360;

        return angle;
    }

    /// <summary>
    /// x => Min value, y => Max value
    /// </summary>
    public static float RandomValue(this Vector2 vector)
    {
        return Random.Range(vector.x, vector.y);
    }

    /// <summary>
    /// x => Min value, y => Max value
    /// </summary>
    public static int RandomRoundedInt(this Vector2 vector)
    {
        // The int overload's max is exclusive, so +1 includes the rounded y: (1.4, 3.6) yields 1
        // to 4.
        return Random.Range(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y) + 1);
    }
}
