// Stand-in for ProCamera2D's cinematics extension (Com.LuisPedroFonseca.ProCamera2D): the camera goes to each cinematic
// target in order, zooms and holds there, then comes back to its own targets, raising its events on the way.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    [Serializable]
    public class CinematicTarget
    {
        public Transform TargetTransform;
        public float EaseInDuration = 1f;
        // A negative hold lasts until Stop.
        public float HoldDuration = 1f;
        public float Zoom = 1f;
        public EaseType EaseType = EaseType.EaseOut;
        public string SendMessageName;
        public string SendMessageParam;
    }

    [Serializable]
    public class CinematicEvent : UnityEvent<int>
    {
    }

    /// <summary>
    /// This stub draws no letterbox and has no letterbox settings, unlike ProCamera2D's cinematics
    /// extension, which can show bars during a cinematic.
    /// </summary>
    public class ProCamera2DCinematics : BasePlugin, IPositionOverrider, ISizeOverrider
    {
        enum Phase { MoveIn, Hold, End }

        public List<CinematicTarget> CinematicTargets = new List<CinematicTarget>();
        public float EndDuration = 1f;
        public EaseType EndEaseType = EaseType.EaseOut;
        public UnityEvent OnCinematicStarted = new UnityEvent();
        public CinematicEvent OnCinematicTargetReached = new CinematicEvent();
        public UnityEvent OnCinematicFinished = new UnityEvent();

        public int POOrder { get; set; } = 3000;
        public int SOOrder { get; set; } = 3000;

        [NonSerialized] Phase m_Phase;
        [NonSerialized] int m_Index;
        [NonSerialized] float m_Elapsed, m_FromZoom = 1f, m_Zoom = 1f;
        [NonSerialized] Vector2 m_From, m_Position;
        [NonSerialized] bool m_FirstStep;

        public bool IsPlaying { get; private set; }

        protected virtual void OnEnable()
        {
            if (ProCamera2D == null) return;
            ProCamera2D.AddPositionOverrider(this);
            ProCamera2D.AddSizeOverrider(this);
        }

        protected virtual void OnDisable()
        {
            if (ProCamera2D == null) return;
            ProCamera2D.RemovePositionOverrider(this);
            ProCamera2D.RemoveSizeOverrider(this);
        }

        public void AddCinematicTarget(Transform targetTransform, float easeInDuration = 1f, float holdDuration = 1f, float zoom = 1f,
            EaseType easeType = EaseType.EaseOut, string sendMessageName = "", string sendMessageParam = "", int index = -1)
        {
            var target = new CinematicTarget
            {
                TargetTransform = targetTransform, EaseInDuration = easeInDuration, HoldDuration = holdDuration, Zoom = zoom,
                EaseType = easeType, SendMessageName = sendMessageName, SendMessageParam = sendMessageParam
            };
            if (index < 0 || index >= CinematicTargets.Count) CinematicTargets.Add(target);
            else CinematicTargets.Insert(index, target);
        }

        public void Play()
        {
            if (IsPlaying) return;
            if (CinematicTargets.Count == 0) { Debug.LogWarning("There are no cinematic targets."); return; }
            IsPlaying = true;
            m_Phase = Phase.MoveIn;
            m_Index = 0;
            m_Elapsed = 0f;
            m_FromZoom = m_Zoom = 1f;
            m_FirstStep = true;
            OnCinematicStarted?.Invoke();
        }

        // Leaves the targets and goes back to the camera's own.
        public void Stop()
        {
            if (!IsPlaying || m_Phase == Phase.End) return;
            Begin(Phase.End);
        }

        void Begin(Phase phase)
        {
            m_Phase = phase;
            m_Elapsed = 0f;
            m_From = m_Position;
            m_FromZoom = m_Zoom;
        }

        Vector2 TargetPoint(CinematicTarget t) => t.TargetTransform != null ? (Vector2)t.TargetTransform.position : m_Position;

        public Vector3 OverridePosition(float deltaTime, Vector3 originalPosition)
        {
            if (!IsPlaying) return originalPosition;
            if (m_FirstStep)
            {
                m_FirstStep = false;
                m_Position = m_From = originalPosition;
            }
            float time = deltaTime;
            // Phases of no length pass in the same frame.
            for (int guard = 0; guard < 1000 && IsPlaying; guard++)
            {
                if (m_Phase == Phase.End)
                {
                    m_Elapsed += time;
                    time = 0f;
                    float k = EndDuration > 0f ? Mathf.Clamp01(m_Elapsed / EndDuration) : 1f;
                    float e = Easing.Apply(EndEaseType, k);
                    m_Position = Vector2.Lerp(m_From, originalPosition, e);
                    m_Zoom = Mathf.Lerp(m_FromZoom, 1f, e);
                    if (k < 1f) break;
                    IsPlaying = false;
                    m_Zoom = 1f;
                    OnCinematicFinished?.Invoke();
                    return originalPosition;
                }
                var target = CinematicTargets[m_Index];
                if (m_Phase == Phase.MoveIn)
                {
                    float used = Mathf.Min(time, Mathf.Max(0f, target.EaseInDuration - m_Elapsed));
                    m_Elapsed += used;
                    time -= used;
                    float k = target.EaseInDuration > 0f ? Mathf.Clamp01(m_Elapsed / target.EaseInDuration) : 1f;
                    float e = Easing.Apply(target.EaseType, k);
                    m_Position = Vector2.Lerp(m_From, TargetPoint(target), e);
                    m_Zoom = Mathf.Lerp(m_FromZoom, target.Zoom, e);
                    if (k < 1f) break;
                    Begin(Phase.Hold);
                    OnCinematicTargetReached?.Invoke(m_Index);
                    if (!string.IsNullOrEmpty(target.SendMessageName) && target.TargetTransform != null)
                    {
                        if (string.IsNullOrEmpty(target.SendMessageParam)) target.TargetTransform.SendMessage(target.SendMessageName, SendMessageOptions.DontRequireReceiver);
                        else target.TargetTransform.SendMessage(target.SendMessageName, target.SendMessageParam, SendMessageOptions.DontRequireReceiver);
                    }
                    if (!IsPlaying || m_Phase != Phase.Hold) break;
                }
                else
                {
                    m_Position = TargetPoint(target);
                    if (target.HoldDuration < 0f) break;
                    float used = Mathf.Min(time, Mathf.Max(0f, target.HoldDuration - m_Elapsed));
                    m_Elapsed += used;
                    time -= used;
                    if (m_Elapsed < target.HoldDuration) break;
                    m_Index++;
                    Begin(m_Index < CinematicTargets.Count ? Phase.MoveIn : Phase.End);
                }
            }
            return new Vector3(m_Position.x, m_Position.y, originalPosition.z);
        }

        public float OverrideSize(float deltaTime, float originalSize) =>
            IsPlaying && m_Zoom > 0f ? originalSize / m_Zoom : originalSize;
    }
}
