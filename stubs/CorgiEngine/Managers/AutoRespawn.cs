// Stand-in for the Corgi Engine's AutoRespawn (as this game had it): a killed object is put away and comes back, alive and
// at its first position, when the player respawns at a checkpoint (or by itself after AutoRespawnDuration); an object still
// alive then is put back in place and healed. This game's instant heal-and-place and revive, and the OnReset hook.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public class AutoRespawn : MonoBehaviour, Respawnable
    {
        public bool RespawnOnPlayerRespawn = true;
        public float AutoRespawnDuration;
        public bool RepositionToInitOnPlayerRespawn = true;

        public Action OnReset;

        public bool Killed { get; protected set; }

        protected Vector3 _initialPosition;
        protected Quaternion _initialRotation;
        protected bool _initialFacingRight = true;
        protected bool _initialized;
        protected float _reviveAt = float.PositiveInfinity;

        static readonly List<AutoRespawn> timed = new List<AutoRespawn>();

        static AutoRespawn()
        {
            EngineLoop.AfterUpdate.Add(ReviveTimed);
            EngineLoop.ResetHooks.Add(timed.Clear);
        }

        // Inactive objects run no coroutines: the timed revivals are kept here and checked after each frame's updates.
        static void ReviveTimed()
        {
            foreach (var respawn in timed.ToArray())
            {
                if (respawn == null) { timed.Remove(respawn); continue; }
                if (Time.time >= respawn._reviveAt) respawn.Revive();
            }
        }

        protected virtual void Start()
        {
            if (!_initialized) Initialize();
        }

        public virtual void Initialize()
        {
            _initialPosition = transform.position;
            _initialRotation = transform.rotation;
            var character = GetComponent<Character>();
            if (character != null) _initialFacingRight = character.IsFacingRight;
            _initialized = true;
        }

        // Puts the dead object away until its respawn.
        public virtual void Kill()
        {
            if (!_initialized) Initialize();
            Killed = true;
            if (AutoRespawnDuration > 0f)
            {
                _reviveAt = Time.time + AutoRespawnDuration;
                if (!timed.Contains(this)) timed.Add(this);
            }
            gameObject.SetActive(false);
        }

        public virtual void OnPlayerRespawn(CheckPoint checkpoint, Character player)
        {
            if (!RespawnOnPlayerRespawn || !enabled && !Killed) return;
            if (Killed || !gameObject.activeSelf) Revive();
            else if (RepositionToInitOnPlayerRespawn) HealAndPositionInstant();
        }

        public virtual void Revive()
        {
            if (!_initialized) Initialize();
            timed.Remove(this);
            _reviveAt = float.PositiveInfinity;
            Killed = false;
            PlaceAtStart();
            gameObject.SetActive(true);
            var health = GetComponent<Health>();
            if (health != null) health.Revive();
            OnReset?.Invoke();
        }

        // This game's throne rest: an enemy still alive goes back to its place with its health full.
        public virtual void HealAndPositionInstant()
        {
            if (!_initialized) Initialize();
            PlaceAtStart();
            var health = GetComponent<Health>();
            if (health != null) health.ResetHealthToMaxHealth();
            OnReset?.Invoke();
        }

        public virtual void ReviveEnemiesInstant()
        {
            Revive();
        }

        protected virtual void PlaceAtStart()
        {
            transform.SetPositionAndRotation(_initialPosition, _initialRotation);
            var controller = GetComponent<CorgiController>();
            if (controller != null) controller.Reset();
            var character = GetComponent<Character>();
            if (character != null)
            {
                character.Reset();
                character.Face(_initialFacingRight ? Character.FacingDirections.Right : Character.FacingDirections.Left);
            }
        }

        protected virtual void OnDestroy()
        {
            timed.Remove(this);
        }
    }
}
