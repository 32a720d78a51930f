// The scene's focus wiring that the repository doesn't hold (the scene file is not in it): what moves the UI selection
// when a panel opens or the menu's feedbacks play.
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Example
{
    // A feedback of an MMFeedbacks that selects its target when played (the menu's return feedbacks give Start the focus).
    public class SelectFeedback : MMFeedback
    {
        public GameObject Target;

        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1.0f)
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(Target);
        }
    }

    // Selects its target when its object shows (the difficulty dialog gives Normal the focus).
    public class SelectOnEnable : MonoBehaviour
    {
        public GameObject Target;

        void OnEnable()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(Target);
        }
    }
}
