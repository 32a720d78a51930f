// Stand-in for the Corgi Engine's LevelManager (as this game had changed it): finds the level's players and checkpoints,
// puts the player at the stored point of entry or the first checkpoint, handles the player's death (reload the level in a
// boss fight, respawn at the last throne through the game's GameManager, or at the current checkpoint), this game's blade
// contact (a heart lost and a respawn at the last checkpoint), pause, and going to another level.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MoreMountains.CorgiEngine
{
    public class LevelManager : Singleton<LevelManager>, MMEventListener<CorgiEngineEvent>
    {
        public Character[] PlayerPrefabs;
        public List<Character> SceneCharacters = new List<Character>();
        public Transform[] PointsOfEntry;
        public CheckPoint DebugSpawn;
        public float RespawnDelay = 2f;
        public float BladeRespawnDelay = 1f;
        public int BladeDamage = 30;
        public float OutroFadeDuration = 1f;

        // This game's level settings.
        public bool IsBossRushScene;
        public bool IsBossRushPreFightRoom;
        public bool ReloadLevelOnPlayerDeath;
        public bool DarkPortalAllowed = true;
        public bool AddKingCameraTarget = true;
        public bool BladeContact;
        public bool cantLoseSoul;

        public List<Character> Players { get; protected set; } = new List<Character>();
        public List<CheckPoint> Checkpoints { get; protected set; } = new List<CheckPoint>();
        public CheckPoint CurrentCheckPoint { get; set; }
        public bool IsFading { get; protected set; }

        // Whole seconds played since the game started, across levels.
        public int playedTime => (int)(_playedSecondsBefore + Time.unscaledTime - _levelStartTime);

        static float _playedSecondsBefore;
        protected float _levelStartTime;

        static LevelManager() => EngineLoop.ResetHooks.Add(() => _playedSecondsBefore = 0f);

        protected override void Awake()
        {
            base.Awake();
            _levelStartTime = Time.unscaledTime;
        }

        protected virtual void OnEnable()
        {
            this.MMEventStartListening<CorgiEngineEvent>();
        }

        protected virtual void OnDisable()
        {
            this.MMEventStopListening<CorgiEngineEvent>();
        }

        protected virtual void OnDestroy()
        {
            _playedSecondsBefore += Time.unscaledTime - _levelStartTime;
        }

        protected virtual void Start()
        {
            InstantiatePlayableCharacters();
            Checkpoints = FindObjectsOfType<CheckPoint>().OrderBy(c => c.CheckPointOrder).ToList();
            CurrentCheckPoint = DebugSpawn != null ? DebugSpawn : Checkpoints.FirstOrDefault();
            SpawnPlayers();
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.LevelStart);
        }

        // The players: copies of the player prefabs when some are set, else the scene's characters named for it, else the
        // player characters found in the scene.
        protected virtual void InstantiatePlayableCharacters()
        {
            Players = new List<Character>();
            if (PlayerPrefabs != null && PlayerPrefabs.Length > 0)
            {
                foreach (var prefab in PlayerPrefabs)
                {
                    if (prefab == null) continue;
                    var player = Instantiate(prefab, transform.position, Quaternion.identity);
                    player.name = prefab.name;
                    Players.Add(player);
                }
                return;
            }
            if (SceneCharacters.Count > 0) Players.AddRange(SceneCharacters.Where(c => c != null));
            else Players.AddRange(FindObjectsOfType<Character>().Where(c => c.CharacterType == Character.CharacterTypes.Player));
        }

        protected virtual void SpawnPlayers()
        {
            if (Players.Count == 0) return;
            var player = Players[0];
            string level = SceneManager.GetActiveScene().name;
            var entry = GameLink.Call("GetPointsOfEntry", level) as PointsOfEntryStorage;
            if (entry != null && PointsOfEntry != null && entry.PointOfEntryIndex >= 0 && entry.PointOfEntryIndex < PointsOfEntry.Length
                && PointsOfEntry[entry.PointOfEntryIndex] != null)
            {
                player.transform.position = PointsOfEntry[entry.PointOfEntryIndex].position;
                player.Face(entry.FacingDirection);
                return;
            }
            // Here the player is only moved to the checkpoint. Corgi's LevelManager instead calls
            // the checkpoint's SpawnPlayer at level start, which also revives the character and
            // tells the Respawnable objects.
            if (CurrentCheckPoint != null) player.transform.position = CurrentCheckPoint.transform.position;
        }

        public virtual void SetCurrentCheckpoint(CheckPoint newCheckPoint)
        {
            if (newCheckPoint != null) CurrentCheckPoint = newCheckPoint;
        }

        // The level's enemies that can be hit, each with its colliders.
        public virtual Dictionary<Health, Collider2D[]> EnemySceneHealths()
        {
            var result = new Dictionary<Health, Collider2D[]>();
            foreach (var health in FindObjectsOfType<Health>())
            {
                var character = health.GetComponent<Character>();
                if (character != null && character.CharacterType == Character.CharacterTypes.Player) continue;
                result[health] = health.GetComponentsInChildren<Collider2D>();
            }
            return result;
        }

        #region Death and respawn

        public virtual void OnMMEvent(CorgiEngineEvent engineEvent)
        {
            if (engineEvent.EventType == CorgiEngineEventTypes.PlayerDeath && engineEvent.OriginCharacter != null)
                StartCoroutine(PlayerDeathCo(engineEvent.OriginCharacter));
        }

        public virtual void KillPlayer(Character player)
        {
            var health = player != null ? player.GetComponent<Health>() : null;
            if (health != null) health.Kill();
        }

        protected virtual IEnumerator PlayerDeathCo(Character player)
        {
            var health = player.GetComponent<Health>();
            if (health != null) health.IsRespawning = true;
            yield return new WaitForSeconds(RespawnDelay);
            if (player == null) yield break;

            if (ReloadLevelOnPlayerDeath)
            {
                GotoLevel(SceneManager.GetActiveScene().name);
                yield break;
            }
            if (GameLink.GameManager != null && GameLink.Set("MustRespawninTrhone", true))
                GameLink.Call("RespawninThrone");
            else if (CurrentCheckPoint != null)
                CurrentCheckPoint.SpawnPlayer(player);
            if (health != null) health.IsRespawning = false;
        }

        // This game's blades: the player loses a heart, plays dead for a moment and comes back at the current checkpoint.
        public virtual void PlayerTouchBlades(Character player)
        {
            var health = player != null ? player.GetComponent<Health>() : null;
            if (health == null) return;
            if (health.CurrentHealth <= BladeDamage)
            {
                player.TotalDie = true;
                KillPlayer(player);
                return;
            }
            BladeContact = true;
            player.TotalDie = false;
            health.CurrentHealth -= BladeDamage;
            player.ConditionState.ChangeState(CharacterStates.CharacterConditions.Dead);
            var controller = player.GetComponent<CorgiController>();
            if (controller != null) controller.SetForce(Vector2.zero);
            StartCoroutine(BladeRespawnCo(player, health));
        }

        protected virtual IEnumerator BladeRespawnCo(Character player, Health health)
        {
            health.IsRespawning = true;
            yield return new WaitForSeconds(BladeRespawnDelay);
            if (player == null) yield break;
            // Only the player goes back: the level's objects are not reset as after a death.
            player.Reset();
            if (CurrentCheckPoint != null)
            {
                player.transform.position = CurrentCheckPoint.transform.position;
                player.Face(CurrentCheckPoint.FacingDirection);
            }
            health.IsRespawning = false;
            BladeContact = false;
        }

        #endregion

        public virtual void ToggleCharacterPause()
        {
            foreach (var player in Players)
            {
                if (player == null || player.ConditionState == null) continue;
                if (player.ConditionState.CurrentState == CharacterStates.CharacterConditions.Paused)
                    player.ConditionState.RestorePreviousState();
                else
                    player.ConditionState.ChangeState(CharacterStates.CharacterConditions.Paused);
            }
        }

        public virtual void GotoLevel(string levelName)
        {
            CorgiEngineEvent.Trigger(CorgiEngineEventTypes.LevelEnd);
            StartCoroutine(GotoLevelCo(levelName));
        }

        protected virtual IEnumerator GotoLevelCo(string levelName)
        {
            IsFading = true;
            // This stub only waits out the outro time before loading. Corgi's LevelManager also
            // fades the screen here.
            if (OutroFadeDuration > 0f) yield return new WaitForSecondsRealtime(OutroFadeDuration);
            LoadingSceneManager.LoadScene(levelName);
        }
    }
}
