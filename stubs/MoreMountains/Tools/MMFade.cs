// Stand-in for MoreMountains Tools' fade events (MMFadeEvent, MMFadeInEvent, MMFadeOutEvent) and MMFader, the screen fader
// that listens to them: it moves its alpha over the duration on the frame loop. Nothing is drawn.
using System.Collections;
using UnityEngine;

namespace MoreMountains.Tools
{
    public struct MMFadeEvent
    {
        public int ID;
        public float Duration;
        public float TargetAlpha;
        public MMTween.MMTweenCurve Curve;
        public bool IgnoreTimeScale;
        public Vector3 WorldPosition;

        public MMFadeEvent(float duration, float targetAlpha, MMTween.MMTweenCurve curve, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = default)
        {
            ID = id; Duration = duration; TargetAlpha = targetAlpha; Curve = curve; IgnoreTimeScale = ignoreTimeScale; WorldPosition = worldPosition;
        }

        public static void Trigger(float duration, float targetAlpha, MMTween.MMTweenCurve curve, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = default) =>
            MMEventManager.TriggerEvent(new MMFadeEvent(duration, targetAlpha, curve, id, ignoreTimeScale, worldPosition));
    }

    // Fades the screen in: the fader becomes opaque.
    public struct MMFadeInEvent
    {
        public int ID;
        public float Duration;
        public MMTween.MMTweenCurve Curve;
        public bool IgnoreTimeScale;
        public Vector3 WorldPosition;

        public MMFadeInEvent(float duration, MMTween.MMTweenCurve curve, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = default)
        {
            ID = id; Duration = duration; Curve = curve; IgnoreTimeScale = ignoreTimeScale; WorldPosition = worldPosition;
        }

        public static void Trigger(float duration, MMTween.MMTweenCurve curve, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = default) =>
            MMEventManager.TriggerEvent(new MMFadeInEvent(duration, curve, id, ignoreTimeScale, worldPosition));
    }

    // Fades the screen out: the fader becomes transparent.
    public struct MMFadeOutEvent
    {
        public int ID;
        public float Duration;
        public MMTween.MMTweenCurve Curve;
        public bool IgnoreTimeScale;
        public Vector3 WorldPosition;

        public MMFadeOutEvent(float duration, MMTween.MMTweenCurve curve, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = default)
        {
            ID = id; Duration = duration; Curve = curve; IgnoreTimeScale = ignoreTimeScale; WorldPosition = worldPosition;
        }

        public static void Trigger(float duration, MMTween.MMTweenCurve curve, int id = 0, bool ignoreTimeScale = true, Vector3 worldPosition = default) =>
            MMEventManager.TriggerEvent(new MMFadeOutEvent(duration, curve, id, ignoreTimeScale, worldPosition));
    }

    public class MMFader : MonoBehaviour, MMEventListener<MMFadeEvent>, MMEventListener<MMFadeInEvent>, MMEventListener<MMFadeOutEvent>
    {
        public int ID;
        public float ActiveAlpha = 1f;
        public float InactiveAlpha = 0f;

        // The fader's alpha now (what a CanvasGroup would show) and whether a fade is running.
        public float CurrentAlpha { get; protected set; }
        public bool Fading { get; protected set; }

        Coroutine _fade;

        protected virtual void Awake() => CurrentAlpha = InactiveAlpha;

        protected virtual void OnEnable()
        {
            this.MMEventStartListening<MMFadeEvent>();
            this.MMEventStartListening<MMFadeInEvent>();
            this.MMEventStartListening<MMFadeOutEvent>();
        }

        protected virtual void OnDisable()
        {
            this.MMEventStopListening<MMFadeEvent>();
            this.MMEventStopListening<MMFadeInEvent>();
            this.MMEventStopListening<MMFadeOutEvent>();
        }

        public virtual void OnMMEvent(MMFadeEvent e)
        {
            if (e.ID == ID) StartFade(e.TargetAlpha, e.Duration, e.Curve, e.IgnoreTimeScale);
        }

        public virtual void OnMMEvent(MMFadeInEvent e)
        {
            if (e.ID == ID) StartFade(ActiveAlpha, e.Duration, e.Curve, e.IgnoreTimeScale);
        }

        public virtual void OnMMEvent(MMFadeOutEvent e)
        {
            if (e.ID == ID) StartFade(InactiveAlpha, e.Duration, e.Curve, e.IgnoreTimeScale);
        }

        protected virtual void StartFade(float target, float duration, MMTween.MMTweenCurve curve, bool ignoreTimeScale)
        {
            if (_fade != null) StopCoroutine(_fade);
            _fade = StartCoroutine(Fade(CurrentAlpha, target, duration, curve, ignoreTimeScale));
        }

        IEnumerator Fade(float from, float to, float duration, MMTween.MMTweenCurve curve, bool ignoreTimeScale)
        {
            Fading = true;
            float start = ignoreTimeScale ? Time.unscaledTime : Time.time;
            while (true)
            {
                float now = ignoreTimeScale ? Time.unscaledTime : Time.time;
                CurrentAlpha = MMTween.Tween(now, start, start + duration, from, to, curve);
                if (now >= start + duration) break;
                yield return null;
            }
            CurrentAlpha = to;
            Fading = false;
            _fade = null;
        }
    }
}
