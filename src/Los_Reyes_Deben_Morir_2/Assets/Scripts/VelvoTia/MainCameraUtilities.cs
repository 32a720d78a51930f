/*
 * Keeps a static world-space rectangle of what the main camera sees at z = 0, rebuilt every
 * Update, and offers static visibility tests against it. Awake stores this object's Camera in
 * static fields; the tests read the latest rectangle built.
 */
using UnityEngine;

public class MainCameraUtilities : MonoBehaviour
{
    private readonly Vector3[] _mainCameraCorners = new Vector3[4];
    private static Rect _mainCameraRect;
    private static readonly Vector3 ViewOffset= new Vector3(4f, 4f);
    private static readonly Rect CameraViewportRect = new Rect(0f, 0f, 1f, 1f);
    private static Camera _mainCamera;
    private static Transform _mainCameraTransform;

    public static Camera MainCamera => _mainCamera;
    public static Transform MainCameraTransform => _mainCameraTransform;

    public static Rect MainCameraRect => _mainCameraRect;
    
    public static bool VisibleOnMainCamera(Vector2 point) => _mainCameraRect.Contains(point);
    
    public static bool VisibleOnMainCamera(Rect rect) => _mainCameraRect.Overlaps(rect);

    public static bool VisibleOnMainCamera(Bounds bounds)
    {
        var extents = bounds.extents;
        // Pads the bounds by 2 on every side: extents (1, 1) at the origin give a rect starting at
        // (-3, -3) with size (6, 6).
        var rect = new Rect(bounds.center + new Vector3(-(extents.x + 2f), -(extents.y + 2f)), extents * 2f + ViewOffset);
        return _mainCameraRect.Overlaps(rect);
    }

    static bool RectOverlaps(Rect a, Rect b)
    {
        Vector2 aMin = a.min;
        Vector2 aMax = a.max;
        Vector2 bMin = b.min;
        Vector2 bMax = b.max;
        return (bMax.x > aMin.x) && (bMin.x < aMax.x) && (bMax.y > aMin.y) && (bMin.y < aMax.y);
    }
    
    
    void Awake()
    {
        _mainCamera = GetComponent<Camera>();
        _mainCameraTransform = _mainCamera.transform;
    }

    private void Update()
    {
        var center = (Vector2) _mainCameraTransform.position;
        // Distance -z puts the corners on the z = 0 plane; corners 0 and 2 are opposite, so their
        // difference gives the view's width and height.
        _mainCamera.CalculateFrustumCorners(CameraViewportRect, -_mainCameraTransform.position.z, Camera.MonoOrStereoscopicEye.Mono, _mainCameraCorners);
        // Setting center after construction moves the rect so it is centered on the camera instead
        // of starting there.
        _mainCameraRect = new Rect(center, _mainCameraCorners[2] - _mainCameraCorners[0])
        {
            center = center
        };
        
    }
}
