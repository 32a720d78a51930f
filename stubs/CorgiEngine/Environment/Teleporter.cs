// Stand-in for the Corgi Engine's Teleporter: a zone that sends the character entering it to its destination teleporter.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Unlike Corgi Engine's Teleporter, which builds on ButtonActivated and can be set to wait for
    /// a button press, this stub moves the traveller as soon as it enters.
    /// </summary>
    public class Teleporter : MonoBehaviour
    {
        public Teleporter Destination;
        public bool OnlyAffectsPlayer = true;
        public Vector3 ExitOffset;

        protected readonly System.Collections.Generic.List<Transform> _ignoreList = new System.Collections.Generic.List<Transform>();

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (Destination == null || !isActiveAndEnabled) return;
            var character = collider.GetComponentInParent<Character>();
            if (OnlyAffectsPlayer && (character == null || character.CharacterType != Character.CharacterTypes.Player)) return;
            Transform traveller = character != null ? character.transform : collider.transform;
            if (_ignoreList.Contains(traveller)) return;
            Destination.AddToIgnoreList(traveller);
            traveller.position = Destination.transform.position + Destination.ExitOffset;
        }

        protected virtual void OnTriggerExit2D(Collider2D collider)
        {
            var character = collider.GetComponentInParent<Character>();
            _ignoreList.Remove(character != null ? character.transform : collider.transform);
        }

        // The one arriving here is not sent back at once.
        public virtual void AddToIgnoreList(Transform traveller)
        {
            if (!_ignoreList.Contains(traveller)) _ignoreList.Add(traveller);
        }
    }
}
