// Stand-in for Feel's MMFeedbacks: a player for the MMFeedback components of its own GameObject, played in order.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMFeedbacks : MonoBehaviour
    {
        // The feedbacks played, in order. Filled from the MMFeedback components of this GameObject.
        public List<MMFeedback> Feedbacks = new List<MMFeedback>();

        public bool IsPlaying { get; protected set; }

        bool _initialized;
        Coroutine _endCoroutine;

        protected virtual void Awake()
        {
            GatherFeedbacks();
        }

        protected virtual void Start()
        {
            if (!_initialized) Initialization();
        }

        public virtual void Initialization() => Initialization(gameObject);

        public virtual void Initialization(GameObject owner)
        {
            _initialized = true;
            IsPlaying = false;
            if (owner == null) owner = gameObject;
            GatherFeedbacks();
            if (Feedbacks == null) return;
            foreach (var feedback in Feedbacks.ToArray())
                if (feedback != null) feedback.Initialization(owner);
        }

        // Adds the MMFeedback components of this object that the list doesn't hold yet, and drops destroyed ones.
        // A list set to null (cleared) stays empty.
        void GatherFeedbacks()
        {
            if (Feedbacks == null) return;
            Feedbacks.RemoveAll(f => f == null);
            foreach (var feedback in GetComponents<MMFeedback>())
                if (!Feedbacks.Contains(feedback)) Feedbacks.Add(feedback);
        }

        public virtual void PlayFeedbacks() => PlayFeedbacks(transform.position, 1.0f);

        // This game's addition: while another MMFeedbacks overrides this one (a surface's own sounds ...), it plays instead.
        [System.NonSerialized] public MMFeedbacks feedbacksOverride;

        public virtual void PlayFeedbacks(Vector3 position, float feedbacksIntensity = 1.0f)
        {
            if (feedbacksOverride != null) { feedbacksOverride.PlayFeedbacks(position, feedbacksIntensity); return; }
            if (this == null || !gameObject.activeInHierarchy) return;
            if (!_initialized) Initialization();
            else GatherFeedbacks();
            if (Feedbacks == null) return;

            IsPlaying = true;
            float duration = 0f;
            foreach (var feedback in Feedbacks.ToArray())
            {
                if (feedback == null || !feedback.Active) continue;
                duration = Mathf.Max(duration, feedback.TotalDuration);
                feedback.Play(position, feedbacksIntensity);
            }

            if (_endCoroutine != null) StopCoroutine(_endCoroutine);
            _endCoroutine = null;
            if (duration <= 0f) IsPlaying = false;
            else _endCoroutine = StartCoroutine(EndOfPlay(duration));
        }

        IEnumerator EndOfPlay(float duration)
        {
            yield return new WaitForSeconds(duration);
            IsPlaying = false;
            _endCoroutine = null;
        }

        public virtual void StopFeedbacks() => StopFeedbacks(transform.position, 1.0f);

        public virtual void StopFeedbacks(Vector3 position, float feedbacksIntensity = 1.0f)
        {
            if (_endCoroutine != null) StopCoroutine(_endCoroutine);
            _endCoroutine = null;
            IsPlaying = false;
            if (Feedbacks == null) return;
            foreach (var feedback in Feedbacks.ToArray())
                if (feedback != null) feedback.Stop(position, feedbacksIntensity);
        }

        public virtual void ResetFeedbacks()
        {
            if (Feedbacks == null) return;
            foreach (var feedback in Feedbacks.ToArray())
                if (feedback != null) feedback.ResetFeedback();
        }
    }
}
