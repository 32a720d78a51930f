// Stand-in for the Corgi Engine's PickableItem (as this game had it): the player character touching it picks it when
// CheckIfPickable allows, which plays the pick feedbacks, runs Pick (the game's items override it), tells onPick and puts
// the item away; an item may also pick itself after a while (AutoPickCoroutine).
using System;
using System.Collections;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class PickableItem : MonoBehaviour
    {
        public MMFeedbacks PickFeedbacks;
        public bool DisableObjectOnPick = true;
        public bool AutoPick;
        // Seconds an auto-picked item waits before it picks itself.
        public float autoPickTime;
        // Whether the item can be picked now (this game's items become pickable after a delay).
        public bool pickable = true;

        public Action onPick;

        protected Collider2D _pickingCollider;
        protected GameObject _collidingObject;
        protected Character _character;

        protected virtual void Start()
        {
            if (AutoPick) StartCoroutine(AutoPickCoroutine());
        }

        protected virtual IEnumerator AutoPickCoroutine()
        {
            yield return new WaitForSeconds(autoPickTime);
            PickFeedbacks?.PlayFeedbacks(transform.position);
            Pick();
            onPick?.Invoke();
            if (DisableObjectOnPick) gameObject.SetActive(false);
        }

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            _pickingCollider = collider;
            _collidingObject = collider.gameObject;
            PickItem();
        }

        public virtual void PickItem()
        {
            if (!pickable || !CheckIfPickable()) return;
            PickFeedbacks?.PlayFeedbacks(transform.position);
            Pick();
            onPick?.Invoke();
            if (DisableObjectOnPick) gameObject.SetActive(false);
        }

        // By default only the player's character picks items.
        protected virtual bool CheckIfPickable()
        {
            _character = _collidingObject != null ? _collidingObject.GetComponentInParent<Character>() : null;
            return _character != null && _character.CharacterType == Character.CharacterTypes.Player;
        }

        protected virtual void Pick()
        {
        }
    }
}
