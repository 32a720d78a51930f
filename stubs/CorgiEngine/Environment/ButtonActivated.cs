// Stand-in for the Corgi Engine's ButtonActivated: a zone that the player character enters; the Rewired interact button
// (or entering, with auto activation) triggers its action, limited to a number of uses; the prompt is shown while inside.
using MoreMountains.Feedbacks;
using Rewired;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Polls Rewired action 26 in its own Update while a character in Normal condition is inside,
    /// where the engine's zone is activated through the character's CharacterButtonActivation
    /// ability and the InputManager.
    /// </summary>
    public class ButtonActivated : MonoBehaviour
    {
        public const int InteractAction = 26;

        public bool AutoActivation;
        public bool RequiresPlayerType = true;
        public int NumberOfActivations;
        public GameObject ButtonPrompt;
        public bool UseVisualPrompt = true;
        public MMFeedbacks ActivationFeedback;
        public MMFeedbacks DeniedFeedback;

        public int ActivationsDone { get; protected set; }
        public bool ZoneEnabled { get; protected set; } = true;

        protected Character _characterInside;

        protected virtual void Update()
        {
            if (!ZoneEnabled || _characterInside == null || AutoActivation) return;
            if (_characterInside.ConditionState.CurrentState != CharacterStates.CharacterConditions.Normal) return;
            var player = ReInput.players.GetPlayer(0);
            if (player != null && player.GetButtonDown(InteractAction)) TriggerButtonAction();
        }

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (!ZoneEnabled) return;
            var character = collider.GetComponentInParent<Character>();
            if (character == null || RequiresPlayerType && character.CharacterType != Character.CharacterTypes.Player) return;
            _characterInside = character;
            if (AutoActivation) TriggerButtonAction();
            else ShowPrompt();
        }

        protected virtual void OnTriggerExit2D(Collider2D collider)
        {
            var character = collider.GetComponentInParent<Character>();
            if (character == null || character != _characterInside) return;
            _characterInside = null;
            HidePrompt();
        }

        public virtual void TriggerButtonAction()
        {
            ActivateZone();
        }

        public virtual void ActivateZone()
        {
            if (!ZoneEnabled) return;
            if (NumberOfActivations > 0 && ActivationsDone >= NumberOfActivations)
            {
                PromptError();
                return;
            }
            ActivationsDone++;
            ActivationFeedback?.PlayFeedbacks(transform.position);
            if (NumberOfActivations > 0 && ActivationsDone >= NumberOfActivations) DisableZone();
        }

        public virtual void ShowPrompt()
        {
            if (UseVisualPrompt && ButtonPrompt != null) ButtonPrompt.SetActive(true);
        }

        public virtual void HidePrompt()
        {
            if (ButtonPrompt != null) ButtonPrompt.SetActive(false);
        }

        public virtual void PromptError()
        {
            DeniedFeedback?.PlayFeedbacks(transform.position);
        }

        public virtual void DisableZone()
        {
            ZoneEnabled = false;
            HidePrompt();
            foreach (var collider in GetComponents<Collider2D>()) collider.enabled = false;
        }

        public virtual void EnableZone()
        {
            ZoneEnabled = true;
            foreach (var collider in GetComponents<Collider2D>()) collider.enabled = true;
        }
    }
}
