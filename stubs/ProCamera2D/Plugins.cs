// Stand-in for ProCamera2D's extension bases, triggers, numeric and trigger boundaries and rails
// (Com.LuisPedroFonseca.ProCamera2D): triggers watch a point against their shape, boundaries clamp the camera.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    [AttributeUsage(AttributeTargets.Field)]
    public class MinMaxSliderAttribute : PropertyAttribute
    {
        public readonly float Min, Max;
        public MinMaxSliderAttribute(float min, float max) { Min = min; Max = max; }
    }

    public abstract class BasePC2D : MonoBehaviour
    {
        public ProCamera2D ProCamera2D;

        protected virtual void Awake()
        {
            if (ProCamera2D == null) ProCamera2D = GetComponent<ProCamera2D>();
            if (ProCamera2D == null) ProCamera2D = ProCamera2D.Instance;
        }
    }

    public abstract class BasePlugin : BasePC2D
    {
    }

    // A zone of the transform's position and scale (a rectangle, or a circle of the larger scale as diameter) that reacts
    // when the camera targets' centre, or its trigger target, comes in and goes out.
    public abstract class BaseTrigger : BasePC2D
    {
        public TriggerShape TriggerShape = TriggerShape.RECTANGLE;
        public bool UseTargetsMidPoint = true;
        public Transform TriggerTarget;

        // This game's addition: the trigger watches the King (the object tagged Player) when no target is given.
        public bool UseKingAsTarget;

        [NonSerialized] bool m_Inside;

        /// <summary>
        /// This stub tests the point on every frame. ProCamera2D's triggers test it on a timer set
        /// by their UpdateInterval.
        /// </summary>
        protected virtual void Update()
        {
            if (!TryGetPoint(out var point)) return;
            bool inside = Contains(point);
            if (inside == m_Inside) return;
            m_Inside = inside;
            if (inside) EnteredTrigger();
            else ExitedTrigger();
        }

        protected virtual void OnDisable() => m_Inside = false;

        internal bool TryGetPoint(out Vector2 point)
        {
            point = default;
            if (UseTargetsMidPoint)
            {
                if (ProCamera2D == null) return false;
                point = ProCamera2D.TargetsMidPoint();
                return true;
            }
            var target = TriggerTarget;
            if (target == null && UseKingAsTarget)
            {
                var king = GameObject.FindWithTag("Player");
                if (king != null) target = king.transform;
            }
            if (target == null) return false;
            point = target.position;
            return true;
        }

        bool Contains(Vector2 p)
        {
            Vector3 c = transform.position, s = transform.lossyScale;
            if (TriggerShape == TriggerShape.CIRCLE)
                return Vector2.Distance(c, p) <= Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)) * 0.5f;
            return Mathf.Abs(p.x - c.x) <= Mathf.Abs(s.x) * 0.5f && Mathf.Abs(p.y - c.y) <= Mathf.Abs(s.y) * 0.5f;
        }

        protected virtual void EnteredTrigger() { }
        protected virtual void ExitedTrigger() { }
    }

    // Keeps the camera's view inside the boundaries that are on; a space narrower than the view centres it.
    public class ProCamera2DNumericBoundaries : BasePlugin, IPositionDeltaChanger
    {
        public bool UseNumericBoundaries = true;
        public bool UseTopBoundary;
        public float TopBoundary = 10f;
        public bool UseBottomBoundary;
        public float BottomBoundary = -10f;
        public bool UseLeftBoundary;
        public float LeftBoundary = -10f;
        public bool UseRightBoundary;
        public float RightBoundary = 10f;

        public ProCamera2DTriggerBoundaries CurrentBoundariesTrigger { get; internal set; }
        public int PDCOrder { get; set; } = 4000;

        // A move of the boundaries to a trigger's, side by side: top, bottom, left, right.
        [NonSerialized] readonly float[] m_From = new float[4], m_To = new float[4];
        [NonSerialized] float m_Elapsed, m_Duration;
        [NonSerialized] EaseType m_Ease;
        [NonSerialized] bool m_Moving;

        protected virtual void OnEnable() { if (ProCamera2D != null) ProCamera2D.AddPositionDeltaChanger(this); }
        protected virtual void OnDisable() { if (ProCamera2D != null) ProCamera2D.RemovePositionDeltaChanger(this); }

        bool GetUse(int side) => side switch { 0 => UseTopBoundary, 1 => UseBottomBoundary, 2 => UseLeftBoundary, _ => UseRightBoundary };
        float GetValue(int side) => side switch { 0 => TopBoundary, 1 => BottomBoundary, 2 => LeftBoundary, _ => RightBoundary };

        void Set(int side, bool use, float value)
        {
            switch (side)
            {
                case 0: UseTopBoundary = use; TopBoundary = value; break;
                case 1: UseBottomBoundary = use; BottomBoundary = value; break;
                case 2: UseLeftBoundary = use; LeftBoundary = value; break;
                default: UseRightBoundary = use; RightBoundary = value; break;
            }
        }

        // Moves the boundaries to the trigger's over the duration; a side that comes on starts from the view's edge.
        internal void TransitionTo(ProCamera2DTriggerBoundaries trigger, float duration, EaseType ease)
        {
            CurrentBoundariesTrigger = trigger;
            UseNumericBoundaries = true;
            Vector3 cam = ProCamera2D != null ? ProCamera2D.Position : transform.position;
            Vector2 half = ProCamera2D != null ? ProCamera2D.HalfScreenSize(ProCamera2D.Size) : Vector2.zero;
            float[] edges = { cam.y + half.y, cam.y - half.y, cam.x - half.x, cam.x + half.x };
            for (int side = 0; side < 4; side++)
            {
                m_From[side] = GetUse(side) ? GetValue(side) : edges[side];
                m_To[side] = trigger.m_Targets[side];
                Set(side, trigger.m_Uses[side], GetUse(side) && !trigger.m_Uses[side] ? GetValue(side) : m_From[side]);
            }
            m_Elapsed = 0f;
            m_Duration = duration;
            m_Ease = ease;
            m_Moving = true;
            Advance(0f);
        }

        void Advance(float deltaTime)
        {
            if (!m_Moving) return;
            m_Elapsed += deltaTime;
            float k = m_Duration > 0f ? Mathf.Clamp01(m_Elapsed / m_Duration) : 1f;
            float e = Easing.Apply(m_Ease, k);
            for (int side = 0; side < 4; side++)
                if (GetUse(side)) Set(side, true, Mathf.Lerp(m_From[side], m_To[side], e));
            if (k >= 1f) m_Moving = false;
        }

        static float Clamp(float v, bool useMin, float min, bool useMax, float max, float half)
        {
            float lo = min + half, hi = max - half;
            if (useMin && useMax && lo > hi) return (min + max) * 0.5f;
            if (useMin && v < lo) v = lo;
            if (useMax && v > hi) v = hi;
            return v;
        }

        public Vector3 AdjustDelta(float deltaTime, Vector3 originalDelta)
        {
            Advance(deltaTime);
            if (!UseNumericBoundaries || ProCamera2D == null) return originalDelta;
            Vector3 pos = ProCamera2D.Position;
            Vector2 half = ProCamera2D.HalfScreenSize(ProCamera2D.Size);
            float x = Clamp(pos.x + originalDelta.x, UseLeftBoundary, LeftBoundary, UseRightBoundary, RightBoundary, half.x);
            float y = Clamp(pos.y + originalDelta.y, UseBottomBoundary, BottomBoundary, UseTopBoundary, TopBoundary, half.y);
            return new Vector3(x - pos.x, y - pos.y, originalDelta.z);
        }
    }

    // Sets the camera's numeric boundaries to its own when the watched point enters it.
    public class ProCamera2DTriggerBoundaries : BaseTrigger
    {
        public ProCamera2DNumericBoundaries NumericBoundaries;
        public bool AreBoundariesRelative = true;
        public bool UseTopBoundary = true;
        public float TopBoundary = 10f;
        public bool UseBottomBoundary = true;
        public float BottomBoundary = -10f;
        public bool UseLeftBoundary = true;
        public float LeftBoundary = -10f;
        public bool UseRightBoundary = true;
        public float RightBoundary = 10f;
        public float TransitionDuration = 1f;
        public EaseType TransitionEaseType = EaseType.EaseInOut;

        // The boundaries in world units, top, bottom, left, right, as last computed.
        [NonSerialized] internal readonly float[] m_Targets = new float[4];
        [NonSerialized] internal readonly bool[] m_Uses = new bool[4];

        protected override void Awake()
        {
            base.Awake();
            if (NumericBoundaries == null && ProCamera2D != null)
            {
                NumericBoundaries = ProCamera2D.GetComponent<ProCamera2DNumericBoundaries>();
                if (NumericBoundaries == null) NumericBoundaries = ProCamera2D.gameObject.AddComponent<ProCamera2DNumericBoundaries>();
            }
            RecalculateTargetBoundaries();
        }

        public void RecalculateTargetBoundaries()
        {
            Vector3 p = AreBoundariesRelative ? transform.position : Vector3.zero;
            m_Targets[0] = p.y + TopBoundary;
            m_Targets[1] = p.y + BottomBoundary;
            m_Targets[2] = p.x + LeftBoundary;
            m_Targets[3] = p.x + RightBoundary;
            m_Uses[0] = UseTopBoundary;
            m_Uses[1] = UseBottomBoundary;
            m_Uses[2] = UseLeftBoundary;
            m_Uses[3] = UseRightBoundary;
        }

        // Applies these boundaries at once.
        public void SetBoundaries()
        {
            if (NumericBoundaries != null) NumericBoundaries.TransitionTo(this, 0f, TransitionEaseType);
        }

        protected override void EnteredTrigger()
        {
            if (NumericBoundaries == null || NumericBoundaries.CurrentBoundariesTrigger == this) return;
            RecalculateTargetBoundaries();
            NumericBoundaries.TransitionTo(this, TransitionDuration, TransitionEaseType);
        }

        // This game's addition: enters the trigger from code.
        public void PublicEnteredTrigger() => EnteredTrigger();
    }

    // Zooms in by TargetZoom (the size is divided by it) while the watched point is inside, and back out when it leaves.
    public class ProCamera2DTriggerZoom : BaseTrigger
    {
        public float TargetZoom = 1.5f;
        public float ZoomDuration = 1f;

        [NonSerialized] float m_Amount;

        protected override void EnteredTrigger()
        {
            if (ProCamera2D == null || TargetZoom <= 0f) return;
            float size = ProCamera2D.Size;
            m_Amount = size / TargetZoom - size;
            ProCamera2D.Zoom(m_Amount, ZoomDuration);
        }

        protected override void ExitedTrigger()
        {
            if (ProCamera2D == null || m_Amount == 0f) return;
            ProCamera2D.Zoom(-m_Amount, ZoomDuration);
            m_Amount = 0f;
        }
    }

    // Pulls the camera's follow point by Influence (0 to 1) toward the focus point (or the trigger's centre) while inside.
    public class ProCamera2DTriggerInfluence : BaseTrigger
    {
        public Transform FocusPoint;
        public float Influence = 0.5f;

        [NonSerialized] bool m_In;

        /// <summary>
        /// This stub applies the full Influence anywhere inside the trigger. ProCamera2D's
        /// influence trigger raises it from the edge toward the centre.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (!m_In || ProCamera2D == null || !TryGetPoint(out _)) return;
            Vector2 focus = FocusPoint != null ? FocusPoint.position : transform.position;
            ProCamera2D.ApplyInfluence((focus - ProCamera2D.TargetsMidPoint()) * Influence);
        }

        protected override void EnteredTrigger() => m_In = true;
        protected override void ExitedTrigger() => m_In = false;

        protected override void OnDisable()
        {
            base.OnDisable();
            m_In = false;
        }
    }

    // Camera targets held on a rail: each added target gets a stand-in object (named "<target>_OnRails") kept at the rail's
    // point nearest to it, and that object is what the camera follows.
    public class ProCamera2DRails : BasePlugin, IPreMover
    {
        class RailsTarget
        {
            public Transform Target;
            public Transform OnRails;
        }

        // The rail's points in world units, in order.
        public List<Vector3> RailNodes = new List<Vector3>();

        [NonSerialized] readonly List<RailsTarget> m_Targets = new List<RailsTarget>();

        public int PrMOrder { get; set; } = 1000;

        protected virtual void OnEnable() { if (ProCamera2D != null) ProCamera2D.AddPreMover(this); }
        protected virtual void OnDisable() { if (ProCamera2D != null) ProCamera2D.RemovePreMover(this); }

        public CameraTarget AddRailsTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f,
            Vector2 targetOffset = default, float duration = 0f)
        {
            var entry = m_Targets.Find(t => ReferenceEquals(t.Target, targetTransform));
            if (entry == null || entry.OnRails == null)
            {
                m_Targets.Remove(entry);
                entry = new RailsTarget { Target = targetTransform, OnRails = new GameObject(targetTransform.name + "_OnRails").transform };
                entry.OnRails.position = NearestPoint(targetTransform.position);
                m_Targets.Add(entry);
            }
            return ProCamera2D.AddCameraTarget(entry.OnRails, targetInfluenceH, targetInfluenceV, duration, targetOffset);
        }

        public void RemoveRailsTarget(Transform targetTransform, float duration = 0f)
        {
            var entry = m_Targets.Find(t => ReferenceEquals(t.Target, targetTransform));
            if (entry == null) return;
            m_Targets.Remove(entry);
            if (entry.OnRails != null) ProCamera2D.RemoveCameraTarget(entry.OnRails, duration);
        }

        public void PreMove(float deltaTime)
        {
            m_Targets.RemoveAll(t => t.Target == null || t.OnRails == null);
            foreach (var t in m_Targets) t.OnRails.position = NearestPoint(t.Target.position);
        }

        Vector3 NearestPoint(Vector3 p)
        {
            if (RailNodes.Count == 0) return p;
            Vector2 best = RailNodes[0];
            float bestDistance = float.MaxValue;
            for (int i = 0; i < RailNodes.Count; i++)
            {
                Vector2 a = RailNodes[i], b = i + 1 < RailNodes.Count ? (Vector2)RailNodes[i + 1] : a;
                Vector2 ab = b - a;
                float k = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot((Vector2)p - a, ab) / ab.sqrMagnitude) : 0f;
                Vector2 q = a + ab * k;
                float d = ((Vector2)p - q).sqrMagnitude;
                if (d < bestDistance) { bestDistance = d; best = q; }
            }
            return new Vector3(best.x, best.y, p.z);
        }
    }
}
