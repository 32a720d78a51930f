// Stand-in for MoreMountains Tools' time-scale events (MMTimeScaleEvent) and MMTimeManager, the component that applies
// them to Time.timeScale: set it, set it for a while (unscaled seconds) then back to normal, or lerp to it.
using UnityEngine;

namespace MoreMountains.Tools
{
    public enum MMTimeScaleMethods { For, Reset, Unfreeze, Set }

    public struct MMTimeScaleEvent
    {
        public MMTimeScaleMethods TimeScaleMethod;
        public float TimeScale;
        public float Duration;
        public bool Lerp;
        public float LerpSpeed;
        public bool Infinite;

        public static void Trigger(MMTimeScaleMethods timeScaleMethod, float timeScale, float duration, bool lerp, float lerpSpeed, bool infinite) =>
            MMEventManager.TriggerEvent(new MMTimeScaleEvent
            {
                TimeScaleMethod = timeScaleMethod, TimeScale = timeScale, Duration = duration, Lerp = lerp, LerpSpeed = lerpSpeed, Infinite = infinite
            });
    }

    public class MMTimeManager : Singleton<MMTimeManager>, MMEventListener<MMTimeScaleEvent>
    {
        public float NormalTimeScale = 1f;

        // The time scale aimed at now, and when a timed change ends (unscaled time; infinite when negative).
        public float TargetTimeScale { get; protected set; } = 1f;
        float _lerpSpeed;
        bool _lerp;
        float _endTime = -1f;

        protected virtual void OnEnable() => this.MMEventStartListening<MMTimeScaleEvent>();
        protected virtual void OnDisable() => this.MMEventStopListening<MMTimeScaleEvent>();

        public virtual void OnMMEvent(MMTimeScaleEvent e)
        {
            switch (e.TimeScaleMethod)
            {
                case MMTimeScaleMethods.Set:
                    NormalTimeScale = e.TimeScale;
                    Apply(e.TimeScale, e.Lerp, e.LerpSpeed, -1f);
                    break;
                case MMTimeScaleMethods.For:
                    // A new For replaces any that is running, and once its unscaled seconds are up
                    // time goes straight back to NormalTimeScale; Feel's MMTimeManager instead
                    // stacks For changes, so when one ends the one beneath it applies again.
                    Apply(e.TimeScale, e.Lerp, e.LerpSpeed, e.Infinite ? -1f : Time.unscaledTime + e.Duration);
                    break;
                case MMTimeScaleMethods.Reset:
                case MMTimeScaleMethods.Unfreeze:
                    Apply(NormalTimeScale, false, 0f, -1f);
                    break;
            }
        }

        void Apply(float timeScale, bool lerp, float lerpSpeed, float endTime)
        {
            TargetTimeScale = timeScale;
            _lerp = lerp && lerpSpeed > 0f;
            _lerpSpeed = lerpSpeed;
            _endTime = endTime;
            if (!_lerp) Time.timeScale = timeScale;
        }

        protected virtual void Update()
        {
            if (_endTime >= 0f && Time.unscaledTime >= _endTime)
            {
                _endTime = -1f;
                TargetTimeScale = NormalTimeScale;
                Time.timeScale = NormalTimeScale;
                _lerp = false;
            }
            if (_lerp) Time.timeScale = Mathf.MoveTowards(Time.timeScale, TargetTimeScale, _lerpSpeed * Time.unscaledDeltaTime);
        }
    }
}
