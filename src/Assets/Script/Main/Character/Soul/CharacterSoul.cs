/*
 * Keeps track of whether the character holds its soul and persists that state through ESAsync
 * keys. A background loop records the last grounded, stable position, and when a hit lands, the
 * container on or around the instigator is remembered. On total death LoseSoul either places a
 * soul item at the safe position or hands the soul to that container, stashing the current dark
 * matter and zeroing it. Start rebuilds this state from the saved keys. RecoverSoul restores the
 * stashed dark matter while RecoverSoulFromKeeper discards it; both clear the world item, the
 * container and the saved soul keys.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

public class CharacterSoul : MonoBehaviour {
    [Header("Prefabs")]
    [SerializeField]
    private CharacterSoulItem characterSoulItem;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks loseSoulFeedbacks;

    [SerializeField]
    private MMFeedbacks recoverSoulFeedbacks;

    [ShowNativeProperty]
    public bool HasSoul { get; private set; }

    public Vector3? OverrideSoulSpawn {
        get => _overrideSoulSpawn;
        // Setting an override refreshes the safe position at once, even when the character is
        // airborne. While it is set, LoseSoul drops a world item instead of using a hit container.
        set {
            _overrideSoulSpawn = value;
            UpdateSoulPosition();
        }
    }

    public string SoulScene => _soulScene;

    private int playerID;
    private Player _player;
    private Vector3? _overrideSoulSpawn;
    private DarkMatterHUD _darkMatterHud;
    private TestMapScript _mapUI;
    private CorgiController _corgiController;
    private Character _character;
    private Health _health;
    private int? _darkMatter;
    /// <summary>
    /// This only lives from a hit until this component's next Update, so a container counts only
    /// when the death comes before that Update.
    /// </summary>
    private CharacterSoulContainer _lastCharacterSoulContainer;
    private string _lastSoulContainerKey;
    private string _lastSafeScene;
    private Vector3 _lastSafePosition;
    private Vector3 _soulWorldPosition;
    private string _soulScene;
    private readonly List<CharacterSoulContainer> _soulContainersInScene = new List<CharacterSoulContainer>();

    private void Awake() {
        _darkMatterHud = FindObjectOfType<DarkMatterHUD>(true);
        _mapUI = FindObjectOfType<TestMapScript>(true);
        _corgiController = GetComponent<CorgiController>();
        _character = GetComponent<Character>();
        if (TryGetComponent(out _health)) {
            _health.OnHitDamage += OnHitDamage;
            _health.OnDeath += OnDeath;
        }
    }

    private void Start() {
        _player = ReInput.players.GetPlayer(playerID);
        // The dark-matter key existing means the soul was lost in a saved session; its presence,
        // not its value, decides HasSoul.
        if (ESAsync.KeyExists("CharacterSoul.DarkMatter")) {
            _darkMatter = ESAsync.Load("CharacterSoul.DarkMatter", 0);
        }
        _lastSafeScene = ESAsync.Load("CharacterSoul.SoulScene", string.Empty);
        _lastSoulContainerKey = ESAsync.Load("CharacterSoul.Container", "NONE");
        _lastSafePosition = ESAsync.Load("CharacterSoul.SoulPosition", default(Vector3));
        _soulWorldPosition = _lastSafePosition;
        _soulScene = _lastSafeScene;
        if (_darkMatter.HasValue) {
            HasSoul = false;
            // The item is respawned only in the scene it was lost in and only when no container
            // holds it (the container key defaults to NONE). A zero position is treated as unset
            // and skipped.
            if (SceneManager.GetActiveScene().name.Equals(_lastSafeScene) && _lastSoulContainerKey.Equals("NONE")) {
                if (_lastSafePosition != default(Vector3))
                    Instantiate(characterSoulItem, _lastSafePosition, Quaternion.identity);
            }

            // This mirrors LoseSoul's effects, so the loaded game shows the same lost-soul state.
            GameManager.Instance.currentDarkMatter = 0;
            KingVariables._characterHealing.BrokenLoads = true;
            recoverSoulFeedbacks?.StopFeedbacks();
            KingVariables._lostSoulAnim.SetBool(AnimatorLostSoul, true);
            loseSoulFeedbacks?.PlayFeedbacks();
        } else {
            HasSoul = true;
            KingVariables._characterHealing.BrokenLoads = false;
            KingVariables._lostSoulAnim.SetBool(AnimatorLostSoul, false);
        }

        _soulContainersInScene.Clear();
        // The list is captured once here; containers created later in the scene are not searched
        // by GetSoulWorldPosition.
        _soulContainersInScene.AddRange(FindObjectsOfType<CharacterSoulContainer>());
        StartCoroutine(SavePosition());
    }

    private void Update() {
        _lastCharacterSoulContainer = null;
    }

    private IEnumerator SavePosition() {
        // Checks every frame until the character has its soul, is not totally dead, is grounded
        // and is off moving platforms. It then records the position and waits half a second. While
        // the soul is lost nothing is recorded.
        while (isActiveAndEnabled) {
            yield return new WaitUntil(() =>
                HasSoul && !_character.TotalDie && !_corgiController.State.OnAMovingPlatform && _corgiController.State.IsGrounded);
            UpdateSoulPosition();
            yield return new WaitForSeconds(0.5f);
        }
    }

    private void UpdateSoulPosition() {
        _lastSafeScene = SceneManager.GetActiveScene().name;
        _lastSafePosition = _overrideSoulSpawn ?? transform.position;
    }

    public Vector3 GetSoulWorldPosition() {
        // The first container found at Start that holds the soul wins. With none, DefaultIfEmpty
        // yields the stored position, e.g. the point where a world item was dropped.
        return _soulContainersInScene.Where(c => c.HasSoul).Select(c => c.transform.position).DefaultIfEmpty(_soulWorldPosition).FirstOrDefault();
    }

    private static readonly int AnimatorSaturation = Animator.StringToHash("Saturation");
    private static readonly int AnimatorLostSoul = Animator.StringToHash("LostSoul");

    private void OnHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration, float invincibilityDuration) {
        if (!HasSoul) {
            return;
        }

        // Children are searched first, including inactive ones, then parents; an extension found
        // the same way points to its container. When nothing is found the reference stays null and
        // LoseSoul drops a world item.
        _lastCharacterSoulContainer = instigator.GetComponentInChildren<CharacterSoulContainer>(true);
        if (_lastCharacterSoulContainer == null)
            _lastCharacterSoulContainer = instigator.GetComponentInParent<CharacterSoulContainer>();
        if (_lastCharacterSoulContainer == null) {
            var extension = instigator.GetComponentInChildren<CharacterSoulContainerExtension>(true);
            if (extension == null)
                extension = instigator.GetComponentInParent<CharacterSoulContainerExtension>();
            if (extension != null)
                _lastCharacterSoulContainer = extension.SoulContainer;
        }
    }

    private void OnDeath() {
        // Ordinary deaths leave the soul; only a total death loses it.
        if (!_character.TotalDie)
            return;

        LoseSoul();
    }

    [Button("Perder Alma")]
    public void LoseSoul() {
        // A level flag or the PersistentSoul perk prevents the loss entirely, leaving HasSoul and
        // dark matter untouched.
        if (LevelManager.Instance.cantLoseSoul || KingPerks.Perks[KingPerks.PerkId.PersistentSoul].Acquired) {
            return;
        }

        if (!HasSoul) {
            return;
        }

        HasSoul = false;
        // The current dark matter is stashed, e.g. 120, and both the live value and the saved
        // DarkMatter.CurrentDarkMatter become 0 below.
        _darkMatter = GameManager.Instance.currentDarkMatter;

        if (_lastCharacterSoulContainer == null || _overrideSoulSpawn != null) {
            // 如果没有设置上次安全位置的话就设置为玩家当前位置
            if (_lastSafePosition == default(Vector3))
                _lastSafePosition = transform.position;
            Instantiate(characterSoulItem, _lastSafePosition, Quaternion.identity);
            _soulWorldPosition = _lastSafePosition;
            _mapUI.ShowMonoSoul(_lastSafePosition);
        } else {
            _lastCharacterSoulContainer.TakeSoul();
            // The container's FileKey replaces NONE in the save, which is what stops Start from
            // respawning a world item.
            ESAsync.Save("CharacterSoul.Container", _lastCharacterSoulContainer.FileKey);
            _soulWorldPosition = _lastCharacterSoulContainer.transform.position;
        }

        _soulScene = SceneManager.GetActiveScene().name;
        ESAsync.Save("CharacterSoul.DarkMatter", _darkMatter.Value);
        ESAsync.Save("CharacterSoul.SoulScene", _soulScene);
        ESAsync.Save("CharacterSoul.SoulPosition", _soulWorldPosition);
        ESAsync.Save("DarkMatter.CurrentDarkMatter", 0);
        _mapUI.ShowMonoSoul(_soulWorldPosition);
        GameManager.Instance.currentDarkMatter = 0;
        KingVariables._characterHealing.BrokenLoads = true;
        recoverSoulFeedbacks?.StopFeedbacks();
        KingVariables._lostSoulAnim.SetBool(AnimatorLostSoul, true);
        loseSoulFeedbacks?.PlayFeedbacks();
    }

    [Button("Recuperar Alma")]
    public void RecoverSoul() {
        if (HasSoul) {
            return;
        }

        HasSoul = true;
        DestroySoulFormWorld();
        ResetSoulContainer();

        // This assigns rather than adds: with 120 stashed and 30 gathered since, currentDarkMatter
        // becomes 120.
        if (_darkMatter != null) {
            GameManager.Instance.currentDarkMatter = _darkMatter.Value;
        }

        _darkMatter = null;
        _lastSafeScene = string.Empty;
        _lastSafePosition = default(Vector3);
        ESAsync.Save("DarkMatter.CurrentDarkMatter", GameManager.Instance.currentDarkMatter);
        // Deleting the dark-matter key is what makes the next Start treat the soul as held.
        ESAsync.DeleteKey("CharacterSoul.DarkMatter");
        ESAsync.DeleteKey("CharacterSoul.SoulScene");
        ESAsync.DeleteKey("CharacterSoul.SoulPosition");
        ESAsync.DeleteKey("CharacterSoul.Container");
        _darkMatterHud.LevelUp(0.5f);
        _mapUI.HideMonoSoul();
        KingVariables._characterHealing.BrokenLoads = false;
        loseSoulFeedbacks?.StopFeedbacks();
        KingVariables._lostSoulAnim.SetBool(AnimatorLostSoul, false);
        recoverSoulFeedbacks?.PlayFeedbacks();
    }

    public void RecoverSoulFromKeeper() {
        if (HasSoul) {
            return;
        }

        HasSoul = true;
        DestroySoulFormWorld();
        ResetSoulContainer();

        // Unlike RecoverSoul, this discards the stash and sets the live dark matter to 0.
        GameManager.Instance.currentDarkMatter = 0;
        ESAsync.Save("DarkMatter.CurrentDarkMatter", GameManager.Instance.currentDarkMatter);

        _darkMatter = null;
        _lastSafeScene = string.Empty;
        _lastSafePosition = default(Vector3);
        ESAsync.DeleteKey("CharacterSoul.DarkMatter");
        ESAsync.DeleteKey("CharacterSoul.SoulScene");
        ESAsync.DeleteKey("CharacterSoul.SoulPosition");
        ESAsync.DeleteKey("CharacterSoul.Container");
        _darkMatterHud.LevelUp(0.5f);
        _mapUI.HideMonoSoul();
        KingVariables._characterHealing.BrokenLoads = false;
        loseSoulFeedbacks?.StopFeedbacks();
        KingVariables._lostSoulAnim.SetBool(AnimatorLostSoul, false);
        recoverSoulFeedbacks?.PlayFeedbacks();
    }

    private void DestroySoulFormWorld() {
        var soulInWorlds = FindObjectsOfType<CharacterSoulItem>();
        // Every active soul item in the loaded scenes is removed, not just one spawned by this
        // component.
        foreach (var soulPrefab in soulInWorlds) {
            Destroy(soulPrefab.gameObject);
        }
    }

    private void ResetSoulContainer() {
        // Only the first container holding the soul is restored; the loop stops there.
        var containers = FindObjectsOfType<CharacterSoulContainer>();
        foreach (var container in containers) {
            if (container.HasSoul) {
                container.RecoverSoul();
                break;
            }
        }
    }
}
