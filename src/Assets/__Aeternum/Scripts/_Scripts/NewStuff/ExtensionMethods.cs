using UnityEngine;

public static class ExtensionMethods
{
    /// <summary>
    /// Returns the vector turned counterclockwise by the given degrees.
    /// </summary>
    public static Vector2 Rotate(this Vector2 vector, float degrees)
    {
        var sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
        var cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
        return new Vector2(cos * vector.x - sin * vector.y, sin * vector.x + cos * vector.y);
    }
}
