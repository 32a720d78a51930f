/*
 * Runs the player's bow. Each frame it can start an aim when the bow button is pressed and steer a
 * crosshair and shoot point from mouse or stick. It fires the selected arrow prefab on release or
 * when the aim timer runs out, and slows time while aiming. Shots draw from a small array of
 * cooldown slots, which one long-running coroutine refills, and they cost blood resource taken
 * through the shared KingVariables and KingPerks state that most branches read. A separate button
 * teleports the character to the nearest crystal arrow in range and fires any checkpoints and
 * level doors crossed on the way. Update's call order matters: the blood-arrow level is decided
 * before SetArrow picks the prefab and bow.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using FluffyUnderware.DevTools.Extensions;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Rewired;
using Scripts.Controller;
using Scripts.Controller.AchievementControllers;
using UnityEngine;

/// <summary>
/// Needs a Rigidbody2D and a BoxCollider2D on the same object, and a CorgiController, Character and
/// SkillController on a parent. The arrows and bows arrays must hold an entry for every arrow index
/// that can be saved.
/// </summary>
public class BowController : MonoBehaviour
{
    /// <summary>
    /// Animator parameter hashes are computed once, so each SetBool, SetInteger and SetTrigger call
    /// skips a string lookup.
    /// </summary>
    private static readonly int KingAnimatorDeath = Animator.StringToHash("Dead");
    private static readonly int KingAnimatorTeleport = Animator.StringToHash("Teleport");
    private static readonly int MinionAnimatorArrow = Animator.StringToHash("arrow");
    private static readonly int MinionAnimatorAiming = Animator.StringToHash("aiming");
    private static readonly int MinionAnimatorBlood1 = Animator.StringToHash("Blood1");
    private static readonly int MinionAnimatorBlood2 = Animator.StringToHash("Blood2");
    private static readonly int MinionAnimatorBlood3 = Animator.StringToHash("Blood3");
    private static readonly int MinionAnimatorBlood4 = Animator.StringToHash("Blood4");
    private static readonly int BloodArrowAnimatorBloodLevel = Animator.StringToHash("bloodLevel");

    public delegate void OnSpawnCrystalArrowDelegate(GameObject arrow);

    /// <summary>
    /// Static, so one setting holds for every instance. Only TryAutoAim reads it, when the aim
    /// input is zero.
    /// </summary>
    public static bool AutoAim = false;


    /// <summary>
    /// Bow activation needs at least one of the light, crystal, dark or blood flags to be set.
    /// </summary>
    [Header("Skills permitted")] public bool lightArrowPermitted;

    public bool crystalArrowPermitted;

    public bool darkArrowPermitted;

    public bool bloodArrowPermitted;

    public bool trueVisionArrowPermitted;

    public bool freeArrowOnAerialRecoverPerk;


    [Header("Aim")] [SerializeField]
    private float thresholdInputAngle;

    [SerializeField]
    private float deadInputAngle;

    [SerializeField]
    private float multiShotAngle;

    [SerializeField]
    private float inverseTPTimeScale = 0.5f;

    [SerializeField]
    private float inverseTPTimeInBulletTime = 0.5f;

    [Header("CoolDown")]
    [SerializeField]
    private int shotAmount;

    [SerializeField]
    private float shotCoolDown;

    [SerializeField]
    private float globalCoolDown;

    /// <summary>
    /// Every shot's blood cost, passed through KingPerks.CheckFinalBloodCost both for the check in
    /// ActivateBow and for the charge in Shoot. Blood arrows pay it on top of their level cost.
    /// </summary>
    public float shotBloodCost;

    [SerializeField] private float _bigBloodCostPercent = 0.5f;

    [SerializeField]
    private float freeShotChance;


    [Header("Teleport")] [SerializeField]
    private float teleportRange;

    [SerializeField]
    private float teleportTimeWindow;


    [Header("Dark Arrow")] [SerializeField]
    private ArrowBouncingMissileController darkArrowPrefab;

    [SerializeField] private Bow darkBow;


    /// <summary>
    /// Level costs add up. Reaching level 3 needs the sum of the first three costs, and a level-3
    /// shot consumes that sum. With costs 10, 15, 20 and 25, the totals are 10, 25, 45 and 70.
    /// </summary>
    [Header("Blood Arrow")] public int bloodArrowLvl1Cost;

    /// <summary>
    /// Written into the arrow's DamageOnTouch when a shot is made at the matching level.
    /// </summary>
    [SerializeField] private int bloodArrowLvl1Damage;
    public int bloodArrowLvl2Cost;

    [SerializeField] private int bloodArrowLvl2Damage;
    public int bloodArrowLvl3Cost;

    [SerializeField] private int bloodArrowLvl3Damage;
    public int bloodArrowLvl4Cost;

    [SerializeField] private int bloodArrowLvl4Damage;

    /// <summary>
    /// Its GameObject is what gets spawned, and its Animator receives the blood level on each shot.
    /// </summary>
    [SerializeField] private Animator bloodArrowPrefab;

    [SerializeField] private Bow bloodBow;

    /// <summary>
    /// Restarted each time the level rises above 1. The first level plays the blood bow's change
    /// feedback instead.
    /// </summary>
    [SerializeField] private MMFeedbacks bloodArrowLevelUpFeedbacks;

    [SerializeField] private MMFeedbacks bloodArrowNotEnoughBloodFeedbacks;


    [Header("Ghost Arrow")] [SerializeField]
    private GameObject ghostArrowPrefab;

    [SerializeField] private Bow ghostBow;


    [Header("Celestial Arrow")] [SerializeField]
    private GameObject celestialDivineArrowPrefab;

    [SerializeField] private GameObject celestialDarkArrowPrefab;


    [Header("Power Arrow")] [SerializeField]
    private float powerArrowMinTimeAiming;

    [SerializeField]
    private bool undefinedAimDuration;

    [SerializeField] private GameObject powerDivineArrowPrefab;

    [SerializeField] private GameObject powerDarkArrowPrefab;


    [Header("References")] [SerializeField]
    private GameObject[] arrows;

    [SerializeField] private Bow[] bows;

    /// <summary>
    /// Crosshair root, shown and rotated only while aiming.
    /// </summary>
    [SerializeField] private GameObject crossFather;

    /// <summary>
    /// Moved on each aiming frame to half the aim vector from this transform; arrows spawn here.
    /// </summary>
    [SerializeField] private Transform shootPoint;

    [SerializeField] private bool vibrationInTeleport;

    public Rigidbody2D Rigidbody2D => _rigidbody2D;

    public BoxCollider2D BoxCollider2D => _boxCollider2D;
    public bool TryingTeleport => _tryingTeleport;

    public bool Teleporting
    {
        get => _teleporting;
        set => _teleporting = value;
    }

    public bool InsideDark { get; private set; }

    public bool IsAiming { get; private set; }

    /// <summary>
    /// Array.Resize keeps the values of existing slots and adds new slots at 0. Growing from 2 to 3
    /// leaves the new slot empty until the reload coroutine fills it.
    /// </summary>
    public int ShotAmount
    {
        get => shotAmount;
        set
        {
            shotAmount = value;
            System.Array.Resize(ref _coolDowns, value);
        }
    }

    public int SelectedArrowIndex => _selectedArrowIndex;

    public bool BloodArrow => _bloodArrow;
    /// <summary>
    /// The player's toggle, which SetArrow saves, counts only when dark arrows are permitted.
    /// </summary>
    public bool CanUseDarkArrow => darkArrowPermitted && _darkArrowEnabled;

    public float ShotCoolDown
    {
        get => shotCoolDown;
        set => shotCoolDown = value;
    }

    public float[] CoolDowns => _coolDowns;

    /// <summary>
    /// A slot is ready at 1, and values below 1 show refill progress. One ready slot is enough to
    /// start an aim.
    /// </summary>
    private bool CoolDownFree => _coolDowns.Any(f => f >= 1f);

    public GameObject minionTarget;
    public GameObject bowTarget;

    private Rigidbody2D _rigidbody2D;
    private BoxCollider2D _boxCollider2D;
    private CorgiController _controller;
    private Character _character;
    private SkillController _skillController;
    private MouseAimingHUD _mouseAimingHUD;

    /// <summary>
    /// These track the ParryShield window so that an overlapping teleport can extend it; see
    /// DamageAfterTPCoroutine.
    /// </summary>
    private bool damageAfterTPInProgress;
    private bool newTP;

    private bool _tryingTeleport;
    private bool _teleporting;

    private GameObject _selectedArrow;
    private Bow _selectedBow;
    private Bow _lastSelectedBow;
    private Vector2 _bowInitialInput;
    private Vector2 _aim;
    private Vector2 _angleShootPoint;
    private int _selectedArrowIndex;
    private float _rotationShootPointZ;

    /// <summary>
    /// Starts true so the selected bow's change feedback plays on the first SetArrow.
    /// </summary>
    private bool _justSwitchArrow = true;
    private bool _canMoveCrossHair;
    private bool _canAim;
    /// <summary>
    /// False on the first aiming frame, so a release in that same frame can't fire. It is set true
    /// at the end of each aiming frame.
    /// </summary>
    private bool _canShoot;
    /// <summary>
    /// Cleared while ActivateBowCoroutine runs, so a second press can't start another one.
    /// </summary>
    private bool _canActivateBow = true;
    private bool _isButtonPressed;

    private Quaternion _arrowRotation;

    private LayerMask _tpArrowCheckPointMask;
    private LayerMask _tpArrowDoorToZoneMask;
    /// <summary>
    /// Shared 30-entry buffer for the non-allocating raycasts in FireCheckPoints and
    /// FireDoorToZone. Any hits past 30 are dropped.
    /// </summary>
    private RaycastHit2D[] _tpArrowHits;

    private int playerID;
    private Player _player;
    private float[] _coolDowns;
    private bool BowButtonDown => _player.GetButtonDown(RewiredConsts.Action.Bow) || _player.GetButtonDown(RewiredConsts.Action.MouseBow);
    private bool BowButtonUp => _player.GetButtonUp(RewiredConsts.Action.Bow) || _player.GetButtonUp(RewiredConsts.Action.MouseBow);
    private bool BowButton => _player.GetButton(RewiredConsts.Action.Bow) || _player.GetButton(RewiredConsts.Action.MouseBow);
    private bool _coolDownReloadPaused;
    private bool _shotInTheAir;
    /// <summary>
    /// Kept so that InitializeCoolDowns can stop the running reload loop before it starts a new
    /// one.
    /// </summary>
    private Coroutine _coolDownCoroutine;

    private LayerMask _darkLayer;


    private bool _bloodArrow;
    private bool _onCdReloadOne;


    /// <summary>
    /// While true, SetArrow does nothing and leaves the prefab, bow and minion state as they are.
    /// </summary>
    [HideInInspector] public bool _gettingBloodArrow;
    public OnSpawnCrystalArrowDelegate OnSpawnCrystalArrow;
    /// <summary>
    /// 0 means no blood arrow. CheckBloodArrow raises it by one step per press, up to 4.
    /// </summary>
    private int _bloodArrowLevel;
    private float _timeStartAiming;
    private bool _darkArrowEnabled;

    private void Awake()
    {
        _rigidbody2D = GetComponent<Rigidbody2D>();
        _boxCollider2D = GetComponent<BoxCollider2D>();

        _tpArrowCheckPointMask = LayerMask.GetMask("Default");
        _tpArrowDoorToZoneMask = LayerMask.GetMask("Default");
        _tpArrowHits = new RaycastHit2D[30];

        _darkLayer = LayerMask.GetMask("Dark");

        // These are static fields, which outlive a scene, so they are cleared here. That way no
        // arrow or mask slot registered before this controller woke stays in them.
        NewCrystalArrowController.CrystalArrows.Clear();
        scrMaterialArrowTrueVision.arrow1 = null;
        scrMaterialArrowTrueVision.maskPosition1 = Vector3.negativeInfinity;
        scrMaterialArrowTrueVision.maskStatus1 = .01f;
        scrMaterialArrowTrueVision.arrow2 = null;
        scrMaterialArrowTrueVision.maskPosition2 = Vector3.negativeInfinity;
        scrMaterialArrowTrueVision.maskStatus2 = .01f;
        scrMaterialArrowTrueVision.arrow3 = null;
        scrMaterialArrowTrueVision.maskPosition3 = Vector3.negativeInfinity;
        scrMaterialArrowTrueVision.maskStatus3 = .01f;

        // Creates the slots at 0 and starts the reload loop, which fills them all once the
        // character isn't dead.
        InitializeCoolDowns();
    }

    private void Start()
    {
        _controller = GetComponentInParent<CorgiController>();
        _character = GetComponentInParent<Character>();
        _skillController = GetComponentInParent<SkillController>();
        // playerID keeps its default of 0 in this class, so this is Rewired player 0.
        _player = ReInput.players.GetPlayer(playerID);

        // The saved arrow index, 0 by default, chooses the starting arrow and bow, so it must be a
        // valid index into both arrays.
        _selectedArrowIndex = ESAsync.Load("BowController.CurrentArrowIndex", 0);

        _selectedArrow = arrows[_selectedArrowIndex];
        _selectedBow = bows[_selectedArrowIndex];

        _lastSelectedBow = _selectedBow;

        // The dark-arrow toggle that SetArrow saves; it defaults to on.
        _darkArrowEnabled = ESAsync.Load("BowController.DarkArrowEnabled", true);

        // Includes inactive objects. AimAndShoot uses the result on every aiming frame, so a
        // MouseAimingHUD must exist in the scene.
        _mouseAimingHUD = FindObjectOfType<MouseAimingHUD>(true);
    }

    private void OnEnable()
    {
        // Releases the pause set in OnDisable. While the component runs, CheckCoolDownReloadPause
        // overwrites this flag every frame.
        _coolDownReloadPaused = false;
    }

    private void OnDisable()
    {
        _coolDownReloadPaused = true;
    }

    private void Update()
    {
        // ActivateBow can start an aim before AimAndShoot reads input. BulletTime runs after a
        // shot has cleared IsAiming, so it doesn't undo the time scale set after that shot.
        // CheckBloodArrow changes the level and bow before SetArrow picks the prefab.
        ActivateBow();
        AimAndShoot();
        BulletTime();
        TeleportClosesArrow();
        CheckBloodArrow();
        SetArrow();
        CheckCoolDownReloadPause();
    }

    private void LateUpdate()
    {
        // Runs after Update code has applied forces and cancels any vertical force for the frame,
        // so the character doesn't drift while teleporting.
        if (_teleporting)
            _controller.SetVerticalForce(0);
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // Inside dark, the bow is blocked unless the light arrow is selected and dark arrows can
        // be used. The rule is checked again on every physics step while the overlap lasts, so
        // toggling dark arrows takes effect without leaving the area.
        if (_darkLayer.Match(other))
            InsideDark = _selectedArrowIndex != 0 || !CanUseDarkArrow;
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (_darkLayer.Match(other))
            InsideDark = false;
    }

    /// <summary>
    /// Starting an aim needs all of these in the same frame: a bow button press, a ready cooldown
    /// slot, the Normal condition, being outside dark, no skill in progress, enough blood for a
    /// plain shot and the king alive. Blood-arrow costs are checked later, in CheckBloodArrow.
    /// </summary>
    private void ActivateBow()
    {
        if (!lightArrowPermitted && !crystalArrowPermitted && !darkArrowPermitted && !bloodArrowPermitted)
            return;

        if (BowButtonDown && CoolDownFree && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal &&
            !InsideDark && !KingVariables._skillController.SkillInProgress &&
            KingVariables._characterHealing.HaveEnough(KingPerks.CheckFinalBloodCost(shotBloodCost)) && !KingVariables._kingAnimator.GetBool(KingAnimatorDeath))
        {
            // Set before the _canActivateBow test. AimAndShoot needs this flag before a release
            // can fire.
            _isButtonPressed = true;

            if (_canActivateBow) {
                if (KingVariables._minion != null)
                    StartCoroutine(KingVariables._minion.SetBowTarget());
                StartCoroutine(ActivateBowCoroutine());
            }
        }
    }

    /// <summary>
    /// Starts an aim. Unless the aim ends first, it fires automatically when the aim timer runs
    /// out. The timer counts Time.unscaledDeltaTime, so the 0.2 bullet-time scale doesn't stretch
    /// it: with two extra bullet-time perks, aimDuration is 1.5 + 0.5 × 2 = 2.5 real seconds.
    /// </summary>
    private IEnumerator ActivateBowCoroutine()
    {
        IsAiming = true;
        _canAim = true;
        _canActivateBow = false;
        _canMoveCrossHair = false;
        _timeStartAiming = Time.time;
        // Stick direction at the moment of the press, which is the reference for deadInputAngle.
        _bowInitialInput = _player.GetAxis2DRaw(RewiredConsts.Action.BowAimHorizontal, RewiredConsts.Action.BowAimVertical);

        _selectedBow.StartAim(KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired);

        // A light-arrow power aim with undefinedAimDuration has no auto-fire; the aim lasts until
        // release or cancel.
        if (_selectedArrowIndex == 0 && KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired && undefinedAimDuration)
            yield break;

        float aimDuration = 1.5f + .5f * KingVariables._extraBulletTimePerks;
        // True only when healing use wasn't already cancelled. In that case CancelUse is set for
        // the start of the aim and cleared after the first frame. A cancel that was already in
        // place is left alone.
        var cancelHealing = !KingVariables._characterHealing.CancelUse;

        if (cancelHealing)
            KingVariables._characterHealing.CancelUse = true;

        // i climbs from 0 toward 1 by each frame's share of aimDuration. At 60 frames per second
        // and 1.5 seconds, that is about 90 frames.
        for (var i = 0f; i <= 1; i += Time.unscaledDeltaTime / aimDuration)
        {
            yield return null;

            if (cancelHealing)
                KingVariables._characterHealing.CancelUse = false;

            // A release or cancel clears _canAim, which ends the coroutine here without shooting.
            if (!_canAim) yield break;
        }

        if (_canAim)
        {
            Shoot();

            // Crystal arrow with the InverseTPArrow perk: time slows, gravity weakens and vertical
            // motion stops, then InverseTPCoroutine restores the normal values.
            if (KingPerks.Perks[KingPerks.PerkId.InverseTPArrow].Acquired && _selectedArrowIndex == 1)
            {
                Time.timeScale = inverseTPTimeScale;
                _controller.Parameters.Gravity = -10;
                _controller.SetVerticalForce(0);
                StartCoroutine(InverseTPCoroutine());
            }
            else
            {
                Time.timeScale = 1;
            }

            _canAim = false;
            _canActivateBow = true;
            _canShoot = false;
            IsAiming = false;
        }
    }

    /// <summary>
    /// Restores gravity to -60 and full time scale after inverseTPTimeInBulletTime scaled seconds.
    /// With this perk DoTeleport resets the time scale early, but gravity still waits for this
    /// coroutine.
    /// </summary>
    private IEnumerator InverseTPCoroutine()
    {
        yield return new WaitForSeconds(inverseTPTimeInBulletTime);
        _controller.Parameters.Gravity = -60;
        Time.timeScale = 1;
    }

    /// <summary>
    /// While aiming, reads the aim vector, places the shoot point and crosshair, and fires on
    /// release. When not aiming, hides the aiming visuals.
    /// </summary>
    private void AimAndShoot()
    {
        if (_canAim)
        {
            var lastControllerType = ReInput.controllers.GetLastActiveControllerType();

            // The last-used device picks the input source. Mouse or keyboard aim comes from the
            // HUD; anything else comes from the raw stick axes.
            if (lastControllerType.Equals(ControllerType.Mouse) || lastControllerType.Equals(ControllerType.Keyboard))
            {
                _mouseAimingHUD.TurnOn();
                _aim = _mouseAimingHUD.AimDirection;
            }
            else
            {
                _mouseAimingHUD.TurnOff();
                _aim = _player.GetAxis2DRaw(RewiredConsts.Action.BowAimHorizontal, RewiredConsts.Action.BowAimVertical);

                if (!_canMoveCrossHair && Vector2.Angle(_bowInitialInput, _aim) >= deadInputAngle)
                    _canMoveCrossHair = true;
            }

            _skillController.transform.localRotation = Quaternion.identity;

            // Holding BowFreeze disables horizontal movement while aiming, and on the ground it
            // also zeroes horizontal speed. Letting go re-enables movement.
            if (_player.GetButton(RewiredConsts.Action.BowFreeze))
            {
                KingVariables._characterHorizontalMovement.FullyDisableHorizontalMovementController();

                if (_controller.State.IsGrounded)
                    _controller.SetHorizontalForce(0);
            }
            else
            {
                KingVariables._characterHorizontalMovement.EnableHorizontalMovementController();
            }

            // Get rotation sign (+ or -) and calculate the escalar rotation
            _angleShootPoint = shootPoint.transform.position - transform.position;
            // Uses shootPoint's position from the previous frame, because shootPoint is moved
            // further down. The crosshair and arrow rotation therefore trail the input by one
            // frame. For example, an offset of (0, 0.5) gives 90 degrees.
            _rotationShootPointZ = Mathf.Atan2(_angleShootPoint.y, _angleShootPoint.x) * Mathf.Rad2Deg;

            if (!crossFather.activeSelf) crossFather.SetActive(true);

            if (KingVariables._minion != null)
            {
                KingVariables._minion.animator.SetInteger(MinionAnimatorArrow, _selectedArrowIndex);
                KingVariables._minion.animator.SetInteger(MinionAnimatorAiming, _selectedArrowIndex);
            }

            _skillController.transform.localScale = new Vector3(1, 1, 1);
            crossFather.transform.rotation = Quaternion.Euler(0f, 0f, _rotationShootPointZ);
            _arrowRotation = Quaternion.Euler(0, 0, _rotationShootPointZ);

            // With no input, auto-aim is tried; failing that, the shot goes straight ahead in the
            // facing direction.
            if (Mathf.Approximately(_aim.x, 0) && Mathf.Approximately(_aim.y, 0))
            {
                if (!TryAutoAim())
                    _aim = _character.IsFacingRight ? new Vector3(1, 0, 0) : new Vector3(-1, 0, 0);
            }
            else if (!_canMoveCrossHair)
            {
                // Until free aim unlocks, input near an axis snaps to that axis. The first input
                // outside every threshold unlocks free aim for the rest of this aim.
                if (Vector2.Angle(Vector2.up, _aim) < thresholdInputAngle)
                    _aim = Vector2.up;
                else if (Vector2.Angle(Vector2.down, _aim) < thresholdInputAngle)
                    _aim = Vector2.down;
                else if (Vector2.Angle(Vector2.right, _aim) < thresholdInputAngle)
                    _aim = Vector2.right;
                else if (Vector2.Angle(Vector2.left, _aim) < thresholdInputAngle)
                    _aim = Vector2.left;
                else
                    _canMoveCrossHair = true;
            }

            var aimDistanceMultiplier = .5f;
            if (_selectedArrowIndex == 0)
                aimDistanceMultiplier = .5f;
            else
                aimDistanceMultiplier = .5f;

            // The shoot point sits at half the aim vector's length, so stick input (1, 0) puts it
            // 0.5 units to the right. Auto-aim sets _aim to the full vector to the target, so that
            // vector's length carries through here as well.
            _aim *= aimDistanceMultiplier;
            shootPoint.transform.localPosition = _aim;

            // Pausing or dying cancels the aim without restoring the time scale.
            if (PersistentSingleton<GameManager>.Instance.Paused || KingVariables._kingAnimator.GetBool(KingAnimatorDeath))
            {
                CancelShoot(false);
            }
            else if (BowButtonUp && _isButtonPressed && _canShoot)
            {
                Shoot();

                if (KingPerks.Perks[KingPerks.PerkId.InverseTPArrow].Acquired && _selectedArrowIndex == 1)
                {
                    Time.timeScale = inverseTPTimeScale;
                    _controller.Parameters.Gravity = -10;
                    _controller.SetVerticalForce(0);
                    StartCoroutine(InverseTPCoroutine());
                }
                else
                {
                    Time.timeScale = 1;
                }


                // Reset so ActivateBow can start the next aim. _isButtonPressed stays set until
                // CancelShoot.
                _canAim = false;
                _canActivateBow = true;
                _canShoot = false;
                IsAiming = false;
            }

            // Becomes true only after this frame's release check, which keeps a release on the
            // first aiming frame from shooting.
            if (!_canShoot)
                _canShoot = !_canShoot;
        }
        else
        {
            if (_mouseAimingHUD != null)
                _mouseAimingHUD.TurnOff();

            crossFather.SetActive(false);
        }
    }

    /// <summary>
    /// Works only when AutoAim is on and the crystal arrow isn't selected. Candidates are the
    /// enabled trigger colliders of active, living enemies that are not invulnerable or have
    /// ForceAim set. They are ordered by the distance of their transforms, and the first whose
    /// bounds centre has no Platforms or MovingPlatforms collider in the way becomes the aim.
    /// Returns false when none qualifies.
    /// </summary>
    private bool TryAutoAim()
    {
        if (!AutoAim || _selectedArrowIndex == 1) return false;

        var nearEnemiesColliders2Ds = Singleton<LevelManager>.Instance.EnemySceneHealths()
            .Where(pair => (!pair.Key.Invulnerable || pair.Key.ForceAim) && pair.Key.IsAlive && pair.Key.gameObject.activeInHierarchy)
            .SelectMany(pair => pair.Value.Where(collider2Ds =>
                collider2Ds != null && collider2Ds.gameObject.activeInHierarchy && collider2Ds.enabled && collider2Ds.isTrigger))
            .OrderBy(colliderHealth => Vector2.Distance(colliderHealth.transform.position, transform.position));

        foreach (var nearEnemiesCollider2Ds in nearEnemiesColliders2Ds)
        {
            var dir = nearEnemiesCollider2Ds.bounds.center.ToVector2() - transform.position.ToVector2();
            // A one-slot buffer is enough, because any hit at all means a platform blocks the
            // line.
            var hits = new RaycastHit2D[1];

            if (Physics2D.RaycastNonAlloc(transform.position, dir.normalized, hits, dir.magnitude,
                    LayerMask.GetMask("Platforms", "MovingPlatforms")) <= 0)
            {
                _aim = dir;
                return true;
            }
        }

        return false;
    }


    //Método que é chamado apenas uma vez no encerramento das ações de mirar ou atirar, setando os bools.
    public void CancelShoot(bool resetTimeScale)
    {
        // Sends the minion back to following and ends the selected bow's aim. It runs whether the
        // aim ends in a pause, a death or a call from outside.
        if (KingVariables._minion != null)
            StartCoroutine(KingVariables._minion.SetFollowTarget());


        _selectedBow.CancelAim(KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired);

        _canActivateBow = true;
        _isButtonPressed = false;
        _canAim = false;
        _canShoot = false;
        IsAiming = false;

        // With false, the scale stays where bullet time left it, for example 0.2.
        if (resetTimeScale)
            Time.timeScale = 1;
    }

    /// <summary>
    /// Spawns the main arrow and, for a plain light arrow, any perk extras. Blood arrows first pay
    /// the total cost for their level and abort if that fails; every shot then also pays
    /// shotBloodCost. The caller resets the aim flags even when this returns early.
    /// </summary>
    public void Shoot()
    {
        if (_bloodArrow && !BloodArrowConsumeBlood())
            return;

        AchievementController.Achievements.arrowShot = true;

        _skillController.SetSkillAndCooldown(SkillController.Skill.BowAttack, globalCoolDown);
        KingVariables._characterHealing.ConsumeHealingResource(KingPerks.CheckFinalBloodCost(shotBloodCost));
        KingVariables._characterHorizontalMovement.EnableHorizontalMovementController();

        if (KingVariables._minion)
            StartCoroutine(KingVariables._minion.SetFollowTarget());

        // A light-arrow aim held past powerArrowMinTimeAiming swaps in a power prefab, and
        // SetArrow puts the normal prefab back on the next frame.
        if (!_bloodArrow && _selectedArrowIndex == 0)
            if (KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired &&
                Time.time - _timeStartAiming >= powerArrowMinTimeAiming)
                _selectedArrow = CanUseDarkArrow ? powerDarkArrowPrefab : powerDivineArrowPrefab;

        var shootRotation = _arrowRotation;

        // The blood-arrow prefab spawns turned a further -90 degrees about z relative to the aim.
        if (_bloodArrow)
            shootRotation *= Quaternion.AngleAxis(-90, Vector3.forward);

        var arrow = Instantiate(_selectedArrow, shootPoint.position, shootRotation);

        if (arrow)
        {
            if (KingVariables._minion != null)
                KingVariables._minion.animator.SetInteger(MinionAnimatorAiming, -1);

            _selectedBow.CancelAim(KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired);
            _selectedBow.ShotFeedback(KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired)?.PlayFeedbacks();

            // The shot keeps its slot when the aerial-recover free arrow is pending. It also keeps
            // it with the AutoReloadArrow perk when a roll of 1 to 100 is at most freeShotChance:
            // with 30, rolls from 1 to 30 are free.
            if (!KingVariables._freeArrowAfterAerealRecover && (!KingPerks.Perks[KingPerks.PerkId.AutoReloadArrow].Acquired ||
                                                                Random.Range(1, 101) > freeShotChance))
                UseCoolDown();

            KingVariables._freeArrowAfterAerealRecover = false;
            // A shot fired off the ground pauses slot refilling until the character touches the
            // floor or a wall; see CheckCoolDownReloadPause.
            _shotInTheAir = !IsPlayerTouchingFloor();

            // Subscribers receive only the main crystal arrow.
            if (_selectedArrowIndex == 1)
                OnSpawnCrystalArrow?.Invoke(arrow);

            if (_bloodArrow)
            {
                if (arrow.TryGetComponent(out Animator animator))
                    animator.SetInteger(BloodArrowAnimatorBloodLevel, _bloodArrowLevel);

                if (arrow.TryGetComponent(out DamageOnTouch damageOnTouch))
                    switch (_bloodArrowLevel)
                    {
                        case 1:
                            damageOnTouch.DamageCaused = bloodArrowLvl1Damage;
                            break;
                        case 2:
                            damageOnTouch.DamageCaused = bloodArrowLvl2Damage;
                            break;
                        case 3:
                            damageOnTouch.DamageCaused = bloodArrowLvl3Damage;
                            break;
                        case 4:
                            damageOnTouch.DamageCaused = bloodArrowLvl4Damage;
                            break;
                    }
            }
        }

        if (_selectedArrowIndex == 0 && !_bloodArrow)
        {
            // Summon additional arrows if have archer or multishot
            var totalArrows = 0;

            if (KingPerks.Perks[KingPerks.PerkId.Archer].Acquired)
                totalArrows += 1;

            if (KingPerks.Perks[KingPerks.PerkId.MultiShot].Acquired)
                totalArrows += 2;

            for (var i = 0; i < totalArrows; i++)
            {
                arrow = Instantiate(_selectedArrow, shootPoint.position, shootRotation);

                if (arrow)
                {
                    arrow.transform.position = shootPoint.position;

                    // Extras alternate sides and widen every second arrow. For i = 0, 1 and 2 the
                    // multipliers are +1, -1 and +2, so with multiShotAngle 10 the offsets are
                    // +10, -10 and +20 degrees. The sign flips when the quaternion's z exceeds 0.7
                    // either way, which happens past about 89 degrees from +x: aiming straight
                    // left gives -10, +10 and -20.
                    var roundedAngle = i % 2 == 0 ? 1 : -1;
                    roundedAngle *= shootRotation.z > .7f | shootRotation.z < -.7f ? -1 : 1;

                    var multiplier = (Mathf.FloorToInt(i / 2f) + 1) * roundedAngle;
                    var finalAngle = multiShotAngle * multiplier;

                    arrow.transform.rotation = _arrowRotation * Quaternion.AngleAxis(finalAngle, Vector3.forward);
                }
            }
        }

        // When the character is falling, vertical speed is multiplied by the current time scale.
        // At 0.2 during bullet time, a fall of -10 becomes -2.
        if (_controller.Speed.y < 0)
        {
            var force = _controller.Speed;
            force.y *= Time.timeScale;
            _controller.SetForce(force);
        }
    }

    /// <summary>
    /// Applied every frame while aiming, so it overrides any other time-scale change. A light-arrow
    /// aim with the PowerArrow perk keeps normal speed; every other aim runs at 0.2.
    /// </summary>
    public void BulletTime()
    {
        if (!IsAiming) return;
        if (_selectedArrowIndex == 0 && KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired)
            Time.timeScale = 1;
        else
            Time.timeScale = .2f;
    }


    /// <summary>
    /// While teleporting, this only holds vertical force at zero. Otherwise, an ArrowAction press
    /// while crystal arrows are permitted and the character is alive looks for a crystal arrow
    /// within range.
    /// </summary>
    private void TeleportClosesArrow()
    {
        if (_teleporting)
        {
            _controller.SetVerticalForce(0);
            return;
        }

        // Condição tipo &&&&&: Se não der pra usar a skill OU o jogador puder parriar E já tiver usado uma skill OU Estiver em skill que não permite troca de skill
        if (!crystalArrowPermitted || _tryingTeleport || !_player.GetButtonDown(RewiredConsts.Action.ArrowAction) || !KingVariables._health.IsAlive ||
            (_character.ConditionState.CurrentState != CharacterStates.CharacterConditions.Normal &&
             !KingVariables._health.CanAerialRecover &&
             _skillController.SkillInProgress &&
             _skillController.CurrentSkill != SkillController.Skill.SpearAttack))
            return;

        // An aerial recover is requested whenever one is possible, before checking whether an
        // arrow is found.
        if (KingVariables._health.CanAerialRecover)
            KingVariables._health.DoAerialRecover = true;

        var arrow = FindClosestCrystalArrow();
        if (arrow == null || arrow.IsDestroyed || !arrow) return;

        StartCoroutine(DoTeleport(arrow));
    }

    /// <summary>
    /// Searches every NewCrystalArrowController, inactive ones included, on each call. Returns the
    /// nearest one within teleportRange, or null when none is close enough.
    /// </summary>
    private NewCrystalArrowController FindClosestCrystalArrow()
    {
        return FindObjectsOfType<NewCrystalArrowController>(true)
            .OrderBy(a => Vector3.Distance(a.transform.position, transform.position))
            .FirstOrDefault(a => Vector3.Distance(a.transform.position, transform.position) <= teleportRange);
    }

    /// <summary>
    /// Camera shake with the TeleportShake preset; DoTeleport calls it when vibrationInTeleport is
    /// set.
    /// </summary>
    public void HeavyTPShake()
    {
        ProCamera2DShake.Instance.Shake("TeleportShake");
    }

    /// <summary>
    /// A lighter shake plus vibration at 0.2 strength on motors 0 and 1 of Rewired player 0 for 0.1
    /// seconds.
    /// </summary>
    public void SoftTPShake()
    {
        ProCamera2DShake.Instance.Shake("MinionHitShake");
        ReInput.players.GetPlayer(0).SetVibration(0, 0.20f, 0.1f);
        ReInput.players.GetPlayer(0).SetVibration(1, 0.20f, 0.1f);
    }

    /// <summary>
    /// Moves the character to the arrow's teleport destination after a short delay, with gravity
    /// off and invulnerability on. An arrow that can't teleport and isn't nailed only plays its
    /// refusal feedback.
    /// </summary>
    private IEnumerator DoTeleport(NewCrystalArrowController arrow)
    {
        _tryingTeleport = true;
        _tryingTeleport = false;

        if (!arrow.CanTeleport && !arrow.IsNailed)
        {
            arrow.cantTeleportFeedbacks?.PlayFeedbacks();
            yield break;
        }

        _teleporting = true;

        // With InverseTPArrow, teleporting ends the slowed time scale at once.
        if (KingPerks.Perks[KingPerks.PerkId.InverseTPArrow].Acquired)
            Time.timeScale = 1;

        _controller.GravityActive(false);

        _character._animator.SetBool(KingAnimatorTeleport, true);
        KingVariables._health.Invulnerable = true;

        bows[1].ActionFeedback?.PlayFeedbacks();

        if (vibrationInTeleport)
            HeavyTPShake();

        // Runs in parallel and ends the animation and the invulnerability after 0.26 scaled
        // seconds, even if the teleport aborts.
        StartCoroutine(FinishTeleport());

        var arrowPos = arrow.TeleportDestination;

        // Subscribed before DestroyObject, so any destination update the arrow raises from then on
        // replaces the captured arrowPos.
        arrow.OnUpdateTeleportPosition += newPosition =>
        {
            arrowPos = newPosition;
        };

        if (arrow && !arrow.IsDestroyed)
            arrow.DestroyObject();

        // About 0.11 scaled seconds pass before the move. A death during this wait undoes the
        // teleport state and leaves the character where it is.
        var endTime = Time.time + .11f;
        while (Time.time < endTime && KingVariables._health.IsAlive)
            yield return null;

        if (!KingVariables._health.IsAlive)
        {
            _character._animator.SetBool(KingAnimatorTeleport, false);
            _controller.GravityActive(true);
            _teleporting = false;
            yield break;
        }

        if (KingVariables._Character.MovementState.CurrentState == CharacterStates.MovementStates.Dashing)
            KingVariables._characterDash.StopDash();

        // Both ray checks run before the move, while the character still stands at its start, so
        // they cover the path from the destination back to the start.
        FireCheckPoints(arrowPos);

        FireDoorToZone(arrowPos);

        var targetPosition = arrowPos;
        targetPosition.z = _character.transform.position.z;
        // Keeps the character's own z, so only x and y change.
        _character.transform.position = targetPosition;

        bows[1].ActionEndFeedback?.PlayFeedbacks();

        _skillController.StopScythe();

        _controller.GravityActive(true);

        // ParryShield opens a one-second window for damage after the teleport. If a window is
        // already open, newTP tells the earlier coroutine not to close it.
        if (KingPerks.Perks[KingPerks.PerkId.ParryShield].Acquired)
        {
            if (damageAfterTPInProgress)
                newTP = true;

            StartCoroutine(DamageAfterTPCoroutine());
        }

        _teleporting = false;

        yield return null;
    }

    /// <summary>
    /// Trace: a teleport at 0 starts coroutine A, and a teleport at 0.5 sets newTP and starts B. At
    /// 1, A sees newTP and clears only newTP. At 1.5, B sees it false and closes the window, so the
    /// window lasts one second past the last teleport.
    /// </summary>
    private IEnumerator DamageAfterTPCoroutine()
    {
        damageAfterTPInProgress = true;
        KingVariables._damageAfterTP = true;

        yield return new WaitForSeconds(1);

        if (!newTP)
        {
            KingVariables._damageAfterTP = false;
            damageAfterTPInProgress = false;
            newTP = false;
        }
        else
        {
            newTP = false;
        }
    }

    /// <summary>
    /// Casts from the destination toward the character's current position, over exactly that
    /// distance. The first hit that carries a CheckPoint, in the order the raycast returns hits, is
    /// set as the checkpoint.
    /// </summary>
    private void FireCheckPoints(Vector3 arrowPos)
    {
        var arrowDirByPHaveNoIdeaWhy = _character.transform.position - arrowPos;
        var hitCount = Physics2D.RaycastNonAlloc(arrowPos, arrowDirByPHaveNoIdeaWhy, _tpArrowHits,
            arrowDirByPHaveNoIdeaWhy.magnitude, _tpArrowCheckPointMask);

        for (var i = 0; i < hitCount; ++i)
            if (_tpArrowHits[i].transform.TryGetComponent(out CheckPoint checkpoint))
            {
                checkpoint.SetCheckPoint(_character);
                break;
            }
    }

    /// <summary>
    /// Uses the same ray as FireCheckPoints. The first door that isn't a background door sends the
    /// player to its next level.
    /// </summary>
    private void FireDoorToZone(Vector3 arrowPos)
    {
        var arrowDirByPHaveNoIdeaWhy = _character.transform.position - arrowPos;
        var hitCount = Physics2D.RaycastNonAlloc(arrowPos, arrowDirByPHaveNoIdeaWhy, _tpArrowHits,
            arrowDirByPHaveNoIdeaWhy.magnitude, _tpArrowDoorToZoneMask);

        for (var i = 0; i < hitCount; ++i)
            if (_tpArrowHits[i].transform.TryGetComponent(out GoToLevelEntryPoint door) && !door.IsBackGroundDoor)
            {
                door.GoToNextLevel();
                break;
            }
    }

    private IEnumerator FinishTeleport()
    {
        yield return new WaitForSeconds(.26f);

        _character._animator.SetBool(KingAnimatorTeleport, false);
        KingVariables._health.Invulnerable = false;
    }

    /// <summary>
    /// While aiming, each BloodArrow press raises the level by one, up to 4, if the total cost of
    /// the next level is affordable; otherwise it plays the not-enough feedback. The first level
    /// swaps in the blood bow and its feedbacks. Once the aim ends, the blood state is cleared and
    /// the normal arrow and bow return.
    /// </summary>
    private void CheckBloodArrow()
    {
        if (!bloodArrowPermitted)
            return;

        if (IsAiming)
        {
            // At level 4, presses are ignored, and the not-enough feedback doesn't play.
            if (_bloodArrowLevel >= 4)
                return;

            if (_player.GetButtonDown(RewiredConsts.Action.BloodArrow))
            {
                if (BloodArrowHaveEnoughBlood())
                {
                    if (!_bloodArrow)
                    {
                        _selectedBow.AimFeedback(KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired)?.StopFeedbacks();

                        _selectedBow = bloodBow;

                        _selectedBow.ChangeFeedback?.PlayFeedbacks();
                        _selectedBow.AimFeedback(KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired)?.PlayFeedbacks();
                    }

                    _bloodArrow = true;

                    _bloodArrowLevel++;
                    _selectedArrow = bloodArrowPrefab.gameObject;

                    if (KingVariables._minion != null)
                    {
                        switch (_bloodArrowLevel)
                        {
                            case 1:
                                KingVariables._minion.animator.SetTrigger(MinionAnimatorBlood1);
                                break;
                            case 2:
                                KingVariables._minion.animator.SetTrigger(MinionAnimatorBlood2);
                                break;
                            case 3:
                                KingVariables._minion.animator.SetTrigger(MinionAnimatorBlood3);
                                break;
                            case 4:
                                KingVariables._minion.animator.SetTrigger(MinionAnimatorBlood4);
                                break;
                        }
                    }

                    if (_bloodArrowLevel > 1)
                    {
                        _selectedBow.AimFeedback(KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired)?.StopFeedbacks();
                        bloodArrowLevelUpFeedbacks?.StopFeedbacks();
                        bloodArrowLevelUpFeedbacks?.PlayFeedbacks();
                    }
                }
                else
                {
                    bloodArrowNotEnoughBloodFeedbacks?.PlayFeedbacks();
                }
            }
        }
        else if (_bloodArrow)
        {
            _bloodArrow = false;
            _bloodArrowLevel = 0;
            _selectedArrow = arrows[_selectedArrowIndex];
            _selectedBow = bows[_selectedArrowIndex];
        }
    }

    /// <summary>
    /// Checks the total for the level that a press would reach; at level 1 it checks the level 1
    /// and level 2 costs together.
    /// </summary>
    private bool BloodArrowHaveEnoughBlood()
    {
        switch (_bloodArrowLevel)
        {
            case 0: return KingVariables._characterHealing.HaveEnough(KingPerks.CheckFinalBloodCost(bloodArrowLvl1Cost));
            case 1: return KingVariables._characterHealing.HaveEnough(KingPerks.CheckFinalBloodCost(bloodArrowLvl1Cost + bloodArrowLvl2Cost));
            case 2: return KingVariables._characterHealing.HaveEnough(KingPerks.CheckFinalBloodCost(bloodArrowLvl1Cost + bloodArrowLvl2Cost +
                                                                                                    bloodArrowLvl3Cost));
            case 3: return KingVariables._characterHealing.HaveEnough(KingPerks.CheckFinalBloodCost(bloodArrowLvl1Cost + bloodArrowLvl2Cost +
                                                                                                    bloodArrowLvl3Cost + bloodArrowLvl4Cost));
            default: return false;
        }
    }

    /// <summary>
    /// Consumes the total for the current level and returns the result of the resource call, which
    /// Shoot uses to abort the shot.
    /// </summary>
    private bool BloodArrowConsumeBlood()
    {
        switch (_bloodArrowLevel)
        {
            case 1: return KingVariables._characterHealing.ConsumeHealingResource(KingPerks.CheckFinalBloodCost(bloodArrowLvl1Cost));
            case 2: return KingVariables._characterHealing.ConsumeHealingResource(KingPerks.CheckFinalBloodCost(bloodArrowLvl1Cost + bloodArrowLvl2Cost));
            case 3: return KingVariables._characterHealing.ConsumeHealingResource(KingPerks.CheckFinalBloodCost(bloodArrowLvl1Cost + bloodArrowLvl2Cost +
                                                                                                                bloodArrowLvl3Cost));
            case 4: return KingVariables._characterHealing.ConsumeHealingResource(KingPerks.CheckFinalBloodCost(bloodArrowLvl1Cost + bloodArrowLvl2Cost +
                                                                                                                bloodArrowLvl3Cost + bloodArrowLvl4Cost));
            default:
                return false;
        }
    }

    /// <summary>
    /// Steps to the next index, wrapping at arrows.Length, until a permitted one is found; only
    /// indices 0 and 1 can be accepted. Then clears any blood arrow, marks the switch for feedback
    /// and saves the index.
    /// </summary>
    public void SwitchArrow()
    {
        var valid = false;

        while (!valid)
        {
            _selectedArrowIndex += 1;

            if (_selectedArrowIndex == arrows.Length)
                _selectedArrowIndex = 0;

            switch (_selectedArrowIndex)
            {
                case 0:
                    if (lightArrowPermitted)
                        valid = true;

                    break;
                case 1:
                    if (crystalArrowPermitted)
                        valid = true;

                    break;
            }
        }

        _bloodArrow = false;
        _bloodArrowLevel = 0;
        _selectedArrow = arrows[_selectedArrowIndex];
        _selectedBow = bows[_selectedArrowIndex];
        _justSwitchArrow = true;

        ESAsync.Save("BowController.CurrentArrowIndex", _selectedArrowIndex);
    }

    /// <summary>
    /// Replaces the slots with shotAmount empty ones and restarts the reload loop, which first
    /// waits while the character is dead.
    /// </summary>
    public void InitializeCoolDowns()
    {
        _coolDowns = new float[shotAmount];

        if (_coolDownCoroutine != null)
            StopCoroutine(_coolDownCoroutine);

        _coolDownCoroutine = StartCoroutine(ReloadCoolDowns());
    }

    /// <summary>
    /// Empties the first ready slot and leaves partly refilled slots alone.
    /// </summary>
    private void UseCoolDown()
    {
        for (var i = 0; i < _coolDowns.Length; i++)
            if (_coolDowns[i] >= 1)
            {
                _coolDowns[i] = 0;
                break;
            }
    }

    /// <summary>
    /// Fills the first slot that isn't ready at once, at most once per two scaled seconds; calls
    /// made during that window do nothing.
    /// </summary>
    public void ReloadOneCoolDown()
    {
        if (_onCdReloadOne)
            return;

        StartCoroutine(ReloadOneCoolDownCoroutine());

        for (var i = 0; i < _coolDowns.Length; i++)
            if (_coolDowns[i] < 1)
            {
                _coolDowns[i] = 1;
                break;
            }
    }

    private IEnumerator ReloadOneCoolDownCoroutine()
    {
        _onCdReloadOne = true;

        yield return new WaitForSeconds(2);
        
        _onCdReloadOne = false;
    }

    /// <summary>
    /// An endless loop. After waiting out death it fills every slot, then refills the first slot
    /// that isn't ready, one slot at a time. Each slot takes (shotCoolDown - 0.25 per
    /// _arrowCDPerks), halved by Cronofragment, in scaled time. shotCoolDown 2 with two perks gives
    /// 1.5 seconds, or 0.75 with Cronofragment, and bullet time at 0.2 makes that five times longer
    /// in real time.
    /// </summary>
    private IEnumerator ReloadCoolDowns()
    {
        yield return new WaitWhile(() => KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead);

        for (var i = 0; i < _coolDowns.Length; i++)
            _coolDowns[i] = 1;

        while (true)
        {
            // The pause is checked only between slots, so a slot that is already filling carries
            // on to the end.
            if (_coolDownReloadPaused)
            {
                yield return null;
                continue;
            }

            var index = -1;

            for (var i = 0; i < _coolDowns.Length; i++)
                if (_coolDowns[i] < 1)
                {
                    index = i;
                    break;
                }

            if (index > -1)
            {
                for (var i = 0f; i <= 1; i += Time.deltaTime /
                     ((shotCoolDown - KingVariables._arrowCDPerks * .25f) / (KingPerks.Perks[KingPerks.PerkId.Cronofragment].Acquired ? 2 : 1)))
                {
                    // Some other source, such as ReloadOneCoolDown, filled the slot first, so
                    // refilling stops.
                    if (_coolDowns[index] >= 1)
                        break;

                    // The fractional value counts as not ready for CoolDownFree until it reaches
                    // 1.
                    _coolDowns[index] = i;
                    yield return null;
                }

                _coolDowns[index] = 1;
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Reloading runs unless a shot was fired in the air. It stays paused until
    /// IsPlayerTouchingFloor, which also clears the airborne-shot mark.
    /// </summary>
    private void CheckCoolDownReloadPause()
    {
        if (!_shotInTheAir)
        {
            _coolDownReloadPaused = false;
            return;
        }

        if (IsPlayerTouchingFloor())
        {
            _coolDownReloadPaused = false;
            _shotInTheAir = false;
            return;
        }

        _coolDownReloadPaused = true;
    }
    
    /// <summary>
    /// Each frame, shows the current arrow on the minion's animator and the controller light. Then
    /// it handles the dark-arrow toggle and arrow-switch inputs, and picks the prefab and bow for a
    /// plain light or crystal arrow. Perk variants (celestial, dark, ghost) replace the defaults,
    /// and blood arrows are left to CheckBloodArrow.
    /// </summary>
    private void SetArrow()
    {
        if (_gettingBloodArrow)
            return;

        if (KingVariables._minion != null && KingVariables._minion.animator != null)
        {
            // Inside dark, the minion shows the dark arrow only when it can be used there, and
            // otherwise shows none.
            if (InsideDark)
            {
                if (_selectedArrowIndex == 0 && CanUseDarkArrow)
                {
                    KingVariables._minion.animator.SetInteger(MinionAnimatorArrow, 3);
                    DualSense.SetLight(0, 180, 11, 255);
                }
                else
                {
                    KingVariables._minion.animator.SetInteger(MinionAnimatorArrow, -1);
                    DualSense.SetLight(0, 0, 0, 0);
                }
            }
            else if (_bloodArrow)
            {
                KingVariables._minion.animator.SetInteger(MinionAnimatorArrow, 2);
                DualSense.SetLight(0, 255, 0, 0);
            }
            else if (_selectedArrowIndex == 0)
            {
                if (CanUseDarkArrow)
                {
                    KingVariables._minion.animator.SetInteger(MinionAnimatorArrow, 3);
                    DualSense.SetLight(0, 180, 11, 255);
                }
                else
                {
                    KingVariables._minion.animator.SetInteger(MinionAnimatorArrow, _selectedArrowIndex);
                    DualSense.SetLight(0, 252, 183, 43);
                }
            }
            else if (_selectedArrowIndex == 1)
            {
                if (KingPerks.Perks[KingPerks.PerkId.GhostArrow].Acquired)
                {
                    KingVariables._minion.animator.SetInteger(MinionAnimatorArrow, 4);
                    DualSense.SetLight(0, 7, 252, 105);
                }
                else
                {
                    KingVariables._minion.animator.SetInteger(MinionAnimatorArrow, _selectedArrowIndex);
                    DualSense.SetLight(0, 0, 255, 255);
                }
            }
            else
            {
                KingVariables._minion.animator.SetInteger(MinionAnimatorArrow, _selectedArrowIndex);
                DualSense.SetLight(0, 0, 0, 0);
            }
        }

        if (_player.GetButtonDown(RewiredConsts.Action.DarkArrow) && !PersistentSingleton<GameManager>.Instance.Paused)
        {
            _darkArrowEnabled = !_darkArrowEnabled;
            ESAsync.Save("BowController.DarkArrowEnabled", _darkArrowEnabled);

            if (darkArrowPermitted && _selectedArrowIndex == 0)
                _justSwitchArrow = true;
        }

        // Switching needs the Normal condition, at least one cooldown slot and both arrow types
        // permitted.
        if (KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal &&
            ShotAmount != 0 && lightArrowPermitted && crystalArrowPermitted && _player.GetButtonDown(RewiredConsts.Action.SwitchArrow))
            SwitchArrow();
            

        if (lightArrowPermitted && _selectedArrowIndex == 0 && !_bloodArrow)
        {
            if (CanUseDarkArrow)
            {
                _selectedArrow = KingPerks.Perks[KingPerks.PerkId.CelestialArrow].Acquired
                    ? celestialDarkArrowPrefab
                    : darkArrowPrefab.gameObject;

                _selectedBow = darkBow;
            }
            else
            {
                _selectedArrow = KingPerks.Perks[KingPerks.PerkId.CelestialArrow].Acquired
                    ? celestialDivineArrowPrefab
                    : arrows[0];

                _selectedBow = bows[0];
            }
        }
        else if (crystalArrowPermitted && _selectedArrowIndex == 1 && !_bloodArrow)
        {
            if (KingPerks.Perks[KingPerks.PerkId.GhostArrow].Acquired)
            {
                _selectedArrow = ghostArrowPrefab;
                _selectedBow = ghostBow;
            }
            else
            {
                _selectedArrow = arrows[1];
                _selectedBow = bows[1];
            }
        }

        // Plays after an arrow switch, or after a dark toggle with the light arrow, on whichever
        // bow was just chosen.
        if (_justSwitchArrow)
            _selectedBow.ChangeFeedback?.PlayFeedbacks();

        _justSwitchArrow = false;

        // When the bow has changed, the old bow's aim ends. If an aim is in progress, the new
        // bow's aim starts, so the aim feedback follows the switch. Blood bows start their aim in
        // CheckBloodArrow instead.
        if (_lastSelectedBow != null && KingPerks.Perks.ContainsKey(KingPerks.PerkId.PowerArrow) && _lastSelectedBow != _selectedBow)
        {
            _lastSelectedBow.CancelAim(KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired);

            _lastSelectedBow = _selectedBow;

            if (IsAiming && !_bloodArrow)
                _lastSelectedBow.StartAim(KingPerks.Perks[KingPerks.PerkId.PowerArrow].Acquired);
        }
    }
    
    /// <summary>
    /// Counts wall clinging and wall jumping as touching, so reaching a wall ends the airborne
    /// reload pause.
    /// </summary>
    private bool IsPlayerTouchingFloor()
    {
        return (_controller.State.IsCollidingBelow || _character.MovementState.CurrentState == CharacterStates.MovementStates.WallClinging ||
                _character.MovementState.CurrentState == CharacterStates.MovementStates.WallJumping);
    }
}
