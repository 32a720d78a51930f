// Stand-in for the Corgi Engine's CheckPoint (as this game had it, with its thrones): the player passing through it makes
// it the level's current checkpoint; SpawnPlayer brings the player back to life here and tells the level's Respawnable
// objects, then raises the Respawn event.
using MoreMountains.Feedbacks;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    public interface Respawnable
    {
        void OnPlayerRespawn(CheckPoint checkpoint, Character player);
    }

    public class CheckPoint : MonoBehaviour
    {
        public int CheckPointOrder;
        public Character.FacingDirections FacingDirection = Character.FacingDirections.Right;
        public MMFeedbacks CheckPointActivatedFeedback;

        // This game's thrones (save points) and mini thrones.
        public bool throne;
        public string throneName;
        public bool miniThrone;

        public virtual void SpawnPlayer(Character player)
        {
            if (player == null) return;
            player.RespawnAt(transform, FacingDirection);
            foreach (var mb in FindObjectsOfType<MonoBehaviour>(true))
                if (mb is Respawnable respawnable) respawnable.OnPlayerRespawn(this, player);
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.Respawn, player);
        }

        // Makes this the level's current checkpoint for the player (walking through it, or this game's teleport arrow).
        public virtual void SetCheckPoint(Character character)
        {
            if (character == null || character.CharacterType != Character.CharacterTypes.Player) return;
            var levelManager = LevelManager.Instance;
            if (levelManager.CurrentCheckPoint == this) return;
            levelManager.SetCurrentCheckpoint(this);
            CheckPointActivatedFeedback?.PlayFeedbacks(transform.position);
        }

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            var character = collider.GetComponentInParent<Character>();
            if (character != null) SetCheckPoint(character);
        }
    }
}
