// Stand-in for Feel's MMFeedback: the base of a feedback component. Play honours Active, the initial delay, the cooldown
// and the repeats of its Timing, then calls the subclass's CustomPlayFeedback.
using System;
using System.Collections;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FeedbackPathAttribute : Attribute
    {
        public string Path;
        public FeedbackPathAttribute(string path) { Path = path; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FeedbackHelpAttribute : Attribute
    {
        public string HelpText;
        public FeedbackHelpAttribute(string helpText) { HelpText = helpText; }
    }

    [Serializable]
    public class MMFeedbackTiming
    {
        public enum TimescaleModes { Scaled, Unscaled }

        public TimescaleModes TimescaleMode = TimescaleModes.Scaled;
        public float InitialDelay;
        public float CooldownDuration;
        public int NumberOfRepeats;
        public bool RepeatForever;
        public float DelayBetweenRepeats = 1f;
    }

    public abstract class MMFeedback : MonoBehaviour
    {
        public bool Active = true;
        public string Label = "MMFeedback";
        public MMFeedbackTiming Timing = new MMFeedbackTiming();

        public GameObject Owner { get; set; }
        public virtual float FeedbackDuration { get; set; }
        public bool IsPlaying { get; protected set; }

        float _lastPlayTimestamp = float.MinValue;
        Coroutine _playCoroutine;

        public float FeedbackTime => Timing.TimescaleMode == MMFeedbackTiming.TimescaleModes.Scaled ? Time.time : Time.unscaledTime;
        public float FeedbackDeltaTime => Timing.TimescaleMode == MMFeedbackTiming.TimescaleModes.Scaled ? Time.deltaTime : Time.unscaledDeltaTime;

        public bool InCooldown => Timing.CooldownDuration > 0f && FeedbackTime - _lastPlayTimestamp < Timing.CooldownDuration;

        // The time from Play to the end of the last repeat.
        internal float TotalDuration
        {
            get
            {
                if (!Active) return 0f;
                float repeats = Timing.RepeatForever ? 0 : Timing.NumberOfRepeats;
                return Timing.InitialDelay + FeedbackDuration + repeats * (FeedbackDuration + Timing.DelayBetweenRepeats);
            }
        }

        // Joins the list of the MMFeedbacks of its object, as the inspector would have put it there.
        protected virtual void Awake()
        {
            var player = GetComponent<MMFeedbacks>();
            if (player != null && player.Feedbacks != null && !player.Feedbacks.Contains(this)) player.Feedbacks.Add(this);
        }

        public virtual void Initialization(GameObject owner = null)
        {
            Owner = owner != null ? owner : gameObject;
            _lastPlayTimestamp = float.MinValue;
            CustomInitialization(Owner);
        }

        public virtual void Play(Vector3 position, float feedbacksIntensity = 1.0f)
        {
            if (!Active || InCooldown) return;
            bool delayed = Timing.InitialDelay > 0f || Timing.NumberOfRepeats > 0 || Timing.RepeatForever;
            if (delayed && gameObject.activeInHierarchy)
            {
                if (_playCoroutine != null) StopCoroutine(_playCoroutine);
                _playCoroutine = StartCoroutine(PlayCoroutine(position, feedbacksIntensity));
            }
            else
            {
                RegularPlay(position, feedbacksIntensity);
            }
        }

        IEnumerator PlayCoroutine(Vector3 position, float feedbacksIntensity)
        {
            if (Timing.InitialDelay > 0f) yield return Wait(Timing.InitialDelay);
            RegularPlay(position, feedbacksIntensity);
            for (int i = 0; Timing.RepeatForever || i < Timing.NumberOfRepeats; i++)
            {
                yield return Wait(FeedbackDuration + Timing.DelayBetweenRepeats);
                RegularPlay(position, feedbacksIntensity);
            }
            _playCoroutine = null;
        }

        IEnumerator Wait(float seconds)
        {
            float end = FeedbackTime + seconds;
            while (FeedbackTime < end) yield return null;
        }

        void RegularPlay(Vector3 position, float feedbacksIntensity)
        {
            _lastPlayTimestamp = FeedbackTime;
            IsPlaying = true;
            CustomPlayFeedback(position, feedbacksIntensity);
            if (FeedbackDuration <= 0f) IsPlaying = false;
            else if (gameObject.activeInHierarchy) StartCoroutine(EndPlay(FeedbackDuration));
        }

        IEnumerator EndPlay(float seconds)
        {
            yield return Wait(seconds);
            IsPlaying = false;
        }

        public virtual void Stop(Vector3 position, float feedbacksIntensity = 1.0f)
        {
            if (!Active) return;
            if (_playCoroutine != null) StopCoroutine(_playCoroutine);
            _playCoroutine = null;
            IsPlaying = false;
            CustomStopFeedback(position, feedbacksIntensity);
        }

        public virtual void ResetFeedback()
        {
            CustomReset();
        }

        protected virtual void CustomInitialization(GameObject owner) { }
        protected abstract void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1.0f);
        protected virtual void CustomStopFeedback(Vector3 position, float feedbacksIntensity = 1.0f) { }
        protected virtual void CustomReset() { }
    }
}
