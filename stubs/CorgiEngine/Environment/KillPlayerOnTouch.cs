// Stand-in for the Corgi Engine's KillPlayerOnTouch (as this game had it, with its Activate switch): kills the player
// character that touches it, through the LevelManager; switched on while he stays in it, it kills him then.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class KillPlayerOnTouch : MonoBehaviour
    {
        public bool Activate = true;

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (!Activate || !isActiveAndEnabled) return;
            var character = collider.GetComponentInParent<Character>();
            if (character == null || character.CharacterType != Character.CharacterTypes.Player) return;
            if (character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead) return;
            LevelManager.Instance.KillPlayer(character);
        }

        protected virtual void OnTriggerStay2D(Collider2D collider) => OnTriggerEnter2D(collider);
    }
}
