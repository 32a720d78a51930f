// Stand-in for Unity's UnityEngine.Camera: the cameras in the scene, Camera.main (the enabled camera tagged MainCamera),
// and the world/viewport/screen conversions of a plain orthographic (or perspective) projection. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left, Right, Mono }

        static readonly List<Camera> enabledCameras = new List<Camera>();

        static Camera()
        {
            EngineLoop.ResetHooks.Add(() => enabledCameras.Clear());
        }

        /// <summary>
        /// A new camera here starts orthographic with size 5, unlike Unity, where a new Camera
        /// component starts in perspective.
        /// </summary>
        [SerializeField] bool m_Orthographic = true;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] RenderTexture m_TargetTexture;

        public static Camera main => enabledCameras.FirstOrDefault(c => !c.m_Destroyed && c.CompareTag("MainCamera"));
        public static Camera[] allCameras => enabledCameras.Where(c => !c.m_Destroyed).ToArray();

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public Rect rect { get => m_Rect; set => m_Rect = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        public int pixelWidth => Math.Max(1, (int)(TargetWidth * m_Rect.width));
        public int pixelHeight => Math.Max(1, (int)(TargetHeight * m_Rect.height));
        public Rect pixelRect => new Rect(m_Rect.x * TargetWidth, m_Rect.y * TargetHeight, pixelWidth, pixelHeight);
        public float aspect => (float)pixelWidth / pixelHeight;

        int TargetWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
        int TargetHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;

        // Half the height of the view at a distance in front of the camera.
        float HalfHeight(float distance) => m_Orthographic ? m_OrthographicSize : Math.Abs(distance) * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeight(local.z), hw = hh * aspect;
            if (hh <= 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (2f * hw), 0.5f + local.y / (2f * hh), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight(position.z), hw = hh * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position) =>
            new Vector3(pixelRect.x + position.x * pixelWidth, pixelRect.y + position.y * pixelHeight, position.z);

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3((position.x - pixelRect.x) / pixelWidth, (position.y - pixelRect.y) / pixelHeight, position.z);

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
        {
            // Corners in camera space, from the bottom left, clockwise, as Unity gives them.
            float hh = HalfHeight(z), hw = hh * aspect;
            Vector3 C(float vx, float vy) => new Vector3((vx - 0.5f) * 2f * hw, (vy - 0.5f) * 2f * hh, z);
            outCorners[0] = C(viewport.xMin, viewport.yMin);
            outCorners[1] = C(viewport.xMin, viewport.yMax);
            outCorners[2] = C(viewport.xMax, viewport.yMax);
            outCorners[3] = C(viewport.xMax, viewport.yMin);
        }

        /// <summary>
        /// This stub draws nothing, unlike Unity, where Render draws the camera's view at once.
        /// </summary>
        public void Render() { }

        // Whether world bounds meet what the camera sees (the view rectangle at the bounds' depth).
        internal bool Sees(Bounds b)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (b.center - transform.position);
            if (local.z < m_NearClipPlane - b.extents.z || local.z > m_FarClipPlane + b.extents.z) return false;
            float hh = HalfHeight(local.z), hw = hh * aspect;
            return Math.Abs(local.x) <= hw + b.extents.x && Math.Abs(local.y) <= hh + b.extents.y;
        }

        internal override void EngineEnabled()
        {
            if (!enabledCameras.Contains(this)) enabledCameras.Add(this);
        }

        internal override void EngineDisabled() => enabledCameras.Remove(this);
        internal override void EngineDestroyed() => enabledCameras.Remove(this);
    }
}
