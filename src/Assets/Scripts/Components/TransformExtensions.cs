/*
 * Transform helpers that turn Bounds between local and world space and build hierarchy path
 * strings.
 */
using UnityEngine;

public static class TransformExtensions
{
  /// <summary>
  /// Returns the axis-aligned box that encloses the local box after transformation. Each local
  /// extent axis is transformed, and the absolute components are summed per world axis. Example:
  /// with a 90° z rotation, extents (2,1,0) give axisX (0,2,0) and axisY (-1,0,0), so the world
  /// extents are (1,2,0).
  /// </summary>
  public static Bounds TransformBounds(this Transform _transform, Bounds _localBounds)
  {
    var center = _transform.TransformPoint(_localBounds.center);

    // transform the local extents' axes
    var extents = _localBounds.extents;
    var axisX = _transform.TransformVector(extents.x, 0, 0);
    var axisY = _transform.TransformVector(0, extents.y, 0);
    var axisZ = _transform.TransformVector(0, 0, extents.z);

    // sum their absolute value to get the world extents
    extents.x = Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x);
    extents.y = Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y);
    extents.z = Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z);

    return new Bounds { center = center, extents = extents };
  }

  public static Bounds InverseTransformBounds(this Transform _transform, Bounds _localBounds)
  {
    var center = _transform.InverseTransformPoint(_localBounds.center);

    // Rest is the same as the function above except we use InverseTransformVector.
    var extents = _localBounds.extents;
    var axisX = _transform.InverseTransformVector(extents.x, 0, 0);
    var axisY = _transform.InverseTransformVector(0, extents.y, 0);
    var axisZ = _transform.InverseTransformVector(0, 0, extents.z);

    extents.x = Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x);
    extents.y = Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y);
    extents.z = Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z);

    return new Bounds { center = center, extents = extents };
  }

  /// <summary>
  /// Builds the path recursively from the root down, e.g. "/Level/Arena/Door".
  /// </summary>
  public static string GetPath(this Transform current)
  {
    if (current.parent == null)
      return "/" + current.name;
    return current.parent.GetPath() + "/" + current.name;
  }
}
