// Stand-in for ProCamera2D's core (Com.LuisPedroFonseca.ProCamera2D): the camera follows the weighted centre of its targets
// with its smoothness, zooms by changing the orthographic size, and runs its plugins (boundaries, cinematics, rails, shake)
// through the mover interfaces that the repository's own ProCamera2D files declare.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    [Serializable]
    public class CameraTarget
    {
        public Transform TargetTransform;
        public float TargetInfluenceH = 1f;
        public float TargetInfluenceV = 1f;
        public Vector2 TargetOffset;

        // A change of influence over time (adding or removing with a duration).
        [NonSerialized] internal float m_FromH, m_FromV, m_ToH, m_ToV, m_Elapsed, m_Duration;
        [NonSerialized] internal bool m_Ramping, m_RemoveAtEnd;

        internal void RampTo(float h, float v, float duration, bool removeAtEnd)
        {
            m_FromH = TargetInfluenceH;
            m_FromV = TargetInfluenceV;
            m_ToH = h;
            m_ToV = v;
            m_Elapsed = 0f;
            m_Duration = duration;
            m_Ramping = true;
            m_RemoveAtEnd = removeAtEnd;
        }

        // Moves the influence on; says whether the target is to be removed now.
        internal bool Advance(float deltaTime)
        {
            if (!m_Ramping) return false;
            m_Elapsed += deltaTime;
            float k = m_Duration > 0f ? Mathf.Clamp01(m_Elapsed / m_Duration) : 1f;
            TargetInfluenceH = Mathf.Lerp(m_FromH, m_ToH, k);
            TargetInfluenceV = Mathf.Lerp(m_FromV, m_ToV, k);
            if (k < 1f) return false;
            m_Ramping = false;
            return m_RemoveAtEnd;
        }
    }

    internal static class Easing
    {
        internal static float Apply(EaseType type, float t)
        {
            t = Mathf.Clamp01(t);
            switch (type)
            {
                case EaseType.EaseIn: return t * t * t;
                case EaseType.EaseOut: { float u = 1f - t; return 1f - u * u * u; }
                case EaseType.EaseInOut: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
                default: return t;
            }
        }
    }

    public class ProCamera2D : MonoBehaviour
    {
        static ProCamera2D instance;

        static ProCamera2D()
        {
            EngineLoop.ResetHooks.Add(() => instance = null);
        }

        // The scene's ProCamera2D (found on first use), or null when there is none.
        public static ProCamera2D Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<ProCamera2D>();
                return instance;
            }
        }

        public List<CameraTarget> CameraTargets = new List<CameraTarget>();
        public bool FollowHorizontal = true;
        public bool FollowVertical = true;
        public float HorizontalFollowSmoothness = 0.15f;
        public float VerticalFollowSmoothness = 0.15f;
        public bool IgnoreTimeScale;

        [NonSerialized] Camera m_Camera;
        [NonSerialized] readonly List<IPreMover> preMovers = new List<IPreMover>();
        [NonSerialized] readonly List<IPositionDeltaChanger> deltaChangers = new List<IPositionDeltaChanger>();
        [NonSerialized] readonly List<IPositionOverrider> positionOverriders = new List<IPositionOverrider>();
        [NonSerialized] readonly List<ISizeOverrider> sizeOverriders = new List<ISizeOverrider>();
        [NonSerialized] readonly List<IPostMover> postMovers = new List<IPostMover>();

        // What the camera follows before overrides and shakes, and what was last written to the camera.
        [NonSerialized] Vector3 m_Position, m_Written;
        [NonSerialized] float m_Size, m_WrittenSize;
        [NonSerialized] bool m_Started;
        [NonSerialized] Vector2 m_Influence;
        [NonSerialized] float m_ZoomFrom, m_ZoomTo, m_ZoomElapsed, m_ZoomDuration;
        [NonSerialized] EaseType m_ZoomEase;
        [NonSerialized] bool m_Zooming;

        // The offset that the shake plugin adds on top of the camera's position this frame.
        [NonSerialized] internal Vector3 ShakeOffset;

        public Camera GameCamera
        {
            get
            {
                if (m_Camera == null) m_Camera = GetComponent<Camera>();
                return m_Camera;
            }
        }

        internal float DeltaTime => IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

        // The followed position and the size before overrides and shakes.
        internal Vector3 Position { get { Sync(); return m_Position; } }
        internal float Size { get { Sync(); return m_Size; } }

        // Half the height and half the width of the view, in world units, at the camera's size.
        internal Vector2 HalfScreenSize(float size)
        {
            var cam = GameCamera;
            if (cam == null) return new Vector2(size, size);
            float h = cam.orthographic ? size : Mathf.Abs(transform.position.z) * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * cam.aspect, h);
        }

        internal Vector2 HalfScreenSize() => HalfScreenSize(GameCamera != null ? GameCamera.orthographicSize : 5f);

        protected virtual void Awake()
        {
            if (instance == null) instance = this;
        }

        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(instance, this)) instance = null;
        }

        /// <summary>
        /// The camera always steps once per frame in LateUpdate. ProCamera2D also lets the camera
        /// update in FixedUpdate or manually through its UpdateType field, which this stub does not
        /// have.
        /// </summary>
        protected virtual void LateUpdate() => Move(DeltaTime);

        #region Targets

        public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f, float duration = 0f,
            Vector2 targetOffset = default)
        {
            var target = GetCameraTarget(targetTransform);
            if (target == null)
            {
                target = new CameraTarget { TargetTransform = targetTransform, TargetInfluenceH = 0f, TargetInfluenceV = 0f };
                CameraTargets.Add(target);
            }
            target.TargetOffset = targetOffset;
            if (duration > 0f) target.RampTo(targetInfluenceH, targetInfluenceV, duration, false);
            else
            {
                target.m_Ramping = false;
                target.TargetInfluenceH = targetInfluenceH;
                target.TargetInfluenceV = targetInfluenceV;
            }
            return target;
        }

        public void RemoveCameraTarget(Transform targetTransform, float duration = 0f)
        {
            var target = GetCameraTarget(targetTransform);
            if (target == null) return;
            if (duration <= 0f) CameraTargets.Remove(target);
            else if (!(target.m_Ramping && target.m_RemoveAtEnd)) target.RampTo(0f, 0f, duration, true);
        }

        public void RemoveAllCameraTargets(float duration = 0f)
        {
            if (duration <= 0f) { CameraTargets.Clear(); return; }
            foreach (var target in CameraTargets.ToArray()) RemoveCameraTarget(target.TargetTransform, duration);
        }

        internal CameraTarget GetCameraTarget(Transform targetTransform) =>
            CameraTargets.Find(t => t != null && ReferenceEquals(t.TargetTransform, targetTransform));

        // The weighted centre of the targets with their offsets; where their influence adds up to less than one, the rest
        // stays with the given position.
        internal Vector2 TargetsMidPoint(Vector2 from)
        {
            float sumH = 0f, sumV = 0f, x = 0f, y = 0f;
            foreach (var t in CameraTargets)
            {
                if (t == null || t.TargetTransform == null) continue;
                Vector3 p = t.TargetTransform.position;
                x += (p.x + t.TargetOffset.x) * t.TargetInfluenceH;
                y += (p.y + t.TargetOffset.y) * t.TargetInfluenceV;
                sumH += t.TargetInfluenceH;
                sumV += t.TargetInfluenceV;
            }
            if (sumH < 1f) { x += from.x * (1f - sumH); sumH = 1f; }
            if (sumV < 1f) { y += from.y * (1f - sumV); sumV = 1f; }
            return new Vector2(x / sumH, y / sumV);
        }

        internal Vector2 TargetsMidPoint() => TargetsMidPoint(m_Started ? (Vector2)m_Position : (Vector2)transform.position);

        #endregion

        #region Movement

        public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
        {
            Sync();
            m_Position = new Vector3(cameraPos.x, cameraPos.y, m_Position.z);
            Write(m_Position + ShakeOffset, m_Size);
        }

        public void CenterOnTargets()
        {
            Sync();
            Vector2 mid = TargetsMidPoint(m_Position);
            Vector3 delta = new Vector3(mid.x - m_Position.x, mid.y - m_Position.y, 0f);
            foreach (var changer in deltaChangers) delta = changer.AdjustDelta(0f, delta);
            m_Position += delta;
            Write(m_Position + ShakeOffset, m_Size);
        }

        // Zooms out by a positive amount and in by a negative one: the orthographic size changes by the amount over the duration.
        public void Zoom(float zoomAmount, float duration = 1f, EaseType easeType = EaseType.EaseInOut)
        {
            // Only the orthographic size changes here, so on a perspective camera this zoom has no
            // visible effect. ProCamera2D zooms such a camera by moving it along its depth axis.
            Sync();
            m_ZoomFrom = m_Size;
            m_ZoomTo = Mathf.Max(0.01f, m_Size + zoomAmount);
            m_ZoomElapsed = 0f;
            m_ZoomDuration = duration;
            m_ZoomEase = easeType;
            m_Zooming = true;
            if (duration <= 0f) AdvanceZoom(0f);
        }

        // Pulls the camera's follow point by the amount for this frame (trigger influences).
        internal void ApplyInfluence(Vector2 influence) => m_Influence += influence;

        // Takes in what others wrote to the camera since the last frame (a script moving it, a size set).
        void Sync()
        {
            var cam = GameCamera;
            float size = cam != null ? cam.orthographicSize : 5f;
            if (!m_Started)
            {
                m_Started = true;
                m_Position = transform.position;
                m_Written = m_Position;
                m_Size = m_WrittenSize = size;
                return;
            }
            m_Position += transform.position - m_Written;
            m_Size += size - m_WrittenSize;
        }

        void Write(Vector3 position, float size)
        {
            transform.position = position;
            m_Written = transform.position;
            var cam = GameCamera;
            if (cam != null) cam.orthographicSize = size;
            m_WrittenSize = size;
        }

        void AdvanceZoom(float deltaTime)
        {
            if (!m_Zooming) return;
            m_ZoomElapsed += deltaTime;
            float k = m_ZoomDuration > 0f ? Mathf.Clamp01(m_ZoomElapsed / m_ZoomDuration) : 1f;
            m_Size = Mathf.Lerp(m_ZoomFrom, m_ZoomTo, Easing.Apply(m_ZoomEase, k));
            if (k >= 1f) m_Zooming = false;
        }

        static float Approach(float current, float target, float smoothness, float deltaTime) =>
            smoothness <= 0f ? target : Mathf.Lerp(current, target, 1f - Mathf.Exp(-deltaTime / smoothness));

        // One step of the camera: targets' influences, follow with smoothness, boundaries, overrides, zoom and shake.
        internal void Move(float deltaTime)
        {
            Sync();
            foreach (var mover in preMovers.ToArray()) mover.PreMove(deltaTime);

            foreach (var target in CameraTargets.ToArray())
                if (target != null && target.Advance(deltaTime)) CameraTargets.Remove(target);

            // Only x and y are followed here. ProCamera2D can instead move on the XZ or YZ plane
            // through its Axis setting, and it adds its OffsetX and OffsetY to the target point;
            // this stub has neither.
            Vector2 mid = TargetsMidPoint(m_Position) + m_Influence;
            m_Influence = Vector2.zero;
            var delta = new Vector3(
                FollowHorizontal ? Approach(m_Position.x, mid.x, HorizontalFollowSmoothness, deltaTime) - m_Position.x : 0f,
                FollowVertical ? Approach(m_Position.y, mid.y, VerticalFollowSmoothness, deltaTime) - m_Position.y : 0f,
                0f);
            foreach (var changer in deltaChangers.ToArray()) delta = changer.AdjustDelta(deltaTime, delta);
            m_Position += delta;

            Vector3 position = m_Position;
            foreach (var overrider in positionOverriders.ToArray()) position = overrider.OverridePosition(deltaTime, position);

            AdvanceZoom(deltaTime);
            float size = m_Size;
            foreach (var overrider in sizeOverriders.ToArray()) size = overrider.OverrideSize(deltaTime, size);

            foreach (var mover in postMovers.ToArray()) mover.PostMove(deltaTime);
            Write(position + ShakeOffset, size);
        }

        #endregion

        #region Plugins

        static void Add<T>(List<T> list, T item, Func<T, int> order)
        {
            if (list.Contains(item)) return;
            list.Add(item);
            list.Sort((a, b) => order(a).CompareTo(order(b)));
        }

        internal void AddPreMover(IPreMover m) => Add(preMovers, m, x => x.PrMOrder);
        internal void RemovePreMover(IPreMover m) => preMovers.Remove(m);
        internal void AddPositionDeltaChanger(IPositionDeltaChanger c) => Add(deltaChangers, c, x => x.PDCOrder);
        internal void RemovePositionDeltaChanger(IPositionDeltaChanger c) => deltaChangers.Remove(c);
        internal void AddPositionOverrider(IPositionOverrider o) => Add(positionOverriders, o, x => x.POOrder);
        internal void RemovePositionOverrider(IPositionOverrider o) => positionOverriders.Remove(o);
        internal void AddSizeOverrider(ISizeOverrider o) => Add(sizeOverriders, o, x => x.SOOrder);
        internal void RemoveSizeOverrider(ISizeOverrider o) => sizeOverriders.Remove(o);
        internal void AddPostMover(IPostMover m) => Add(postMovers, m, x => x.PMOrder);
        internal void RemovePostMover(IPostMover m) => postMovers.Remove(m);

        #endregion
    }
}
