// Stand-in for Feel's MMFeedbackEvents: a feedback that calls the methods the scene wired to its PlayEvents when played.
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Feedbacks
{
    public class MMFeedbackEvents : MMFeedback
    {
        public UnityEvent PlayEvents = new UnityEvent();

        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1.0f) => PlayEvents.Invoke();
    }
}
