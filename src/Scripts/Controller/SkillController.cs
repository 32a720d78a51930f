/*
 * Turns player input into the character's combat and utility skills, each run as a coroutine that
 * drives animator flags, spends blood through CharacterHealing and temporarily changes movement,
 * gravity or ability permissions. Update first ages the idle timers that move the animator into
 * the no-combat and sleeping stances, then HandleSkillsInput checks each skill's gate against
 * animator flags, condition state and blood. Shared skill state (_skillInProgress, current and
 * last skill, their start times and cooldown) is written by SetSkill, SetCooldown and
 * SetSkillAndCooldown and read by those gates, so a press during a running skill is either queued
 * through the repeat flags or ignored. Health callbacks hooked in Start set the parry, auto-parry
 * and katana-interrupt flags that the shield and katana coroutines poll. Portal and potion charges
 * are saved through ESAsync in the methods here that change them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using Rewired;

namespace Scripts.Controller
{
	/// <summary>
	/// Start must run before Update reads _player, and the KingVariables references it caches must
	/// already be assigned by then.
	/// </summary>
	public class SkillController : MonoBehaviour
	{
		/// <summary>
		/// Animator parameter hashes are computed once so the per-frame GetBool and SetBool calls
		/// skip string hashing; each name has to match a parameter on the animator it is used with.
		/// </summary>
		private static readonly int NoCombat = Animator.StringToHash("NoCombat");
		private static readonly int Idle = Animator.StringToHash("Idle");
		private static readonly int Sleeping = Animator.StringToHash("Sleeping");
		
		private static readonly int WallClinging = Animator.StringToHash("WallClinging");
		private static readonly int Pushing = Animator.StringToHash("Pushing");
		private static readonly int Dashing = Animator.StringToHash("Dashing");
		private static readonly int Impact = Animator.StringToHash("Impact");
		private static readonly int Teleport = Animator.StringToHash("Teleport");
		private static readonly int Hurt = Animator.StringToHash("Hurt");
		private static readonly int Resting = Animator.StringToHash("Resting");
		private static readonly int HAttack = Animator.StringToHash("HardAttack");
		private static readonly int Dead = Animator.StringToHash("Dead");
		private static readonly int Alive = Animator.StringToHash("Alive");

		private static readonly int Grounded = Animator.StringToHash("Grounded");

		private static readonly int AttackInstant = Animator.StringToHash("Instant");

		private static readonly int BasicAttack1 = Animator.StringToHash("Attack1");
		private static readonly int BasicAttack2 = Animator.StringToHash("Attack2");
		private static readonly int BasicAttack3 = Animator.StringToHash("Attack3");
		private static readonly int BasicAttackUp = Animator.StringToHash("BasicAttackUp");
		private static readonly int BasicAttackDown = Animator.StringToHash("BasicAttackDown");
		private static readonly int BasicAttackOnAir = Animator.StringToHash("BasicAttackOnAir");

		private static readonly int ScytheAttackCharge = Animator.StringToHash("ScytheAttackCharge");
		private static readonly int ScytheAttack1 = Animator.StringToHash("ScytheAttack1");
		private static readonly int ScytheAttack2 = Animator.StringToHash("ScytheAttack2");
		private static readonly int ScytheAttackAir = Animator.StringToHash("ScytheAttackAir");

		private static readonly int AnimatorSpearAttackStart = Animator.StringToHash("SpearAttackStart");
		private static readonly int AnimatorSpearAttack = Animator.StringToHash("SpearAttack");
		/// <summary>
		/// Used on the spawned wave and shrapnel animators, not on the character, to start their
		/// fade-out before the objects are destroyed.
		/// </summary>
		private static readonly int AnimatorSpearShrapnelDestroy = Animator.StringToHash("Destroy");

		private static readonly int AnimatorKatanaSlashStart = Animator.StringToHash("KatanaSlashStart");
		private static readonly int AnimatorKatanaSlash = Animator.StringToHash("KatanaSlash");
		private static readonly int AnimatorKatanaFeint = Animator.StringToHash("KatanaFeint");

		private static readonly int AnimatorScytheThrow = Animator.StringToHash("ScytheThrow");
		private static readonly int AnimatorScytheThrowIndex = Animator.StringToHash("ScytheThrowIndex");

		private static readonly int AnimatorPortalCasting = Animator.StringToHash("PortalCasting");
		private static readonly int AnimatorPortalComplete = Animator.StringToHash("PortalComplete");

		/// <summary>
		/// These parameters belong to darkShieldAnimator; the shield coroutine drives it only
		/// through the integer Status parameter.
		/// </summary>
		private static readonly int AnimatorShieldOn = Animator.StringToHash("On");
		private static readonly int AnimatorShieldStatus = Animator.StringToHash("Status");
		private static readonly int AnimatorShieldOff = Animator.StringToHash("Off");
		private static readonly int AnimatorShieldHit = Animator.StringToHash("KingShieldHit");

		[Header("Settings")]
		public bool canToNoCombatStance = true;
		/// <summary>
		/// Seconds of continuous Idle before the animator switches to the NoCombat stance.
		/// </summary>
		[SerializeField] private float toNoCombatTime = 3f;
		public bool canSleep = true;
		/// <summary>
		/// Counted from _noCombatTime, which is set when NoCombat starts, so with the defaults an
		/// idle character falls asleep about 3 + 30 = 33 seconds after the last input.
		/// </summary>
		[SerializeField] private float toSleepTime = 30f;
		[SerializeField] float timeBetweenBasicAndHard;

		public float _bigBloodCostPercent = 30f;
		
		[SerializeField] private MMFeedbacks inSleepingStatusFeedbacks;
		[SerializeField] private MMFeedbacks outSleepingStatusFeedbacks;
		[SerializeField] private MMFeedbacks cantPayBloodCostFeedbacks;

		[Header("Basic Attack")]
		public bool basicAttack = true;
		public float basicAttackCooldown;
		/// <summary>
		/// How long the basic-attack animator bools stay true; the hard-attack load also compares
		/// its hold time with this value.
		/// </summary>
		[SerializeField] private float basicAttackDuration = 0.234f;
		[SerializeField] float basicAttackBloodCost;

		/// <summary>
		/// Length of the window in which BasicAttackCancelAbilitiesCoroutine slows movement and
		/// blocks dash, jump and healing.
		/// </summary>
		[SerializeField] float cancelAbilitiesDuration;

		/// <summary>
		/// Wave settings only take effect when a sword range perk is acquired; with both range
		/// perks the big variant is used.
		/// </summary>
		[SerializeField] private float basicAttackWaveDuration;
		[SerializeField] private float basicAttackWaveSpeed;
		[SerializeField] private Animator basicAttackWavePrefab;
		[SerializeField] private float basicAttackBigWaveDuration;
		[SerializeField] private float basicAttackBigWaveSpeed;
		[SerializeField] private Animator basicAttackBigWavePrefab;
		[SerializeField] private Transform basicAttackWaveSpawn;

		[SerializeField] private MMFeedbacks basicAttack1Feedbacks;
		[SerializeField] private MMFeedbacks basicAttack2Feedbacks;
		[SerializeField] private MMFeedbacks basicAttack3Feedbacks;

		[Header("Hard Attack")]
		public bool hardAttack = true;
		[SerializeField] private float hardAttackCooldown;
		public float hardAttackBloodCost;

		[SerializeField] private MMFeedbacks hardAttackStartLoadFeedbacks;
		[SerializeField] private MMFeedbacks hardAttackNotLoadedFeedbacks;
		[SerializeField] private MMFeedbacks hardAttackLoadedFeedbacks;
		[SerializeField] private MMFeedbacks hardAttackRightFeedbacks;
		[SerializeField] private MMFeedbacks hardAttackLeftFeedbacks;

		/// <summary>
		/// Seconds the attack button must be held for a full hard-attack charge; the load loop
		/// divides elapsed time by it to get a 0..1 progress.
		/// </summary>
		public float hardAttackLoadDuration = 1f;
		[SerializeField] private float hardAttackDuration = 0.41f;

		[SerializeField] private MMFeedbacks hardAttackNotLoadedAudioFeedbacks;

		[SerializeField] private bool hardAttackShake = true;
		[SerializeField] private bool shakeOnChargeHardAttack = true;
		/// <summary>
		/// Minimum hold time in seconds before releasing early also plays the not-loaded audio
		/// feedback.
		/// </summary>
		[SerializeField] private float timeWaitNoLoadedAudio = .5f;

		[SerializeField] private AudioClip hardLoadVibrationClipPS5;
		[SerializeField] private AudioClip hardAttackVibrationClipPS5;

		[Header("Scythe Attack")]
		public bool scytheAttackAllowed;
		[SerializeField] private float scytheWalkSpeed;
		[SerializeField] private float scytheAttackDuration;
		[SerializeField] private float scytheFreezeDuration;
		[SerializeField] private float scytheAttackCooldown;
		public float scytheAttackBloodCost;
		[SerializeField] private MMFeedbacks scytheAttack1Feedbacks;
		[SerializeField] private MMFeedbacks scytheAttack2Feedbacks;
		[SerializeField] private MMFeedbacks scytheAttackUpFeedbacks;
		[SerializeField] private MMFeedbacks scytheAttackAirFeedbacks;

		[Header("Scythe Instant Attack")]
		public bool scytheInstantAttackAllowed;
		[SerializeField] private float scytheInstantWalkSpeed;
		[SerializeField] private float scytheInstantAttackDuration;
		[SerializeField] private float scytheInstantFreezeDuration;
		[SerializeField] private float scytheInstantAttackCooldown;
		public float scytheInstantAttackBloodCost;
		
		[Header("Spear Attack")]
		public bool spearAttackAllowed;

		[SerializeField] private float spearAttackCooldown;
		/// <summary>
		/// The global cooldown goes to SetSkillAndCooldown and blocks every skill gate, while
		/// spearAttackCooldown only delays clearing _spearInProgress and so blocks only another
		/// spear.
		/// </summary>
		[SerializeField] private float spearAttackGlobalCooldown;

		public float spearAttackBloodCost;
		/// <summary>
		/// With the SpearWave perk the spear costs nothing; otherwise the base cost goes through
		/// KingPerks.CheckFinalBloodCost like the other skills. Both the affordability check and
		/// the consumption read this property, so they always agree.
		/// </summary>
		private float FinalSpearAttackBloodCost => (KingPerks.Perks[KingPerks.PerkId.SpearWave].Acquired)
			? 0
			: KingPerks.CheckFinalBloodCost(spearAttackBloodCost);
		[SerializeField] private float spearAttackStopTime;
		[SerializeField] private float spearAttackSpeed;
		/// <summary>
		/// Upper bound in seconds on the descent loop; reaching it ends the spear without an
		/// impact.
		/// </summary>
		[SerializeField] private float spearAttackMaxDuration = 2f;
		[SerializeField] private float spearAttackKnockBackForce;
		[SerializeField] private float spearAttackShrapnelSpeed;
		[SerializeField] private float spearAttackShrapnelDuration;
		[SerializeField] private DamageOnTouch spearAttackDamage;
		[SerializeField] private GameObject spearAttackExplosion;
		[SerializeField] private Animator spearAttackShrapnel;
		[SerializeField] private Animator spearAttackImprovedShrapnel;
		[SerializeField] private Transform spearExplosionSpawn;
		/// <summary>
		/// Delay after the spear ends before _spearAttackActive clears, keeping
		/// InvulnerableSkillActive true a little longer.
		/// </summary>
		[SerializeField] private float spearAfterInvulnerableTime = 0.4f;

		[SerializeField] private MMFeedbacks spearAttackStartFeedbacks;
		[SerializeField] private MMFeedbacks spearAttackHitFloorFeedbacks;
		[SerializeField] private MMFeedbacks spearAttackHitAirFeedbacks;

		[SerializeField] private bool SpearImpactShake = true;
		[SerializeField] private AudioClip spearHitVibrationClipPS5;

		[Header("Katana Slash")]
		public bool katanaSlashAllowed;
		[SerializeField] private float katanaSlashCooldown;

		public float katanaSlashBloodCost;

		[SerializeField] private float katanaSlashStopDuration;

		[SerializeField] private GameObject katanaSlashFakeFloor;

		[SerializeField] private GameObject katanaSlashPrefab;

		/// <summary>
		/// Hold time in seconds needed for the big slash; it only applies when the KatanaHardAttack
		/// perk is acquired.
		/// </summary>
		[SerializeField] private float katanaSlashBigTime;
		[SerializeField] private GameObject katanaSlashBigPrefab;
		[SerializeField] private GameObject katanaSlashBigActivateObject;

		[SerializeField] private MMFeedbacks katanaSlashLoadFeedbacks;
		[SerializeField] private MMFeedbacks katanaSlashAttackFeedbacks;
		[SerializeField] private MMFeedbacks katanaBigSlashLoadPulseFeedbacks;
		[SerializeField] private MMFeedbacks katanaBigSlashAttackFeedbacks;
		
		[Header("Katana Feint")]
		public bool katanaFeintAllowed;
		[SerializeField] private float katanaFeintCooldown;

		public float katanaFeintBloodCost;

		/// <summary>
		/// Radius for feint candidates and length of the targeting ray; OnDrawGizmosSelected draws
		/// it in the editor.
		/// </summary>
		[SerializeField] private float katanaFeintMaxDistance;

		[SerializeField] private LayerMask katanaFeintTargetLayers;
		[SerializeField] private LayerMask katanaFeintObstacleLayers;

		[SerializeField] private GameObject katanaFeintSlashPrefab;

		[SerializeField] private Transform katanaFeintPostSpritePrefab;
		/// <summary>
		/// Fixed buffers cap each non-alloc query at 10 results; _katanaFeintCastHits is shared by
		/// every feint cast, so each cast overwrites the previous results.
		/// </summary>
		private readonly Collider2D[] _katanaFeintEnemyHits = new Collider2D[10];
		private readonly RaycastHit2D[] _katanaFeintCastHits = new RaycastHit2D[10];
		/// <summary>
		/// One marker sprite per feint candidate, kept while dashing and destroyed by
		/// KatanaFeintDrawPositions once dashing stops.
		/// </summary>
		private readonly Dictionary<KatanaFeintPosition, Transform> _katanaFeintPositions = new Dictionary<KatanaFeintPosition, Transform>();

		[SerializeField] private MMFeedbacks katanaFeintDisappearFeedbacks;
		[SerializeField] private MMFeedbacks katanaFeintAppearFeedbacks;

		[Header("Throw Scythe")]
		public bool throwScytheAllowed;
		[SerializeField] private float throwScytheCooldown;

		public float throwScytheBloodCost;

		[SerializeField] private BouncingMissileController throwScythePrefab;

		[SerializeField] private Transform throwScytheSpawn;
		
		[Header("Potion")]
		public int potionMaxLoads;
		public int potionCurrentLoads;
		public float potionsCooldown;

		[SerializeField] private MMFeedbacks potionStartFeedbacks;
		[SerializeField] private MMFeedbacks potionEndFeedbacks;

		/// <summary>
		/// False while PotionCoroutine waits out potionsCooldown, which blocks another potion.
		/// </summary>
		private bool _potionAvailable = true;

		[Header("Dark Portal")]
		public bool darkPortalAllowed;
		/// <summary>
		/// DarkPortalAddLoad caps the maximum at 3; the current count is clamped between 0 and the
		/// maximum by the methods that change it.
		/// </summary>
		public int darkPortalMaxLoads;
		public int darkPortalCurrentLoads;
		
		/// <summary>
		/// Seconds the portal button must be held for the cast to complete.
		/// </summary>
		[SerializeField] private float darkPortalTimePressing;
		
		[SerializeField] private DarkPortal darkPortalPrefab;
		[SerializeField] private DarkPortal portalToLibraryPrefab;
		[SerializeField] private DarkPortal portalToTutorialPrefab;
		[SerializeField] private DarkPortal portalToLibraryAfterDashPrefab;

		[SerializeField] private MMFeedbacks darkPortalStartCastFeedbacks;
		[SerializeField] private MMFeedbacks darkPortalFailCastFeedbacks;
		[SerializeField] private MMFeedbacks darkPortalCompleteCastFeedbacks;

		[Header("Dark Shield")]
		public bool darkShieldAllowed;
		[SerializeField] private float darkShieldDuration;
		
		/// <summary>
		/// Cooldown choices after a shield: default, the shorter one granted by the
		/// CooldownDarkShield perk, the parry window length, and the cooldown after a successful
		/// parry; an auto-parry waits twice the default.
		/// </summary>
		[SerializeField] private float defaultCooldownDarkShieldTime = 30f;
		[SerializeField] private float cooldownDarkShieldTime = 10f;
		[SerializeField] private float parryDarkShieldTime = .1f;
		[SerializeField] private float parryCooldownDarkShieldTime = 1f;

		[SerializeField] private MMFeedbacks shieldStartFeedbacks;
		[SerializeField] private MMFeedbacks shieldEndFeedbacks;
		[SerializeField] private MMFeedbacks shieldReloadedFeedbacks;
		[SerializeField] private MMFeedbacks parryFeedbacks;
		[SerializeField] private MMFeedbacks parryHitFeedbacks;

		[SerializeField] private Animator darkShieldAnimator;

		[Header("Controllers")]
		[SerializeField] private Animator characterAnimator;

		[SerializeField] private GameObject skillObject;

		/// <summary>
		/// 2 = right, -2 = left, 1 = up, -1 = down, 0 when no basic attack is running; set by
		/// FourDirection or TwoDirection.
		/// </summary>
		public int attackDirection = 0;

		[SerializeField] private GameObject crossHair;

		private Character _character;

		/// <summary>
		/// Time of the last frame the character was not idle; reset on input or any non-idle frame.
		/// </summary>
		private float _attackTime = 0;
		public float _idleTime = 0;
		public float _noCombatTime = 0;

		private GameObject gotoLevel;

		private CharacterHealing _characterHealing;

		/// <summary>
		/// Combo step for the next basic attack (1 to 3); the scythe coroutines reuse it for their
		/// two-step chain, so mixing the two skills also moves this counter.
		/// </summary>
		public int _attackAnim = 1;

		[SerializeField] private MMFeedbacks levelUpFeedbacks;

		private bool _savePoint;
		private bool _savePointFullHeal;

		private bool _costBasicAttackOrbReduced;
		private bool _costHardAttackOrbReduced;
		private bool _costWhirlwindReduced;

		/// <summary>
		/// _parried is set when a zero-damage hit lands during the parry window; _autoParried marks
		/// a shield raised by OnHitPreDamage.
		/// </summary>
		private bool _parried;
		private bool _autoParried;

		/// <summary>
		/// _chargeKatana is true while the slash is being held; OnHitDamage then sets _stopKatana,
		/// which aborts the charge.
		/// </summary>
		private bool _stopKatana;
		private bool _chargeKatana;
		private bool _parrying;

		private CorgiController _controller;

		private float _x;
		private float _y;

		/// <summary>
		/// Rewired player index; _player is fetched in Start and used by every input read.
		/// </summary>
		private int playerID = 0;
		private Player _player;

		/// <summary>
		/// Two action ids are polled and either one counts as the basic attack button.
		/// </summary>
		private bool BasicAttackButtonDown
		{
			get => _player.GetButtonDown(110) || _player.GetButtonDown(7);
		}
		private bool BasicAttackButtonUp
		{
			get => _player.GetButtonUp(110) || _player.GetButtonUp(7);
		}
		private bool BasicAttackButton
		{
			get => _player.GetButton(110) || _player.GetButton(7);
		}

		/// <summary>
		/// Written only through SetSkill, SetCooldown and SetSkillAndCooldown, plus the direct
		/// writes in the hard-attack, spear, katana and portal coroutines.
		/// </summary>
		private Skill _currentSkill = Skill.None;
		private Skill _lastSkill = Skill.None;
		private bool _skillInProgress;
		private bool _spearInProgress;
		private float _currentSkillStartTime;
		private float _lastSkillStartTime;
		private float _currentSkillCooldown;

		/// <summary>
		/// True while a hard attack charges; new basic attacks are refused during that time.
		/// </summary>
		private bool _hardAttackLoading;

		private bool _darkShieldAvailable;
		private bool _darkShieldActive;

		/// <summary>
		/// Set when a portal cast ends, success or failure; the input gate waits 0.7 seconds after
		/// it.
		/// </summary>
		private float _lastDarkPortalStartTime;

		private Vector2 _playerInput;

		public bool _basicAttackInProgress;
		private bool _basicAttackToRight;
		/// <summary>
		/// Run speed captured once in Start; the basic-attack cancel window restores both run and
		/// walk speed to this value.
		/// </summary>
		private float _runSpeedBackup;

		private static readonly int Whirlwind1 = Animator.StringToHash("Whirlwind");

		private static readonly int FacingRight = Animator.StringToHash("FacingRight");
		private static readonly int CollidingBelow = Animator.StringToHash("CollidingBelow");

		public Skill CurrentSkill => _currentSkill;
		public Skill LastSkill => _lastSkill;
		public bool SkillInProgress => _skillInProgress;
		public float CurrentSkillStartTime => _currentSkillStartTime;
		public float LastSkillStartTime => _lastSkillStartTime;
		public float CurrentSkillCooldown => _currentSkillCooldown;
		public bool BasicAttackInProgress => _basicAttackInProgress;
		public bool BasicAttackToRight => _basicAttackToRight;
		/// <summary>
		/// True during an active shield, the spear's active phase and its trailing delay, or a
		/// dodge.
		/// </summary>
		public bool InvulnerableSkillActive => _darkShieldActive || _spearAttackActive || KingVariables._characterDash.DodgeActive;

		/// <summary>
		/// Keeps ScytheFreeze looping; StopScythe clears it to end the freeze early.
		/// </summary>
		private bool _scytheFreezeContinue;

		/// <summary>
		/// Set by the spear damage callbacks hooked in Start and read by the descent loop as an
		/// enemy impact.
		/// </summary>
		private bool _spearAttackHit;
		private bool _stopSpearAttack;
		private bool _repeatBasicAttack;
		private bool _repeatScytheAttack;
		private bool _repeatScytheInstantAttack;
		private BouncingMissileController _currentScythe;
		/// <summary>
		/// Spear invulnerability flag, set at the start of the dive and cleared after
		/// spearAfterInvulnerableTime or on the stop and teleport exits.
		/// </summary>
		private bool _spearAttackActive;

		public GameObject hitParticlePos;

		public delegate void DarkShieldUsedDelegate();

		/// <summary>
		/// Invoked when a shield starts, whether from input or from an auto-parry.
		/// </summary>
		public DarkShieldUsedDelegate darkShieldUsed;

		public delegate void DarkShieldStartCooldownDelegate(float cooldown);

		/// <summary>
		/// Invoked with the cooldown in seconds when the shield's cooldown begins.
		/// </summary>
		public DarkShieldStartCooldownDelegate darkShieldStartCooldown;
		public GameObject KatanaSlashFakeFloor => katanaSlashFakeFloor;

		/// <summary>
		/// Values stored in _currentSkill and _lastSkill; the combo checks compare _lastSkill
		/// against these.
		/// </summary>
		public enum Skill
		{
			None,
			BasicAttack,
			HardAttack,
			WhirlWind,
			ScytheAttack,
			ScytheInstantAttack,
			ThrowScythe,
			BowAttack,
			SpearAttack,
			KatanaSlash,
			KatanaFeint
		}

		/// <summary>
		/// The field is also read directly by the input gate and OnHitPreDamage; Start loads it
		/// through ESAsync with true as the default.
		/// </summary>
		public bool DarkShieldAvailable
		{
			get => _darkShieldAvailable;
			set
			{
				_darkShieldAvailable = value;
				ESAsync.Save("SkillController.DarkShieldAvailable", true);
			}
		}

		/// <summary>
		/// Registers input listeners, caches components, points the camera and camera triggers at
		/// the character, and hooks health and spear callbacks.
		/// </summary>
		public void Start()
		{
			_player = ReInput.players.GetPlayer(playerID);

			// All four event types feed AnyInputDelegate, so presses, negative-axis presses and
			// double-press starts each count as activity for the idle timers.
			_player.AddInputEventDelegate(
				AnyInputDelegate, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed
			);
			_player.AddInputEventDelegate(
				AnyInputDelegate, UpdateLoopType.Update, InputActionEventType.NegativeButtonJustPressed
			);
			_player.AddInputEventDelegate(
				AnyInputDelegate, UpdateLoopType.Update, InputActionEventType.ButtonDoublePressSingleStart
			);
			_player.AddInputEventDelegate(
				AnyInputDelegate, UpdateLoopType.Update, InputActionEventType.NegativeButtonDoublePressSingleStart
			);

			// References come from KingVariables and must be set before this Start runs.
			_character = KingVariables._Character;
			gotoLevel = GameObject.Find("GameManagers");
			_controller = KingVariables._corgiController;
			_characterHealing = KingVariables._characterHealing;

			// Set king camera target.
			var levelManager = Singleton<LevelManager>.Instance;

			// The camera jumps to the target first so it doesn't pan in from its old position,
			// then follows it.
			if (levelManager.AddKingCameraTarget)
			{
				var king = KingVariables._Character;
				ProCamera2D.Instance.MoveCameraInstantlyToPosition(king.CameraTarget.transform.position);
				ProCamera2D.Instance.AddCameraTarget(king.CameraTarget.transform, 1f, 1f);
			}

			// Set component target to King
			var procam2DTriggerBounds = FindObjectsOfType<ProCamera2DTriggerBoundaries>();

			// Triggers flagged UseKingAsTarget stop using the targets' midpoint and track the
			// character's transform instead; the zoom and influence loops below do the same.
			foreach (var procam2DTrigger in procam2DTriggerBounds)
			{
				if (procam2DTrigger.UseKingAsTarget)
				{
					procam2DTrigger.UseTargetsMidPoint = false;
					procam2DTrigger.TriggerTarget = KingVariables._theKing.transform;
				}
			}

			var procam2DTriggerZoom = FindObjectsOfType<ProCamera2DTriggerZoom>();

			foreach (var procam2DTrigger in procam2DTriggerZoom)
			{
				if (procam2DTrigger.UseKingAsTarget)
				{
					procam2DTrigger.UseTargetsMidPoint = false;
					procam2DTrigger.TriggerTarget = KingVariables._theKing.transform;
				}
			}

			var procam2DTriggerInfluence = FindObjectsOfType<ProCamera2DTriggerInfluence>();

			foreach (var procam2DTrigger in procam2DTriggerInfluence)
			{
				if (procam2DTrigger.UseKingAsTarget)
				{
					procam2DTrigger.UseTargetsMidPoint = false;
					procam2DTrigger.TriggerTarget = KingVariables._theKing.transform;
				}
			}
			
			// Captured once; later speed changes by other code are not seen by the cancel-window
			// restore.
			_runSpeedBackup = KingVariables._characterRun.RunSpeed;

			// Starting both timers now means no stance change can happen until toNoCombatTime has
			// passed after load.
			_idleTime = Time.time;
			_noCombatTime = Time.time;
			
			// Sets the field directly so the setter's save isn't triggered while loading.
			_darkShieldAvailable = ESAsync.Load("SkillController.DarkShieldAvailable", true);

			// Pre-damage can raise an auto-parry shield, zero damage marks a parry, and damage
			// interrupts a katana charge.
			KingVariables._health.OnHitPreDamage += OnHitPreDamage;
			KingVariables._health.OnHitZeroDamage += OnHitZeroDamage;
			KingVariables._health.OnHitDamage += OnHitDamage;
			KingVariables._health.OnDeath += OnKingDeath;

			// Both callbacks only set _spearAttackHit; the descent loop sees it next frame and
			// treats it as an enemy impact.
			spearAttackDamage.onHitDamageable +=
				delegate {
					_spearAttackHit = true;
				};
			spearAttackDamage.onHitNoDamageable += delegate (GameObject health, int damage)
			{
				_spearAttackHit = true;
			};
		}

		/// <summary>
		/// Idle timers are updated before input so a stance change and a skill can't both be
		/// decided from stale timers in the same frame.
		/// </summary>
		public void Update()
		{
			AwayFromKeyboard();
			HandleSkillsInput();
		}

		/// <summary>
		/// The else-if chain allows one stance change per frame: NoCombat after toNoCombatTime of
		/// idle, then sleep toSleepTime later, or clearing either stance when its option is
		/// switched off.
		/// </summary>
		private void AwayFromKeyboard()
		{
			if (_character._animator.GetBool(Idle))
			{
				// Example with defaults: idle from t = 0 gives NoCombat at t = 3 and sets
				// _noCombatTime = 3, so sleep comes at t = 33 if nothing resets the timers.
				if (canToNoCombatStance && Time.time - _idleTime >= toNoCombatTime
				    && !_character._animator.GetBool(NoCombat))
				{
					_character._animator.SetBool(NoCombat, true);
					_noCombatTime = Time.time;
				}
				else if (canSleep && Time.time - _noCombatTime >= toSleepTime
				         && !_character._animator.GetBool(Sleeping)
				         && _character.ConditionState.CurrentState != CharacterStates.CharacterConditions.ControlledMovement)
				{
					// Sleep is also refused while the character is in ControlledMovement, such as
					// during a hard attack or spear.
					inSleepingStatusFeedbacks?.PlayFeedbacks();
					_character._animator.SetBool(Sleeping, true);
				}
				else if (!canToNoCombatStance && _character._animator.GetBool(NoCombat))
				{
					// Turning the option off while in the stance clears it on the next idle frame.
					_character._animator.SetBool(NoCombat, false);
				}
				else if (!canSleep && _character._animator.GetBool(Sleeping))
				{
					_character._animator.SetBool(Sleeping, false);
				}
			}
			else
			{
				// Only _idleTime resets here; _noCombatTime is reset by input, so moving without
				// input delays NoCombat but not sleep.
				_idleTime = Time.time;
			}
		}

		/// <summary>
		/// Called by Rewired for every registered input event, independent of which action it was.
		/// </summary>
		private void AnyInputDelegate(InputActionEventData obj)
		{
			// Input is ignored while the intro screen keeps the game frozen
			if (PersistentSingleton<GameManager>.Instance.introFreeze)
			{
				return;
			}

			// Any input restarts both the stance and sleep countdowns.
			_idleTime = Time.time;
			_noCombatTime = Time.time;

			// Waking goes to NoCombat first; a later input while Normal clears NoCombat, so it
			// takes two inputs to return to combat stance.
			if (_character._animator.GetBool(Sleeping))
			{
				// The wake-up feedback is skipped while temporarily invulnerable, but the stance
				// still changes.
				if (!KingVariables._health.TemporaryInvulnerable)
					outSleepingStatusFeedbacks?.PlayFeedbacks();
				_character._animator.SetBool(Sleeping, false);
				_character._animator.SetBool(NoCombat, true);
			}
			else if (_character._animator.GetBool(NoCombat)
			         && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal)
			{
				// Requiring Normal keeps the NoCombat stance through states such as
				// ControlledMovement.
				_character._animator.SetBool(NoCombat, false);
			}
		}

		/// <summary>
		/// Each skill has its own independent gate, so several can be started in one frame if their
		/// inputs and conditions all hold.
		/// </summary>
		private void HandleSkillsInput()
		{
			// Aiming the bow blocks every skill, including queued repeats.
			if (KingVariables._bowController.IsAiming)
				return;

			// Raw axes are stored in _playerInput; the katana slash and feint coroutines read this
			// value later.
			_playerInput = new Vector2(_player.GetAxisRaw(0),
				_player.GetAxisRaw(1));

			// A fresh press or a queued repeat tries a basic attack; otherwise, holding the button
			// while no skill runs starts a hard-attack load with ignoreCD true.
			if (BasicAttackButtonDown || _repeatBasicAttack)
			{
				// The basic attack needs enough blood and the character free of wall cling, push,
				// impact, teleport, hurt and rest, in Normal state and alive.
				if (basicAttack && !_hardAttackLoading && _characterHealing.HaveEnough(basicAttackBloodCost, false) &&
				    !characterAnimator.GetBool(WallClinging) && !characterAnimator.GetBool(Pushing)
				    && !characterAnimator.GetBool(Impact) && !characterAnimator.GetBool(Teleport)
				    && !characterAnimator.GetBool(Hurt) && !characterAnimator.GetBool(Resting)
				    && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal
				    && characterAnimator.GetBool(Alive))
				{
					// A press during a running skill is queued and retried every frame until the
					// skill ends, clearing any queued scythe repeat.
					if (_skillInProgress)
					{
						_repeatBasicAttack = true;
						_repeatScytheAttack = false;
						_repeatScytheInstantAttack = false;
					}
					else
					{
						// The basic attack always fires first; a hard-attack load then starts
						// alongside it if vertical input is between -0.5 and 0.5 and the hard cost
						// is affordable, and it only charges while the button stays held.
						this.BasicAttack();

						if (hardAttack && _playerInput.y > -0.5 && _playerInput.y < 0.5
						               && _characterHealing.HaveEnough(KingPerks.CheckFinalBloodCost(hardAttackBloodCost),
							               false))
							HardAttackStartLoad(false);

						_repeatBasicAttack = false;
						_repeatScytheAttack = false;
						_repeatScytheInstantAttack = false;
					}
				}
			}			
			else if (BasicAttackButton && !_skillInProgress && !_hardAttackLoading && basicAttack
			         && _characterHealing.HaveEnough(basicAttackBloodCost, false)
			         && !characterAnimator.GetBool(WallClinging) && !characterAnimator.GetBool(Pushing)
			         && !characterAnimator.GetBool(Impact) && !characterAnimator.GetBool(Teleport)
			         && !characterAnimator.GetBool(Hurt) && !characterAnimator.GetBool(Resting)
			         && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal
			         && characterAnimator.GetBool(Alive) && hardAttack && _playerInput.y > -0.5 &&
			         _playerInput.y < 0.5
			         && _characterHealing.HaveEnough(KingPerks.CheckFinalBloodCost(hardAttackBloodCost), false))
				HardAttackStartLoad(true);

			// The regular scythe runs only when the instant variant is off; the block below
			// handles the instant one, so at most one of them answers each press.
			if (scytheAttackAllowed && !scytheInstantAttackAllowed)
			{
				if (_player.GetButtonDown(51)
				    || _repeatScytheAttack)
				{
					// Vertical input must be at least -0.5, which keeps strong down input out of
					// the scythe.
					if (_playerInput.y >= -0.5f
					    && !characterAnimator.GetBool(WallClinging)
					    && !characterAnimator.GetBool(Pushing)
					    && !characterAnimator.GetBool(Impact)
					    && !characterAnimator.GetBool(Teleport)
					    && !characterAnimator.GetBool(Hurt)
					    && !characterAnimator.GetBool(Hurt)
					    && !characterAnimator.GetBool(Resting)
					    && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal
					    && characterAnimator.GetBool(Alive))
					{
						// Queued like the basic attack; the queue replaces any pending
						// basic-attack repeat.
						if (_skillInProgress)
						{
							_repeatBasicAttack = false;
							_repeatScytheAttack = true;
							_repeatScytheInstantAttack = false;
						}
						else
						{
							// The cost failure feedback is suppressed when a basic attack is
							// queued, and all repeats are cleared either way.
							if (_characterHealing.HaveEnough(KingPerks.CheckFinalBloodCost(scytheAttackBloodCost), false))
								this.ScytheAttack();
							else if (!_repeatBasicAttack)
								cantPayBloodCostFeedbacks?.PlayFeedbacks();

							_repeatBasicAttack = false;
							_repeatScytheAttack = false;
							_repeatScytheInstantAttack = false;
						}
					}
				}
			}

			// Same flow as above, but the cost failure feedback always plays.
			if (scytheAttackAllowed && scytheInstantAttackAllowed)
			{
				if (_player.GetButtonDown(51)
				    || _repeatScytheInstantAttack)
				{
					if (_playerInput.y >= -0.5f
					    && !characterAnimator.GetBool(WallClinging)
					    && !characterAnimator.GetBool(Pushing)
					    && !characterAnimator.GetBool(Impact)
					    && !characterAnimator.GetBool(Teleport)
					    && !characterAnimator.GetBool(Hurt)
					    && !characterAnimator.GetBool(Resting)
					    && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal
					    && characterAnimator.GetBool(Alive))
					{
						if (_skillInProgress)
						{
							_repeatBasicAttack = false;
							_repeatScytheAttack = false;
							_repeatScytheInstantAttack = true;
						}
						else
						{
							if (_characterHealing.HaveEnough(
								    KingPerks.CheckFinalBloodCost(scytheInstantAttackBloodCost), false))
								this.ScytheInstantAttack();
							else
								cantPayBloodCostFeedbacks?.PlayFeedbacks();

							_repeatBasicAttack = false;
							_repeatScytheAttack = false;
							_repeatScytheInstantAttack = false;
						}
					}
				}
			}

			// A new throw needs _currentScythe to compare equal to null, which holds once the
			// previous scythe object has been destroyed.
			if (_player.GetButtonDown(81)
			    && !this._skillInProgress
			    && this.throwScytheAllowed
			    && this._currentScythe == null
			    && !characterAnimator.GetBool(WallClinging)
			    && !characterAnimator.GetBool(Pushing)
			    && !characterAnimator.GetBool(Dashing)
			    && !characterAnimator.GetBool(Impact)
			    && !characterAnimator.GetBool(Teleport)
			    && !characterAnimator.GetBool(Hurt)
			    && !characterAnimator.GetBool(Resting)
			    && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal
			    && characterAnimator.GetBool(Alive)
			   )
			{
				// Affordability is checked with the perk-adjusted cost that ThrowScytheCoroutine
				// later consumes.
				if (_characterHealing.HaveEnough(KingPerks.CheckFinalBloodCost(throwScytheBloodCost), false))
					this.ThrowScythe();
				else
					cantPayBloodCostFeedbacks?.PlayFeedbacks();
			}

			// The spear needs strong down input (below -0.8), the character airborne, and both the
			// global skill flag and the separate spear flag clear.
			if (_player.GetButtonDown(62)
			    && _playerInput.y < -0.8f
			    && !this._spearInProgress
			    && !this._skillInProgress
			    && spearAttackAllowed
			    && !_controller.State.IsGrounded
			    && !characterAnimator.GetBool(WallClinging)
			    && !characterAnimator.GetBool(Pushing)
			    && !characterAnimator.GetBool(Impact)
			    && !characterAnimator.GetBool(Teleport)
			    && !characterAnimator.GetBool(Hurt)
			    && !characterAnimator.GetBool(Resting)
			    && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal
			    && characterAnimator.GetBool(Alive)
			   )
			{
				// Uses the same perk-aware cost property that the coroutine consumes.
				if (_characterHealing.HaveEnough(this.FinalSpearAttackBloodCost, false))
					this.SpearAttack();
				else
					cantPayBloodCostFeedbacks?.PlayFeedbacks();
			}

			// The slash and the feint share action 63; the slash answers only when not dashing and
			// the feint only while dashing.
			if (_player.GetButtonDown(63)
			    && !this._skillInProgress
			    && katanaSlashAllowed
			    && !characterAnimator.GetBool(WallClinging)
			    && !characterAnimator.GetBool(Pushing)
			    && !characterAnimator.GetBool(Dashing)
			    && !characterAnimator.GetBool(Impact)
			    && !characterAnimator.GetBool(Teleport)
			    && !characterAnimator.GetBool(Hurt)
			    && !characterAnimator.GetBool(Resting)
			    && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal
			    && characterAnimator.GetBool(Alive)
			   )
			{
				if (_characterHealing.HaveEnough(KingPerks.CheckFinalBloodCost(katanaSlashBloodCost), false))
					this.KatanaSlash();
				else
					cantPayBloodCostFeedbacks?.PlayFeedbacks();
			}

			// Feint gate: same checks as the slash, but Dashing must be true.
			if (_player.GetButtonDown(63)
			    && !this._skillInProgress
			    && katanaFeintAllowed
			    && !characterAnimator.GetBool(WallClinging)
			    && !characterAnimator.GetBool(Pushing)
			    && characterAnimator.GetBool(Dashing)
			    && !characterAnimator.GetBool(Impact)
			    && !characterAnimator.GetBool(Teleport)
			    && !characterAnimator.GetBool(Hurt)
			    && !characterAnimator.GetBool(Resting)
			    && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal
			    && characterAnimator.GetBool(Alive)
			   )
			{
				if (_characterHealing.HaveEnough(KingPerks.CheckFinalBloodCost(katanaFeintBloodCost), false))
					this.KatanaFeint();
				else
					cantPayBloodCostFeedbacks?.PlayFeedbacks();
			}

			// The portal needs a remaining charge, level permission, 0.7 seconds since the last
			// cast ended, the character grounded, and Idle or dangling movement.
			if (darkPortalAllowed
			    && Singleton<LevelManager>.Instance.DarkPortalAllowed
			    && darkPortalMaxLoads > 0
			    && darkPortalCurrentLoads > 0
			    && Time.time - _lastDarkPortalStartTime > 0.7f
			    && _player.GetButtonDown(80)
			    && !characterAnimator.GetBool(WallClinging)
			    && !characterAnimator.GetBool(Pushing)
			    && !characterAnimator.GetBool(Dashing)
			    && !characterAnimator.GetBool(Impact)
			    && !characterAnimator.GetBool(Teleport)
			    && !characterAnimator.GetBool(Hurt)
			    && !characterAnimator.GetBool(Resting)
			    && characterAnimator.GetBool(Alive)
			    && !this._skillInProgress
			    && _controller.State.IsGrounded
			    && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Normal
			    && (_character.MovementState.CurrentState == CharacterStates.MovementStates.Idle
			        || _character.MovementState.CurrentState == CharacterStates.MovementStates.Dangling
			        || _character.MovementState.CurrentState == CharacterStates.MovementStates.InverseDangling)
			   )
			{
				// Boss rush scenes block the portal even when every other condition holds.
				if (!Singleton<LevelManager>.Instance.IsBossRushScene)
				{
					this.DarkPortal();
				}
			}

			// The shield doesn't check _skillInProgress or animation flags, so it can be raised
			// during another skill.
			if (darkShieldAllowed && _darkShieldAvailable && _player.GetButtonDown(83)
			                      && characterAnimator.GetBool(Alive)
			                      && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions
				                      .Normal
			   )
				this.DarkShield();

			// A potion needs a charge, no cooldown, health below maximum, no invulnerability, and
			// not being in the boss rush pre-fight room.
			if (_potionAvailable && potionMaxLoads > 0 && potionCurrentLoads > 0
			                     && _player.GetButtonDown(84)
			                     && characterAnimator.GetBool(Alive)
			                     && _character.ConditionState.CurrentState == CharacterStates.CharacterConditions
				                     .Normal
			                     && !KingVariables._health.Invulnerable
			                     && KingVariables._health.CurrentHealth < KingVariables._health.MaximumHealth
			                     && !Singleton<LevelManager>.Instance.IsBossRushPreFightRoom)
				this.Potion();
		}

		/// <summary>
		/// Only _idleTime resets here; _noCombatTime is left unchanged.
		/// </summary>
		public void ResetSleepTime()
		{
			_idleTime = Time.time;
		}

		/// <summary>
		/// Disables both this component and the Character component, so skills and movement stop
		/// together.
		/// </summary>
		public void DisableController()
		{
			enabled = false;
			_character.enabled = false;
		}

		public void EnableController()
		{
			enabled = true;
			_character.enabled = true;
		}

		/// <summary>
		/// Delegates to Character.Freeze; this component keeps running.
		/// </summary>
		public void FreezeController()
		{
			_character.Freeze();
		}

		public void UnfreezeController()
		{
			_character.UnFreeze();
		}

		/// <summary>
		/// Each later check can override an earlier one. Example: airborne with x 0.7 and y -0.3
		/// first sets down (-1), then the right check (y &gt; -0.35) sets 2 again.
		/// </summary>
		private void FourDirection()
		{
			var playerInput = new Vector2(_player.GetAxisRaw(0),
				_player.GetAxisRaw(1));

			_x = playerInput.x;
			_y = playerInput.y;

			// The skill object is mirrored through its x scale rather than rotated, and the hit
			// particle anchor moves to the matching side.
			if (characterAnimator.GetBool(FacingRight))
			{
				attackDirection = 2;
				skillObject.transform.localRotation = Quaternion.identity;
				skillObject.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
				hitParticlePos.transform.localPosition = new Vector3(4.55f, 0, 0);
			}
			else
			{
				attackDirection = -2;
				skillObject.transform.localRotation = Quaternion.identity;
				skillObject.transform.localScale = new Vector3(-0.7f, 0.7f, 0.7f);
				hitParticlePos.transform.localPosition = new Vector3(-4.55f, 0, 0);
			}

			// Down is chosen only when the character isn't standing on something, so on the ground
			// down input keeps a horizontal attack.
			if (_y < 0 && !characterAnimator.GetBool(CollidingBelow))
			{
				attackDirection = -1;
				skillObject.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
				skillObject.transform.localRotation = Quaternion.AngleAxis(-90, Vector3.forward);
				hitParticlePos.transform.localPosition = new Vector3(0, -4.9f, 0);
			}

			// Up wins over both horizontal checks below, since they require y below 0.5.
			if (_y >= 0.5f)
			{
				attackDirection = 1;
				skillObject.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
				skillObject.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
				hitParticlePos.transform.localPosition = new Vector3(0, 4.9f, 0);
			}

			// A clear horizontal input overrides the facing default; y between -0.35 and 0.5
			// counts as horizontal.
			if (_x < -0.5f && _y > -0.35f && _y < 0.5f)
			{
				attackDirection = -2;
				skillObject.transform.localRotation = Quaternion.identity;
				skillObject.transform.localScale = new Vector3(-0.7f, 0.7f, 0.7f);
				hitParticlePos.transform.localPosition = new Vector3(-4.55f, 0, 0);
			}

			if (_x > 0.5f && _y > -0.35f && _y < 0.5f)
			{
				attackDirection = 2;
				skillObject.transform.localRotation = Quaternion.identity;
				skillObject.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
				hitParticlePos.transform.localPosition = new Vector3(4.55f, 0, 0);
			}
		}

		/// <summary>
		/// Chooses only left or right from facing; the axes are read through the legacy Input class
		/// and don't affect the result.
		/// </summary>
		private void TwoDirection()
		{
			_x = Input.GetAxisRaw("Horizontal");
			_y = Input.GetAxisRaw("Vertical");

			if (characterAnimator.GetBool(FacingRight))
			{
				attackDirection = 2;
				skillObject.transform.eulerAngles = Vector3.forward * 0;
				skillObject.transform.localScale = new Vector3(1f, 1f, 1f);
			}
			else
			{
				attackDirection = -2;
				skillObject.transform.eulerAngles = Vector3.forward * 0;
				skillObject.transform.localScale = new Vector3(-1f, 1f, 1f);
			}
		}

		/// <summary>
		/// Runs one basic attack step: sets the skill and cooldown, spends blood, picks the
		/// direction and combo step, spawns a wave if perks allow, and clears the animator bools
		/// after basicAttackDuration.
		/// </summary>
		private IEnumerator BasicAttackCoroutine()
		{
			// Clears the scythe bools so the animator can leave a scythe animation for the attack.
			StopScytheBools();

			// Cooldown shrinks by 0.04 s per speed perk; for example 0.3 s with 2 perks gives 0.22
			// s. No lower bound is applied.
			SetSkillAndCooldown(Skill.BasicAttack, basicAttackCooldown - 0.04f * KingVariables._basicAttackSpeedPerks);
			_characterHealing.ConsumeHealingResource(basicAttackBloodCost);

			_basicAttackInProgress = true;
			// Facing is recorded when the attack starts and exposed through BasicAttackToRight.
			_basicAttackToRight = KingVariables._Character.IsFacingRight;

			FourDirection();

			// SetSkillAndCooldown has already moved the previous skill into _lastSkill, so the
			// combo continues only if that was a basic attack started less than cooldown + 0.55 s
			// ago; otherwise it restarts at step 1.
			if (!(_lastSkill == Skill.BasicAttack && (Time.time - _lastSkillStartTime < (basicAttackCooldown + .55f))))
			{
				_attackAnim = 1;
			}

			var isOnAir = !_controller.State.IsGrounded;
			var isAttackingUp = attackDirection == 1;
			var isAttackingDown = attackDirection == -1;
			
			_character._animator.SetBool(BasicAttackUp, isAttackingUp);
			_character._animator.SetBool(BasicAttackDown, isAttackingDown);
			_character._animator.SetBool(BasicAttackOnAir, isOnAir);
			
			// Combo length depends on position: 3 steps on the ground horizontally, 2 upward on
			// the ground, and 1 in the air.
			if (!isOnAir)
			{
				if (!isAttackingUp)
				{
					if (_attackAnim > 3)
					{
						_attackAnim = 1;
					}

					if (_character.IsFacingRight)
					{
						// Moving forward adds the character's speed to the wave, capped at 5 (12
						// while dashing). Example: speed.x 8 while running gives 5; standing still
						// gives 0.
						if (_controller.Speed.x > 0)
						{
							var speedX = _character.MovementState.CurrentState == CharacterStates.MovementStates.Dashing
								? 12
								: 5;
							StartCoroutine(BasicAttackWaveCoroutine(0, Mathf.Min(speedX, Mathf.Abs(_controller.Speed.x))));
						}
						else
							StartCoroutine(BasicAttackWaveCoroutine(0, 0));
					}
					else
					{
						if (_controller.Speed.x < 0)
						{
							var speedX = _character.MovementState.CurrentState == CharacterStates.MovementStates.Dashing
								? 12
								: 5;
							StartCoroutine(BasicAttackWaveCoroutine(180, Mathf.Min(speedX, Mathf.Abs(_controller.Speed.x))));
						}
						else
							StartCoroutine(BasicAttackWaveCoroutine(180, 0));
					}
				}
				else
				{
					if (_attackAnim > 2)
					{
						_attackAnim = 1;
					}

					// Vertical and air caps differ: ground up 5, air down 10, air up 3, air
					// horizontal 7 or 12 while dashing.
					if (_controller.Speed.y > 0)
						StartCoroutine(BasicAttackWaveCoroutine(90, Mathf.Min(5, Mathf.Abs(_controller.Speed.y))));
					else
						StartCoroutine(BasicAttackWaveCoroutine(90, 0));
				}
			}
			else
			{
				if (_attackAnim > 1)
				{
					_attackAnim = 1;
				}
				
				if (isAttackingDown) // Attack down on air
				{
					if (_controller.Speed.y < 0)
						StartCoroutine(BasicAttackWaveCoroutine(270, Mathf.Min(10, Mathf.Abs(_controller.Speed.y))));
					else
						StartCoroutine(BasicAttackWaveCoroutine(270, 0));
				}
				else if (isAttackingUp) // Attack up on air
				{
					if (_controller.Speed.y > 0)
						StartCoroutine(BasicAttackWaveCoroutine(90, Mathf.Min(3, Mathf.Abs(_controller.Speed.y))));
					else
						StartCoroutine(BasicAttackWaveCoroutine(90, 0));
				}
				else if (_character.IsFacingRight)
				{
					if (_controller.Speed.x > 0)
					{
						var speedX = _character.MovementState.CurrentState == CharacterStates.MovementStates.Dashing
							? 12
							: 7;
						StartCoroutine(BasicAttackWaveCoroutine(0, Mathf.Min(speedX, Mathf.Abs(_controller.Speed.x))));
					}
					else
						StartCoroutine(BasicAttackWaveCoroutine(0, 0));
				}
				else
				{
					if (_controller.Speed.x < 0)
					{
						var speedX = _character.MovementState.CurrentState == CharacterStates.MovementStates.Dashing
							? 12
							: 7;
						StartCoroutine(BasicAttackWaveCoroutine(180, Mathf.Min(speedX, Mathf.Abs(_controller.Speed.x))));
					}
					else
						StartCoroutine(BasicAttackWaveCoroutine(180, 0));
				}
			}

			// Only the bool for the current step is set; the wait below clears all three.
			if (_attackAnim == 1)
			{
				_character._animator.SetBool(BasicAttack1, true);
			}
			else if (_attackAnim == 2)
			{
				_character._animator.SetBool(BasicAttack2, true);
			}
			else if (_attackAnim == 3)
			{
				_character._animator.SetBool(BasicAttack3, true);
			}

			// Feedbacks are chosen from _attackAnim before the increment, so they match the bool
			// just set.
			AttackFeedbacksStart();

			// The step advances here and wraps through the caps above on the next attack.
			_attackAnim++;

			_attackTime = Time.time;

			yield return new WaitForSeconds(basicAttackDuration);

			_character._animator.SetBool(BasicAttackUp, false);
			_character._animator.SetBool(BasicAttackDown, false);
			_character._animator.SetBool(BasicAttackOnAir, false);
			
			_character._animator.SetBool(BasicAttack1, false);
			_character._animator.SetBool(BasicAttack2, false);
			_character._animator.SetBool(BasicAttack3, false);
			skillObject.transform.localRotation = Quaternion.identity;

			// Direction returns to 0 so outside code sees no basic attack in progress.
			attackDirection = 0;
			_basicAttackInProgress = false;
		}

		/// <summary>
		/// Spawns the sword wave projectile if a sword range perk is acquired, moves it along the
		/// attack angle, then fades and stops it.
		/// </summary>
		private IEnumerator BasicAttackWaveCoroutine(float angleRotation, float kingSpeed)
		{
			// Waits one frame before reading the perks and spawn transform.
			yield return null;
			var hasBasicRange = KingPerks.Perks[KingPerks.PerkId.SwordRange1].Acquired;
			var hasBigRange = KingPerks.Perks[KingPerks.PerkId.SwordRange2].Acquired;

			if (!hasBasicRange && !hasBigRange)
				yield break;

			var rotation = KingVariables._theKing.transform.rotation;
			// The angle is relative to the character's rotation, so waves follow gravity rotation.
			// 0 = forward right, 90 = up, 180 = left, 270 = down.
			var angle = rotation * Quaternion.AngleAxis(angleRotation, Vector3.forward);
			// The target is 10000 units away; with SetSpeedBased the DOMove argument is a speed,
			// so the wave moves at wave speed plus kingSpeed units per second until it is killed.
			var moveDir = angle * (Vector3)Vector2.right * 10000;

			var position = basicAttackWaveSpawn.position;
			// Zeroing z keeps the wave on the 2D plane regardless of the spawn transform's depth.
			position.z = 0;

			Animator wave;
			Tweener tween;
			if (hasBasicRange && hasBigRange)
			{
				wave = Instantiate(basicAttackBigWavePrefab, position, angle);
				// The object lives 2.25 s past its active duration, leaving time for the fade-out
				// before it is destroyed.
				Destroy(wave.gameObject, basicAttackBigWaveDuration + 2.25f);
				tween = wave.transform
					.DOMove(wave.transform.position + moveDir, basicAttackBigWaveSpeed + kingSpeed, false)
					.SetSpeedBased();
				yield return new WaitForSeconds(basicAttackBigWaveDuration);
			}
			else
			{
				wave = Instantiate(basicAttackWavePrefab, position, angle);
				Destroy(wave.gameObject, basicAttackWaveDuration + 2.25f);
				tween = wave.transform
					.DOMove(wave.transform.position + moveDir, basicAttackWaveSpeed + kingSpeed, false).SetSpeedBased();
				yield return new WaitForSeconds(basicAttackWaveDuration);
			}

			// Fade starts after the active duration, and the tween is killed 0.25 s later.
			wave.SetBool(AnimatorSpearShrapnelDestroy, true);
			yield return new WaitForSeconds(0.25f);
			tween.Kill();
		}

		public void StopBasicAttackBools()
		{
			_character._animator.SetBool(BasicAttack1, false);
			_character._animator.SetBool(BasicAttack2, false);
			_character._animator.SetBool(BasicAttack3, false);
		}

		/// <summary>
		/// For cancelAbilitiesDuration, forces movement and run speed to 2 and blocks dash, jump
		/// and healing, then restores them.
		/// </summary>
		private IEnumerator BasicAttackCancelAbilitiesCoroutine()
		{
			KingVariables._characterHorizontalMovement.MovementSpeed = 2f;
			KingVariables._characterRun.RunSpeed = 2f;

			// Only abilities that were allowed when the window opened are blocked and later
			// restored. If windows overlap, the later one sees them already blocked and leaves
			// them alone, so they return when the earlier window ends.
			var cancelDash = KingVariables._characterDash.AbilityPermitted;
			var cancelJump = KingVariables._characterJump.AbilityPermitted;
			var cancelHealing = !KingVariables._characterHealing.CancelUse;

			if (cancelDash)
				KingVariables._characterDash.AbilityPermitted = false;
			if (cancelJump)
				KingVariables._characterJump.AbilityPermitted = false;
			if (cancelHealing)
				KingVariables._characterHealing.CancelUse = true;

			yield return new WaitForSeconds(cancelAbilitiesDuration);

			// Both speeds go back to the run speed captured in Start, not to the values they had
			// before the window.
			KingVariables._characterHorizontalMovement.MovementSpeed = _runSpeedBackup;
			KingVariables._characterRun.RunSpeed = _runSpeedBackup;
			
			if (cancelDash)
				KingVariables._characterDash.AbilityPermitted = true;
			if (cancelJump)
				KingVariables._characterJump.AbilityPermitted = true;
			if (cancelHealing)
				KingVariables._characterHealing.CancelUse = false;

			// On the ground the jump counter is refilled, so jumps blocked during the window are
			// usable right away.
			if (_controller.State.IsGrounded)
			{
				KingVariables._characterJump.ResetNumberOfJumps();
			}
		}

		/// <summary>
		/// Charges a hard attack while the button is held. Early release or a hurt state aborts,
		/// while a full charge waits for release and then starts HardAttackCoroutine.
		/// </summary>
		private IEnumerator HardAttackLoadCoroutine(bool ignoreCD)
		{
			// _skillInProgress is also forced true on every loop pass, because the basic attack's
			// cooldown coroutine could otherwise clear it during the charge.
			_skillInProgress = true;
			_hardAttackLoading = true;
			hardAttackStartLoadFeedbacks?.PlayFeedbacks();

			var timeToLoad = 0f;
			// timeToLoad is charge progress from 0 to 1; the loop ends after about
			// hardAttackLoadDuration seconds of holding.
			while (timeToLoad <= 1f)
			{
				_skillInProgress = true;
				if (!BasicAttackButton || characterAnimator.GetBool(Hurt))
				{
					hardAttackStartLoadFeedbacks?.StopFeedbacks();
					hardAttackNotLoadedFeedbacks?.PlayFeedbacks();
					// Example: load 1 s, release at 0.6 s, so 0.6 >= 0.5 and the extra audio
					// plays.
					if (timeToLoad * hardAttackLoadDuration >= timeWaitNoLoadedAudio)
						hardAttackNotLoadedAudioFeedbacks?.PlayFeedbacks();
					// A load started from a hold (ignoreCD true) always frees the skill flag. One
					// started with a basic attack frees it only after basicAttackDuration of
					// holding; for example a release at 0.1 s with 0.234 leaves it to the basic
					// attack's cooldown timer.
					if (ignoreCD || (timeToLoad * hardAttackLoadDuration >= basicAttackDuration))
						_skillInProgress = false;

					_hardAttackLoading = false;

					yield break;
				}

				yield return null;

				// Progress is added after the yield, so the release check sees the previous
				// frame's progress.
				timeToLoad += Time.deltaTime / hardAttackLoadDuration;
			}

			// Full charge: switches from the loading feedbacks to the loaded feedbacks.
			hardAttackStartLoadFeedbacks?.StopFeedbacks();
			hardAttackLoadedFeedbacks?.PlayFeedbacks();

			// Rumbles both motors when vibration is enabled, and plays the advanced vibration clip
			// when one is assigned.
			if (shakeOnChargeHardAttack && PersistentSingleton<GameManager>.Instance.haveVibration)
			{
				ReInput.players.GetPlayer(0).SetVibration(0, 0.4f, 0.2f);
				ReInput.players.GetPlayer(0).SetVibration(1, 0.4f, 0.2f);

				if (hardLoadVibrationClipPS5 != null)
				{
                    DualSense.AdvancedVibration(0, hardLoadVibrationClipPS5, false, 0.8f);
				}
				
			}

			// After a full charge it waits for release or hurt; the attack fires only on release.
			yield return new WaitUntil(() => BasicAttackButtonUp || characterAnimator.GetBool(Hurt));

			// A release during pause is held until the game resumes, so the attack doesn't fire
			// while paused.
			if (PersistentSingleton<GameManager>.Instance.Paused)
			{
				yield return new WaitUntil(() => !PersistentSingleton<GameManager>.Instance.Paused);
			}

			hardAttackLoadedFeedbacks?.StopFeedbacks();

			// Being hurt while fully charged cancels with no cost or cooldown.
			if (characterAnimator.GetBool(Hurt))
			{
				hardAttackNotLoadedFeedbacks?.PlayFeedbacks();
				_hardAttackLoading = false;
				_skillInProgress = false;

				yield break;
			}

			// The attack runs in its own coroutine; this one ends here.
			StartCoroutine(HardAttackCoroutine());
		}

		/// <summary>
		/// Performs the hard attack: spends blood, sets the cooldown, shakes the camera, then holds
		/// the character in place with gravity off until hardAttackDuration passes or the character
		/// is hurt.
		/// </summary>
		private IEnumerator HardAttackCoroutine()
		{
			// Cost and cooldown are charged on release, not when the load starts.
			SetSkillAndCooldown(Skill.HardAttack, hardAttackCooldown);
			_characterHealing.ConsumeHealingResource(KingPerks.CheckFinalBloodCost(hardAttackBloodCost));
			// Clearing the loading flag lets basic attacks through the gate again, though
			// _skillInProgress still blocks them until the cooldown ends.
			_hardAttackLoading = false;

			TwoDirection();

			if (hardAttackShake)
			{
				ProCamera2DShake.Instance.Shake("HardAttackShake");

				if (PersistentSingleton<GameManager>.Instance.haveVibration)
				{
					ReInput.players.GetPlayer(0).SetVibration(0, 0.5f, 0.3f);
					ReInput.players.GetPlayer(0).SetVibration(1, 0.5f, 0.3f);

					if (hardAttackVibrationClipPS5 != null)
					{
						DualSense.AdvancedVibration(0, hardAttackVibrationClipPS5, false, 0.6f);
					}
				}
			}

			if (_character.IsFacingRight)
			{
				hardAttackLoadedFeedbacks?.StopFeedbacks();
				hardAttackRightFeedbacks?.PlayFeedbacks();
			}

			if (!_character.IsFacingRight)
			{
				hardAttackLoadedFeedbacks?.StopFeedbacks();
				hardAttackLeftFeedbacks?.PlayFeedbacks();
			}

			// Any dash is stopped so it can't carry the character during the attack.
			if (KingVariables._Character.MovementState.CurrentState == CharacterStates.MovementStates.Dashing)
			{
				KingVariables._characterDash.StopDash();
			}

			// Walk speed is saved and zeroed, then restored after the wait.
			var speedBackUp = KingVariables._characterHorizontalMovement.MovementSpeed;
			KingVariables._characterHorizontalMovement.MovementSpeed = 0;

			// Gravity off and forces zeroed keep the character still in the air for the attack.
			KingVariables._corgiController.GravityActive(false);
			KingVariables._corgiController.SetForce(Vector2.zero);

			// ControlledMovement also blocks the Normal-state gates of the other skills.
			_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
			_character._animator.SetBool(HAttack, true);

			var startTime = Time.time;
			// Ends early if hurt; the restore below runs in both cases.
			yield return new WaitWhile(() => Time.time - startTime < hardAttackDuration
			                                 && !characterAnimator.GetBool(Hurt));

			KingVariables._characterHorizontalMovement.MovementSpeed = speedBackUp;
			KingVariables._corgiController.GravityActive(true);
			_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
			_character._animator.SetBool(HAttack, false);

			skillObject.transform.eulerAngles = Vector3.forward * 0;
		}

		/// <summary>
		/// Runs one scythe swing: sets the cooldown, spends blood, resets the scythe bools,
		/// schedules their delayed reset and the movement freeze, then picks ground step 1 or 2 or
		/// the air swing.
		/// </summary>
		private IEnumerator ScytheCoroutine()
		{
			SetSkillAndCooldown(Skill.ScytheAttack, scytheAttackCooldown);
			_characterHealing.ConsumeHealingResource(KingPerks.CheckFinalBloodCost(scytheAttackBloodCost));

			_character._animator.SetBool(AttackInstant, false);
			_character._animator.SetBool(ScytheAttackCharge, false);
			_character._animator.SetBool(ScytheAttack1, false);
			_character._animator.SetBool(ScytheAttack2, false);
			_character._animator.SetBool(ScytheAttackAir, false);

			// Started by name so ScytheAttack can cancel a pending reset from an earlier swing
			// with StopCoroutine(name).
			StartCoroutine(
				nameof(StopScytheBoolsWithDelay), scytheAttackDuration);
			// The freeze runs in parallel and limits movement while the swing plays.
			StartCoroutine(ScytheFreeze(scytheFreezeDuration, scytheWalkSpeed));

			FourDirection();
			// A second swing chains only on the ground, not aimed up, not dashing, when the last
			// skill was a scythe at step 1 started within cooldown + 0.5 s; otherwise the chain
			// restarts at 1.
			if (_controller.State.IsGrounded && _lastSkill == Skill.ScytheAttack && _attackAnim < 2
			    && attackDirection != 1
			    && Time.time - _lastSkillStartTime < (scytheAttackCooldown + .5f)
			    && !characterAnimator.GetBool(Dashing))
			{
				_attackAnim++;
			}
			else
			{
				_attackAnim = 1;
			}

			// One frame with the bools false lets the animator see them turn on again for a new
			// swing.
			yield return null;

			// The charge bool is true for one frame only and cleared at the end.
			_character._animator.SetBool(ScytheAttackCharge, true);

			if (_controller.State.IsGrounded && !characterAnimator.GetBool(Dashing))
			{
				if (_attackAnim == 1)
				{
					scytheAttack1Feedbacks?.Initialization();
					scytheAttack1Feedbacks?.PlayFeedbacks();
					_character._animator.SetBool(ScytheAttack1, true);
				}
				else if (_attackAnim == 2)
				{
					scytheAttack2Feedbacks?.Initialization();
					scytheAttack2Feedbacks?.PlayFeedbacks();
					_character._animator.SetBool(ScytheAttack2, true);
				}
			}
			else
			{
				scytheAttackAirFeedbacks?.Initialization();
				scytheAttackAirFeedbacks?.PlayFeedbacks();
				_character._animator.SetBool(ScytheAttackAir, true);
			}

			// After one more frame the charge and instant bools are cleared; the swing bools stay
			// on until StopScytheBoolsWithDelay.
			yield return null;

			_character._animator.SetBool(AttackInstant, false);
			_character._animator.SetBool(ScytheAttackCharge, false);
		}

		/// <summary>
		/// Same flow as ScytheCoroutine with the instant settings, and it also raises AttackInstant
		/// for one frame.
		/// </summary>
		private IEnumerator ScytheInstantCoroutine()
		{
			// Recorded as ScytheAttack, so the chain check below and the regular scythe's chain
			// check treat both variants as one skill.
			SetSkillAndCooldown(Skill.ScytheAttack, scytheInstantAttackCooldown);
			_characterHealing.ConsumeHealingResource(
				KingPerks.CheckFinalBloodCost(scytheInstantAttackBloodCost));

			_character._animator.SetBool(AttackInstant, false);
			_character._animator.SetBool(ScytheAttackCharge, false);
			_character._animator.SetBool(ScytheAttack1, false);
			_character._animator.SetBool(ScytheAttack2, false);
			_character._animator.SetBool(ScytheAttackAir, false);

			StartCoroutine(
				nameof(StopScytheBoolsWithDelay),
				scytheInstantAttackDuration);
			StartCoroutine(ScytheFreeze(scytheInstantFreezeDuration, scytheInstantWalkSpeed));

			FourDirection();
			if (_controller.State.IsGrounded && _lastSkill == Skill.ScytheAttack && _attackAnim < 2
			    && attackDirection != 1
			    && Time.time - _lastSkillStartTime < (scytheInstantAttackCooldown + .5f)
			    && !characterAnimator.GetBool(Dashing))
			{
				_attackAnim++;
			}
			else
			{
				_attackAnim = 1;
			}

			yield return null;

			_character._animator.SetBool(AttackInstant, true);
			_character._animator.SetBool(ScytheAttackCharge, true);

			if (_controller.State.IsGrounded && !characterAnimator.GetBool(Dashing))
			{
				if (_attackAnim == 1)
				{
					scytheAttack1Feedbacks?.Initialization();
					scytheAttack1Feedbacks?.PlayFeedbacks();
					_character._animator.SetBool(ScytheAttack1, true);
				}
				else if (_attackAnim == 2)
				{
					scytheAttack2Feedbacks?.Initialization();
					scytheAttack2Feedbacks?.PlayFeedbacks();
					_character._animator.SetBool(ScytheAttack2, true);
				}
			}
			else
			{
				scytheAttackAirFeedbacks?.Initialization();
				scytheAttackAirFeedbacks?.PlayFeedbacks();
				_character._animator.SetBool(ScytheAttackAir, true);
			}

			yield return null;

			_character._animator.SetBool(AttackInstant, false);
			_character._animator.SetBool(ScytheAttackCharge, false);
		}

		/// <summary>
		/// Spawns the thrown scythe, aims it next frame along the facing direction rotated by the
		/// character's rotation, and lets it chase targets after 0.2 s.
		/// </summary>
		private IEnumerator ThrowScytheCoroutine()
		{
			SetSkillAndCooldown(Skill.ThrowScythe, throwScytheCooldown);
			_characterHealing.ConsumeHealingResource(KingPerks.CheckFinalBloodCost(throwScytheBloodCost));

			characterAnimator.SetBool(AnimatorScytheThrow, true);

			var scythe = Instantiate(
				this.throwScythePrefab,
				this.throwScytheSpawn.position,
				Quaternion.identity);
			// Kept so the input gate refuses another throw while this scythe exists.
			this._currentScythe = scythe;

			// The direction is set one frame after spawning.
			yield return null;

			scythe.MoveDirection =
				KingVariables._theKing.transform.rotation *
				(_character.IsFacingRight ? Vector2.right : Vector2.left);
			// Chasing is disabled for the first 0.2 s so the scythe leaves in the thrown
			// direction.
			scythe.CanChaseTarget = false;

			yield return new WaitForSeconds(0.2f);

			scythe.CanChaseTarget = true;
			characterAnimator.SetBool(AnimatorScytheThrow, false);
		}

		/// <summary>
		/// Must be started by name, since ScytheAttack and ScytheInstantAttack stop it by name.
		/// </summary>
		private IEnumerator StopScytheBoolsWithDelay(float delay)
		{
			yield return new WaitForSeconds(delay);

			_character._animator.SetBool(ScytheAttackCharge, false);
			_character._animator.SetBool(ScytheAttack1, false);
			_character._animator.SetBool(ScytheAttack2, false);
			_character._animator.SetBool(ScytheAttackAir, false);
		}

		/// <summary>
		/// Clears the same bools as the delayed reset, immediately.
		/// </summary>
		public void StopScytheBools()
		{
			_character._animator.SetBool(ScytheAttackCharge, false);
			_character._animator.SetBool(ScytheAttack1, false);
			_character._animator.SetBool(ScytheAttack2, false);
			_character._animator.SetBool(ScytheAttackAir, false);
		}

		/// <summary>
		/// During a scythe swing, blocks dash, jump on the ground and healing, allows forward
		/// walking only, and clamps speed while grounded, until freezeDuration passes or StopScythe
		/// clears _scytheFreezeContinue.
		/// </summary>
		private IEnumerator ScytheFreeze(float freezeDuration, float walkSpeed)
		{
			_scytheFreezeContinue = true;
			var cancelDash = KingVariables._characterDash.AbilityPermitted;
			// Jump is only blocked if the swing starts on the ground, so air swings keep jumping.
			var cancelJump = KingVariables._characterJump.AbilityPermitted && _controller.State.IsGrounded;
			var cancelHealing =
				!KingVariables._characterHealing.CancelUse;

			if (cancelDash)
				KingVariables._characterDash.AbilityPermitted = false;
			if (cancelJump)
				KingVariables._characterJump.AbilityPermitted = false;
			if (cancelHealing)
				KingVariables._characterHealing.CancelUse = true;


			// Forward-only walking is applied for the whole freeze, on the ground or in the air.
			KingVariables._characterHorizontalMovement.OnlyForwardWalk = true;
			var defaultRunSpeed = KingVariables._characterRun.RunSpeed;
			var defaultWalSpeed = KingVariables._characterHorizontalMovement.MovementSpeed;

			// A captured speed below 1 is treated as already clamped and replaced by 14.5 for run
			// and 12 for walk, so the restore at the end writes a usable speed.
			if (defaultRunSpeed < 1f)
				defaultRunSpeed = 14.5f;

			if (defaultWalSpeed < 1f)
				defaultWalSpeed = 12;

			var startTime = Time.time;
			do
			{
				// Only grounded frames are clamped; in the air the character keeps its momentum.
				if (_controller.State.IsGrounded)
				{
					_controller.SetHorizontalForce(0);
					KingVariables._characterRun.RunSpeed = walkSpeed;
					KingVariables._characterHorizontalMovement.MovementSpeed = walkSpeed;
				}

				yield return null;
			} while (_scytheFreezeContinue && Time.time - startTime < freezeDuration);

			// An early stop also clears the swing bools, which the delayed reset would otherwise
			// clear later.
			if (!_scytheFreezeContinue)
			{
				_character._animator.SetBool(ScytheAttack1, false);
				_character._animator.SetBool(ScytheAttack2, false);
				_character._animator.SetBool(ScytheAttackAir, false);
				_character._animator.SetBool(AttackInstant, false);
			}

			// Only the abilities this freeze blocked are re-enabled.
			if (cancelDash)
				KingVariables._characterDash.AbilityPermitted = true;
			if (cancelJump)
				KingVariables._characterJump.AbilityPermitted = true;
			if (cancelHealing)
				KingVariables._characterHealing.CancelUse = false;

			KingVariables._characterHorizontalMovement.OnlyForwardWalk = false;

			KingVariables._characterRun.RunSpeed = defaultRunSpeed;
			KingVariables._characterHorizontalMovement.MovementSpeed = defaultWalSpeed;
		}

		/// <summary>
		/// Dives along the character's local down until an enemy hit, a surface, teleport, the time
		/// cap or StopSpearAttack. Then it bounces, lands with shrapnel, or just ends, and releases
		/// invulnerability and the spear flag after their delays.
		/// </summary>
		private IEnumerator SpearAttackCoroutine()
		{
			_skillInProgress = true;
			_spearInProgress = true;
			// Down is taken from the character's rotation, so the dive follows rotated gravity.
			var direction = KingVariables._theKing.transform.rotation * Vector3.down;

			// The global cooldown frees other skills; the spear flag is released separately at the
			// end.
			SetSkillAndCooldown(Skill.SpearAttack, spearAttackGlobalCooldown);
			_characterHealing.ConsumeHealingResource(this.FinalSpearAttackBloodCost);

			if (_character.MovementState.CurrentState == CharacterStates.MovementStates.Dashing)
			{
				KingVariables._characterDash.StopDash();
			}

			// Waits until the end of the frame so the stopped dash doesn't reapply forces after
			// gravity is disabled.
			yield return new WaitForEndOfFrame();

			_controller.GravityActive(false);
			_controller.SetForce(Vector2.zero);
			_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
			characterAnimator.SetBool(AnimatorSpearAttackStart, true);
			spearAttackStartFeedbacks?.PlayFeedbacks();

			// Invulnerable from here through the pause and the dive.
			_spearAttackActive = true;
			yield return new WaitForSeconds(spearAttackStopTime);
			characterAnimator.SetBool(AnimatorSpearAttackStart, false);
			characterAnimator.SetBool(AnimatorSpearAttack, true);
			_spearAttackHit = false;

			// The dive may last at most spearAttackMaxDuration seconds after the pause.
			var endTime = Time.time + spearAttackMaxDuration;
			var raycastHits = new RaycastHit2D[5];
			var contactFilter2D = new ContactFilter2D();
			// The cast checks the platform mask and includes triggers.
			contactFilter2D.SetLayerMask(KingVariables._corgiController.PlatformMask);
			contactFilter2D.useTriggers = true;

			// Each pass moves the character directly by transform instead of through controller
			// forces.
			while (!_spearAttackHit && !_controller.State.IsGrounded
			                        && !KingVariables._bowController.Teleporting && Time.time < endTime
			                        && !_stopSpearAttack)
			{
				direction = KingVariables._theKing.transform.rotation * Vector3.down;

				// Example: speed 60 at 60 frames per second moves 1 unit per frame.
				var distance = spearAttackSpeed * Time.deltaTime;

				// A box the size of the collider, rotated with the character, is swept this
				// frame's distance ahead so fast dives can't pass through thin platforms.
				if (Physics2D.BoxCast(KingVariables._corgiController.BoxCollider.bounds.center,
					    KingVariables._corgiController.ColliderSize, KingVariables._theKing.transform.eulerAngles.z,
					    direction, contactFilter2D, raycastHits, distance) > 0)
				{
					// Snaps to 0.05 units short of the surface and leaves the loop; with no hit
					// flag and time left, this takes the landing branch below.
					KingVariables._theKing.transform.position += direction * (raycastHits[0].distance - 0.05f);
					break;
				}

				KingVariables._theKing.transform.position += direction * distance;

				yield return null;
			}

			// StopSpearAttack already restored gravity, state and animator flags, so only the
			// flags are cleared here.
			if (_stopSpearAttack)
			{
				_stopSpearAttack = false;
				_spearAttackHit = false;
				_spearAttackActive = false;
				DOVirtual.DelayedCall(spearAttackCooldown, () => { _spearInProgress = false; });

				yield break;
			}

			// Shaking is stopped over 0.3 s before the teleport, impact or landing branches.
			ProCamera2DShake.Instance.StopConstantShaking(0.3f);

			// A teleport during the dive ends it at once, with no shrapnel and no shake.
			if (KingVariables._bowController.Teleporting)
			{
				characterAnimator.SetBool(AnimatorSpearAttackStart, false);
				characterAnimator.SetBool(AnimatorSpearAttack, false);
				_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
				_spearAttackHit = false;
				_spearAttackActive = false;
				DOVirtual.DelayedCall(spearAttackCooldown, () => { _spearInProgress = false; });

				yield break;
			}

			spearAttackStartFeedbacks?.StopFeedbacks();

			// Enemy impact: keeps dash momentum, refunds a jump when multi-jump is allowed, then
			// bounces up with spearAttackKnockBackForce.
			if (_spearAttackHit)
			{
				KingVariables._characterDash._shouldKeepDashing = true;
				// Leaves NumberOfJumps - 1 jumps; for example 2 gives 1, as if the first jump were
				// used.
				if (KingVariables._characterJump.NumberOfJumps > 1)
				{
					KingVariables._characterJump.SetJumpFlags();
					KingVariables._characterJump.SetNumberOfJumpsLeft(KingVariables._characterJump.NumberOfJumps - 1);
				}

				characterAnimator.SetBool(AnimatorSpearAttack, false);
				// Forces are cleared and the bounce is set again over two frames, so leftover dive
				// forces can't cancel it.
				_controller.SetForce(Vector2.zero);
				_controller.ForcesApplied = Vector2.zero;
				yield return new WaitForEndOfFrame();

				_controller.SetForce(Vector2.zero);
				_controller.ForcesApplied = Vector2.zero;
				_controller.SetVerticalForce(spearAttackKnockBackForce);
				yield return null;

				_controller.SetForce(Vector2.zero);
				_controller.ForcesApplied = Vector2.zero;
				_controller.SetVerticalForce(spearAttackKnockBackForce);

				if (SpearImpactShake)
				{
					ProCamera2DShake.Instance.Shake("SpearImpactShake");
					if (PersistentSingleton<GameManager>.Instance.haveVibration)
					{
						ReInput.players.GetPlayer(0).SetVibration(0, 0.5f, 0.3f);
						ReInput.players.GetPlayer(0).SetVibration(1, 0.5f, 0.3f);

						if (spearHitVibrationClipPS5 != null)
						{
							DualSense.AdvancedVibration(0, spearHitVibrationClipPS5, false, 0.6f);
						}
					}
				}

				spearAttackHitAirFeedbacks?.PlayFeedbacks();

				yield return null;
				// Gravity and control return one frame after the bounce, and shrapnel spawns from
				// the explosion anchor.
				_controller.GravityActive(true);
				_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);

				StartCoroutine(SpearAttackShrapnelCoroutine(spearExplosionSpawn));
			}
			else if (Time.time >= endTime)
			{
				characterAnimator.SetBool(Grounded, false);
				characterAnimator.SetBool(AnimatorSpearAttack, false);

				_controller.GravityActive(true);
				_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
			}
			else
			{
				characterAnimator.SetBool(Grounded, true);
				characterAnimator.SetBool(AnimatorSpearAttack, false);

				// Shrapnel spawns at the character's transform here, instead of at the explosion
				// anchor used after an enemy hit.
				StartCoroutine(SpearAttackShrapnelCoroutine(KingVariables._theKing.transform));
				
				if (SpearImpactShake)
				{
					ProCamera2DShake.Instance.Shake("SpearImpactShake");

					if (PersistentSingleton<GameManager>.Instance.haveVibration)
					{
						ReInput.players.GetPlayer(0).SetVibration(0, 0.5f, 0.5f);
						ReInput.players.GetPlayer(0).SetVibration(1, 0.5f, 0.5f);

						if (spearHitVibrationClipPS5 != null)
						{
							DualSense.AdvancedVibration(0, spearHitVibrationClipPS5, false, 0.6f);
						}
					}
				}

				spearAttackHitFloorFeedbacks?.PlayFeedbacks();

				// The character stays in ControlledMovement with gravity off during this pause.
				yield return new WaitForSeconds(0.6f);
				_controller.GravityActive(true);
				_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
			}

			_spearAttackHit = false;
			_stopSpearAttack = false;
			// SetUpdate(true) makes the invulnerability release run independently of the game's
			// time scale; the spear flag is released after spearAttackCooldown.
			DOVirtual.DelayedCall(spearAfterInvulnerableTime, () => { _spearAttackActive = false; }).SetUpdate(true);
			DOVirtual.DelayedCall(spearAttackCooldown, () => { _spearInProgress = false; });
		}

		/// <summary>
		/// Spawns an explosion and two shrapnel pieces that travel in opposite directions, in
		/// straight lines on flat ground or curving around the nearest gravity point.
		/// </summary>
		private IEnumerator SpearAttackShrapnelCoroutine(Transform spawn)
		{
			var rotation = KingVariables._theKing.transform.rotation;

			var explosion = Instantiate(this.spearAttackExplosion, spawn.position, rotation);
			Destroy(explosion, 2f);

			var leftShrapnel = Instantiate(this.spearAttackShrapnel, spawn.position, rotation);
			var rightShrapnel = Instantiate(this.spearAttackShrapnel, spawn.position, rotation);
			Destroy(leftShrapnel.gameObject, this.spearAttackShrapnelDuration + 2.25f);
			Destroy(rightShrapnel.gameObject, this.spearAttackShrapnelDuration + 2.25f);

			var shrapnelScale = leftShrapnel.transform.localScale;
			// Mirroring the left piece's x scale makes it face away from the right one.
			shrapnelScale.x *= -1;
			leftShrapnel.transform.localScale = shrapnelScale;

			// With no gravity point both pieces tween in straight lines along the character's
			// rotation.
			var gravityPoint = KingVariables._characterGravity.ClosestGravityPoint;
			if (gravityPoint == null) // windows or platforms
			{
				var tweenerLeft = leftShrapnel.transform
					.DOLocalMove(leftShrapnel.transform.position + rotation * new Vector3(-1000, 0), spearAttackShrapnelSpeed,
						false).SetSpeedBased();
				var tweenerRight = rightShrapnel.transform
					.DOLocalMove(rightShrapnel.transform.position + rotation * new Vector3(1000, 0), spearAttackShrapnelSpeed,
						false).SetSpeedBased();
				// Fade starts after the duration, and the tweens are killed 0.25 s later.
				yield return new WaitForSeconds(spearAttackShrapnelDuration);
				leftShrapnel.SetBool(AnimatorSpearShrapnelDestroy, true);
				rightShrapnel.SetBool(AnimatorSpearShrapnelDestroy, true);
				yield return new WaitForSeconds(0.25f);
				tweenerLeft.Kill();
				tweenerRight.Kill();
			}
			else
			{
				// Around a gravity point the pieces are moved by hand for duration + 0.25 s.
				var endTime = Time.time + spearAttackShrapnelDuration + .25f;
				while (Time.time <= endTime)
				{
					// Each frame a piece is rotated to point away from the gravity point, then
					// moved along its local left or right, so it follows the curve around that
					// point.
					var leftAngle = -Vector2.SignedAngle(
						leftShrapnel.transform.position - gravityPoint.transform.position,
						Vector3.up);
					var leftQuaternionAngle = Quaternion.AngleAxis(leftAngle, Vector3.forward);
					leftShrapnel.transform.rotation = leftQuaternionAngle;
					leftShrapnel.transform.position +=
						leftQuaternionAngle * Vector3.left * (spearAttackShrapnelSpeed * Time.deltaTime);

					var rightAngle = -Vector2.SignedAngle(
						rightShrapnel.transform.position - gravityPoint.transform.position,
						Vector3.up);
					var rightQuaternionAngle = Quaternion.AngleAxis(rightAngle, Vector3.forward);
					rightShrapnel.transform.rotation = rightQuaternionAngle;
					rightShrapnel.transform.position +=
						rightQuaternionAngle * Vector3.right * (spearAttackShrapnelSpeed * Time.deltaTime);

					// The fade flag is raised during the last 0.25 s.
					if (Time.time > endTime - 0.25f)
					{
						leftShrapnel.SetBool(AnimatorSpearShrapnelDestroy, true);
						rightShrapnel.SetBool(AnimatorSpearShrapnelDestroy, true);
					}

					yield return null;
				}
			}
		}

		/// <summary>
		/// Charges a katana slash while the button is held. Release spends blood, sets the cooldown
		/// and spawns a normal or big slash rotated to the input direction; damage or teleport
		/// during the charge cancels it.
		/// </summary>
		private IEnumerator KatanaSlashCoroutine()
		{
			// Only the skill is set here; the cooldown and cost are applied on release, so
			// _skillInProgress stays true through the whole charge.
			SetSkill(Skill.KatanaSlash);

			_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
			characterAnimator.SetBool(AnimatorKatanaSlashStart, true);
			characterAnimator.SetBool(AnimatorKatanaSlash, true);
			katanaSlashLoadFeedbacks?.PlayFeedbacks();

			yield return null;
			characterAnimator.SetBool(AnimatorKatanaSlashStart, false);

			// In the air a fake floor is enabled under the character for the charge.
			if (KingVariables._corgiController.State.IsGrounded == false)
				katanaSlashFakeFloor.SetActive(true);

			// With the perk, a pulse feedback and an activation object show that a big slash can
			// be charged.
			var canBigSlash = KingPerks.Perks[KingPerks.PerkId.KatanaHardAttack].Acquired;
			if (canBigSlash)
			{
				katanaBigSlashLoadPulseFeedbacks?.PlayFeedbacks();
				katanaSlashBigActivateObject.SetActive(true);
			}

			// The charge start time decides big versus normal slash on release.
			var startLoadTime = Time.time;
			_chargeKatana = true;
			// The charge ends on release, teleport, pause, or a hit through _stopKatana.
			while (_player.GetButton(63) && !KingVariables._bowController.Teleporting &&
			       !PersistentSingleton<GameManager>.Instance.Paused)
			{
				// On the ground, dashes are stopped and horizontal force is zeroed each frame,
				// holding the character still.
				if (_controller.State.IsGrounded)
				{
					if (KingVariables._Character.MovementState.CurrentState == CharacterStates.MovementStates.Dashing)
					{
						KingVariables._characterDash.StopDash();
					}

					KingVariables._corgiController.SetHorizontalForce(0);
				}

				// OnHitDamage sets _stopKatana while _chargeKatana is true.
				if (_stopKatana)
				{
					_chargeKatana = false;

					break;
				}

				yield return null;
			}

			// The fake floor and charge visuals are turned off on every exit path.
			katanaSlashFakeFloor.SetActive(false);
			katanaSlashBigActivateObject.SetActive(false);

			katanaSlashLoadFeedbacks?.StopFeedbacks();
			katanaBigSlashLoadPulseFeedbacks?.StopFeedbacks();

			// Interrupted by damage: no cost and no cooldown, and control returns only if still in
			// ControlledMovement.
			if (_stopKatana)
			{
				_skillInProgress = false;
				_stopKatana = false;
				characterAnimator.SetBool(AnimatorKatanaSlash, false);
				if (_character.ConditionState.CurrentState == CharacterStates.CharacterConditions.ControlledMovement)
					_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
				yield break;
			}

			_chargeKatana = false;
			_stopKatana = false;

			if (KingVariables._bowController.Teleporting)
			{
				_skillInProgress = false;
				characterAnimator.SetBool(AnimatorKatanaSlash, false);
				_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);

				yield break;
			}

			// A release during pause waits until the game resumes.
			if (PersistentSingleton<GameManager>.Instance.Paused)
			{
				yield return new WaitUntil(() => !PersistentSingleton<GameManager>.Instance.Paused);
			}

			// Cooldown and cost are applied only once the slash is actually released.
			SetCooldown(katanaSlashCooldown);
			_characterHealing.ConsumeHealingResource(KingPerks.CheckFinalBloodCost(katanaSlashBloodCost));

			characterAnimator.SetBool(AnimatorKatanaSlash, false);
			katanaSlashAttackFeedbacks?.PlayFeedbacks();

			Transform slash;
			// Example: katanaSlashBigTime 1 s with the perk; a 1.2 s hold gives the big slash and
			// a 0.8 s hold the normal one.
			if (canBigSlash && (Time.time - startLoadTime) >= katanaSlashBigTime)
			{
				katanaBigSlashAttackFeedbacks?.PlayFeedbacks();
				slash = Instantiate(katanaSlashBigPrefab,
					KingVariables._theKing.transform.position,
					Quaternion.identity).transform;

				Destroy(slash.gameObject, 1f);
			}
			else
			{
				slash = Instantiate(katanaSlashPrefab,
					KingVariables._theKing.transform.position,
					Quaternion.identity).transform;
				Destroy(slash.gameObject, 1f);
			}

			// _playerInput was read in the frame of the last HandleSkillsInput call before this
			// resumed.
			var angle = Vector2.SignedAngle(Vector2.right, _playerInput);

			// Right input uses the raw angle; left input adds 180 degrees and mirrors x. Example:
			// (-0.7, 0.7) gives 135 + 180 = 315 degrees, mirrored to point up and left.
			if (_playerInput.x > 0)
			{
				slash.rotation = Quaternion.AngleAxis(angle, Vector3.forward) *
				                 KingVariables._theKing.transform.rotation;
			}
			else if (_playerInput.x < 0)
			{
				slash.rotation = Quaternion.AngleAxis(angle + 180, Vector3.forward) *
				                 KingVariables._theKing.transform.rotation;
				var slashScale = slash.localScale;
				slashScale.x *= -1;
				slash.localScale = slashScale;
			}
			else
			{
				// With no horizontal input, the input angle is used only when y is exactly 1 or
				// -1; any other y falls back to facing.
				var playerYInput = _playerInput.y;
				if (playerYInput is 1f or -1f)
					slash.rotation = Quaternion.AngleAxis(angle, Vector3.forward) *
					                 KingVariables._theKing.transform.rotation;
				else if (_character.IsFacingRight)
					slash.rotation = KingVariables._theKing.transform.rotation;
				else
				{
					slash.rotation = KingVariables._theKing.transform.rotation;
					var slashScale = slash.localScale;
					slashScale.x *= -1;
					slash.localScale = slashScale;
				}
			}


			// The character stays in ControlledMovement for katanaSlashStopDuration after the
			// slash.
			yield return new WaitForSeconds(katanaSlashStopDuration);

			_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
		}

		/// <summary>
		/// While dashing, picks the valid enemy nearest the input direction and, if a ray confirms
		/// it, becomes invulnerable, disappears, teleports to the landing spot beside the last
		/// enemy the ray hit, and slashes every enemy on that ray. With no valid target it falls
		/// back to a normal slash.
		/// </summary>
		private IEnumerator KatanaFeintCoroutine()
		{
			var validEnemies = KatanaFeintGetValidEnemies();

			// With no candidate the katana slash runs instead, and pays its own cost.
			if (validEnemies.Count <= 0)
			{
				StartCoroutine(KatanaSlashCoroutine());

				yield break;
			}

			// With no input, the feint aims along facing.
			var direction = _playerInput;

			if (direction == Vector2.zero)
			{
				direction = _character.IsFacingRight ? Vector2.right : Vector2.left;
			}

			var minAngleDirection = Vector2.zero;
			var minAngle = 1000f;

			// Picks the candidate whose collider centre is at the smallest angle from the aim
			// direction.
			foreach (var enemy in validEnemies)
			{
				var angleDirection = (Vector2)(enemy.Key.Collider.bounds.center - _controller.transform.position);
				var angle = Vector2.Angle(direction, angleDirection);

				if (minAngle > angle)
				{
					minAngleDirection = angleDirection;
					minAngle = angle;
				}
			}

			// The ray runs from the character toward that enemy on the target layers, up to the
			// feint range, and collects every target it crosses.
			var hits = Physics2D.RaycastNonAlloc((Vector2)_controller.transform.position, minAngleDirection,
				_katanaFeintCastHits, katanaFeintMaxDistance, katanaFeintTargetLayers);

			// No target on the ray: falls back to the slash without spending the feint's cost.
			if (hits <= 0)
			{
				StartCoroutine(KatanaSlashCoroutine());

				yield break;
			}

			// The feint's cost and cooldown apply only once a target is confirmed.
			SetSkillAndCooldown(Skill.KatanaFeint, katanaFeintCooldown);
			_characterHealing.ConsumeHealingResource(KingPerks.CheckFinalBloodCost(katanaFeintBloodCost));

			_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.ControlledMovement);
			characterAnimator.SetBool(AnimatorKatanaFeint, true);

			if (KingVariables._Character.MovementState.CurrentState == CharacterStates.MovementStates.Dashing)
			{
				KingVariables._characterDash.StopDash();
			}

			// Invulnerable with the collider and gravity disabled while hidden.
			KingVariables._health.Invulnerable = true;
			_controller.BoxCollider.enabled = false;

			_controller.GravityActive(false);
			_controller.SetForce(Vector2.zero);

			katanaFeintDisappearFeedbacks?.PlayFeedbacks();
			// The buffer is read after this wait, so it must still hold the results of the ray
			// above.
			yield return new WaitForSeconds(.175f);

			// Only the first 'hits' entries of the shared buffer are valid.
			var linqList = _katanaFeintCastHits.Take(Mathf.Min(hits, _katanaFeintCastHits.Length)).Select(hit =>
				hit.collider);
			var linqListHoz = linqList.ToList();

			// Keeps only the candidates whose collider was on the ray, still in order of distance.
			validEnemies = (from enemy in validEnemies
				where linqListHoz.Contains(enemy.Key.Collider)
				select enemy).ToDictionary(p => p.Key, p => p.Value);

			Vector3 targetPosition;
			try
			{
				// Last() takes the final entry in the dictionary's enumeration, and the dictionary
				// was filled in order of increasing distance.
				targetPosition = validEnemies.Last().Value;
			}
			catch (InvalidOperationException)
			{
				characterAnimator.SetBool(AnimatorKatanaFeint, false);
				_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
				_controller.GravityActive(true);
				_controller.BoxCollider.enabled = true;
				KingVariables._health.Invulnerable = false;
				yield break;
			}

			characterAnimator.SetBool(AnimatorKatanaFeint, false);
			// The character turns to face from the landing spot toward its previous position, then
			// moves there.
			_character.Face(targetPosition.x < _controller.transform.position.x
				? Character.FacingDirections.Left
				: Character.FacingDirections.Right);
			_controller.transform.position = targetPosition;

			_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
			_controller.GravityActive(true);
			_controller.BoxCollider.enabled = true;
			KingVariables._health.Invulnerable = false;

			// Slashes appear 0.2 s after the character reappears.
			yield return new WaitForSeconds(0.2f);

			foreach (var enemy in from enemy in validEnemies
			         where linqListHoz.Contains(enemy.Key.Collider)
			         select enemy)
			{
				// Each slash gets a random rotation and is parented to the enemy so it follows it.
				var right = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.forward);
				var slash = Instantiate(katanaFeintSlashPrefab, enemy.Key.Collider.bounds.center,
					right);
				// Parenting keeps the slash attached to the enemy's collider transform while it
				// moves.
				slash.transform.SetParent(enemy.Key.Collider.transform);
			}
		}

		/// <summary>
		/// Candidates must be enabled, in range and in line of sight, and have a free landing spot.
		/// They are sorted by distance from the character to that spot, and each is mapped to the
		/// single remaining spot.
		/// </summary>
		private Dictionary<KatanaFeintPosition, Vector3> KatanaFeintGetValidEnemies()
		{
			return (from enemy in FindObjectsOfType<KatanaFeintPosition>()
					where CheckKatanaFeintDistanceAndIsAlive(enemy)
				where CheckKatanaFeintVisibleEnemy(enemy)
				select enemy)
				.ToDictionary(enemy => enemy, GetKatanaFeintKingPosition)
				.Where(enemy => CheckKatanaFeintPosition(enemy.Key, enemy.Value))
				.OrderBy(enemy => Vector3.Distance(_controller.transform.position, enemy.Value[0])).
				ToDictionary(enemy => enemy.Key, enemy => enemy.Value[0]);
		}

		/// <summary>
		/// Distance is measured from the enemy collider's centre to the character's transform.
		/// </summary>
		private bool CheckKatanaFeintDistanceAndIsAlive(KatanaFeintPosition enemy)
		{
			return enemy.enabled &&
			       Vector2.Distance(enemy.Collider.bounds.center, _controller.transform.position) <=
			       katanaFeintMaxDistance;
		}

		/// <summary>
		/// Visible when the ray to the enemy's centre hits nothing on the obstacle layers.
		/// </summary>
		private bool CheckKatanaFeintVisibleEnemy(KatanaFeintPosition enemy)
		{
			var direction = enemy.Collider.bounds.center - _controller.transform.position;
			var hits = Physics2D.RaycastNonAlloc((Vector2)_controller.transform.position, direction,
				_katanaFeintCastHits, direction.magnitude, katanaFeintObstacleLayers);

			// This cast also writes into the shared feint buffer.
			return hits <= 0;
		}

		/// <summary>
		/// Builds two landing spots on the far side of the enemy, one aligned with its bottom and
		/// one with its top, each corrected by the character's collider offset.
		/// </summary>
		private List<Vector3> GetKatanaFeintKingPosition(KatanaFeintPosition enemy)
		{
			var position = new List<Vector3>();

			var firstPosition = enemy.Collider.bounds.center;

			// z comes from the character so the move doesn't change depth.
			firstPosition.z = _controller.transform.position.z;
			// Aligns bottoms. Example: enemy centre y 0, half height 1, character half height 2
			// gives y 1, putting the character's bottom at -1 like the enemy's.
			firstPosition.y += _controller.BoxCollider.bounds.extents.y - enemy.Collider.bounds.extents.y;

			// An enemy to the right places the spot on its right side, past its half width, half
			// the character's width and its XOffset; to the left, mirrored.
			if (enemy.transform.position.x > KingVariables._theKing.transform.position.x)
			{
				firstPosition.x += enemy.Collider.bounds.extents.x;
				firstPosition.x += _controller.BoxCollider.size.x / 2;
				firstPosition.x += enemy.XOffset;
			}
			else
			{
				firstPosition.x -= enemy.Collider.bounds.extents.x;
				firstPosition.x -= _controller.BoxCollider.size.x / 2;
				firstPosition.x -= enemy.XOffset;
			}

			// The second spot aligns tops: in the same example y -1 puts the character's top at 1.
			var secondPosition = firstPosition;
			secondPosition.y = enemy.Collider.bounds.center.y -
			                   (_controller.BoxCollider.bounds.extents.y - enemy.Collider.bounds.extents.y);

			// The collider offset is subtracted for the first spot and added for the second.
			firstPosition -= (Vector3)_controller.BoxCollider.offset;
			secondPosition += (Vector3)_controller.BoxCollider.offset;

			position.Add(firstPosition);
			position.Add(secondPosition);

			return position;
		}

		/// <summary>
		/// Sweeps the character's box from the enemy's centre, at the spot's height, to each spot
		/// in turn. The first clear spot is kept and the other removed; if neither is clear the
		/// list is emptied and the enemy rejected.
		/// </summary>
		private bool CheckKatanaFeintPosition(KatanaFeintPosition enemy, List<Vector3> finalPos)
		{
			var center = enemy.Collider.bounds.center;

			// Only the height changes, so the sweep runs horizontally from the enemy to the spot.
			center.y = finalPos[0].y;

			var direction = finalPos[0] - center;

			// Platforms between the enemy and the spot, or at the spot, make it unusable.
			var hits = Physics2D.BoxCastNonAlloc((Vector2)center, _controller.BoxCollider.size,
				_controller.transform.eulerAngles.z, direction, _katanaFeintCastHits, direction.magnitude,
				_controller.PlatformMask);

			// The list is edited in place, so after this call index 0 holds the chosen spot that
			// the caller reads.
			if (hits <= 0)
			{
				finalPos.RemoveAt(1);

				return true;
			}

			center = enemy.Collider.bounds.center;

			center.y = finalPos[1].y;

			direction = finalPos[1] - center;

			hits = Physics2D.BoxCastNonAlloc((Vector2)center, _controller.BoxCollider.size,
				_controller.transform.eulerAngles.z, direction, _katanaFeintCastHits, direction.magnitude,
				_controller.PlatformMask);

			if (hits <= 0)
			{
				finalPos.RemoveAt(0);

				return true;
			}

			// With the list empty, the caller's Where drops this enemy before Value[0] is read.
			finalPos.Clear();

			return false;
		}

		/// <summary>
		/// While dashing, shows a marker at each candidate's landing spot, creating one per enemy
		/// and moving it each call. When dashing stops, all markers are destroyed.
		/// </summary>
		private void KatanaFeintDrawPositions()
		{
			if (KingVariables._Character.MovementState.CurrentState == CharacterStates.MovementStates.Dashing)
			{
				var enemies = KatanaFeintGetValidEnemies();

				foreach (var enemy in enemies)
				{
					// Markers of enemies that stop being valid while dashing stay in the
					// dictionary until dashing ends.
					if (!_katanaFeintPositions.TryGetValue(enemy.Key, out var postSprite))
					{
						postSprite = Instantiate(katanaFeintPostSpritePrefab, enemy.Value, Quaternion.identity);

						// A marker to the left of the enemy is mirrored to face it.
						if (postSprite.position.x < enemy.Key.Collider.bounds.center.x)
						{
							var postSpriteScale = postSprite.localScale;
							postSpriteScale.x *= -1;
							postSprite.localScale = postSpriteScale;
						}

						_katanaFeintPositions.Add(enemy.Key, postSprite);
					}

					postSprite.position = enemy.Value;
				}
			}
			else if (_katanaFeintPositions.Count > 0)
			{
				// All markers are removed at once, and the dictionary is emptied so the next dash
				// creates fresh ones.
				foreach (var postSprite in _katanaFeintPositions)
				{
					Destroy(postSprite.Value.gameObject);
				}

				_katanaFeintPositions.Clear();
			}
		}

		/// <summary>
		/// Casts a portal while the button is held: if the hold lasts darkPortalTimePressing,
		/// spawns the portal above the character and spends a charge, otherwise plays the fail
		/// feedback.
		/// </summary>
		private IEnumerator DarkPortalCoroutine()
		{
			// _skillInProgress is set directly, without a cooldown timer.
			_skillInProgress = true;

			characterAnimator.SetBool(AnimatorPortalCasting, true);
			darkPortalStartCastFeedbacks?.PlayFeedbacks();

			// The cast continues only while unhurt, Normal, idle or dangling, and the button is
			// held, until the required hold time is reached.
			while (!characterAnimator.GetBool(Hurt) && _character.ConditionState.CurrentState ==
			       CharacterStates.CharacterConditions
				       .Normal
			       && (_character.MovementState.CurrentState == CharacterStates.MovementStates.Idle
			           || _character.MovementState.CurrentState == CharacterStates.MovementStates.Dangling
			           || _character.MovementState.CurrentState == CharacterStates.MovementStates.InverseDangling)
			       && _player.GetButton(80)
			       && _player.GetButtonTimePressed(80) < darkPortalTimePressing)
				yield return null;

			characterAnimator.SetBool(AnimatorPortalCasting, false);
			// Recorded on both outcomes, so the 0.7 s lockout in the input gate follows every
			// attempt.
			_lastDarkPortalStartTime = Time.time;

			// A hold shorter than the required time fails; this includes being interrupted.
			if (_player.GetButtonTimePressed(80) < darkPortalTimePressing)
			{
				darkPortalFailCastFeedbacks?.PlayFeedbacks();
				darkPortalStartCastFeedbacks?.StopFeedbacks();
				_skillInProgress = false;

				yield break;
			}

			characterAnimator.SetBool(AnimatorPortalComplete, true);
			darkPortalCompleteCastFeedbacks?.PlayFeedbacks();
			darkPortalStartCastFeedbacks?.StopFeedbacks();

			// Spawned 2.5 units along the character's local up and with its rotation, so it
			// follows rotated gravity.
			Instantiate(darkPortalPrefab,
				KingVariables._theKing.transform.position + KingVariables._theKing.transform.up * 2.5f,
				KingVariables._theKing.transform.rotation);

			// Clamped at 0 and saved right away.
			darkPortalCurrentLoads--;
			darkPortalCurrentLoads = Mathf.Max(darkPortalCurrentLoads, 0);
			ESAsync.Save("DarkPortalCurrentLoads", darkPortalCurrentLoads);
		}

		/// <summary>
		/// Spawns the library portal 2.5 units up in world space, not along the character's up.
		/// </summary>
		private IEnumerator PortalToLibraryCoroutine()
		{
			characterAnimator.SetBool(AnimatorPortalComplete, true);
			Instantiate(portalToLibraryPrefab,
				KingVariables._theKing.transform.position + new Vector3(0, 2.5f),
				KingVariables._theKing.transform.rotation);
			yield return null;
		}

		private IEnumerator PortalToTutorialCoroutine()
		{
			characterAnimator.SetBool(AnimatorPortalComplete, true);
			Instantiate(portalToTutorialPrefab,
				KingVariables._theKing.transform.position + new Vector3(0, 2.5f),
				KingVariables._theKing.transform.rotation);
			yield return null;
		}

		private IEnumerator PortalToLibraryAfterDashCoroutine()
		{
			characterAnimator.SetBool(AnimatorPortalComplete, true);
			Instantiate(portalToLibraryAfterDashPrefab,
				KingVariables._theKing.transform.position + new Vector3(0, 2.5f),
				KingVariables._theKing.transform.rotation);
			yield return null;
		}

		/// <summary>
		/// Raises the shield with knockback immunity. With the ParryShield perk and no auto-parry
		/// it first opens a parry window. After the shield ends it waits the chosen cooldown, marks
		/// the shield available again and plays the reload feedback.
		/// </summary>
		private IEnumerator DarkShieldCoroutine()
		{
            // Listeners are told before any state changes.
            darkShieldUsed?.Invoke();

            _darkShieldActive = true;
            // Knockback immunity and _darkShieldActive cover the whole shield phase and are
            // cleared together below.
            KingVariables._health.ImmuneToKnockback = true;

            // The parry path needs the perk and is skipped for auto-parried shields.
            if (KingPerks.Perks[KingPerks.PerkId.ParryShield].Acquired && !_autoParried)
            {
                DarkShieldAvailable = false;
                darkShieldAnimator.SetInteger(AnimatorShieldStatus, 3);
                shieldStartFeedbacks?.PlayFeedbacks();

                // While this flag is set, OnHitZeroDamage marks a zero-damage hit as a parry.
                _parrying = true;

                yield return new WaitForSeconds(parryDarkShieldTime);

                _parrying = false;
                // A parry keeps the shield up for the rest of its duration: for example 2 s minus
                // the 0.1 s window leaves 1.9 s, so the total stays 2 s. Without a parry the
                // shield ends after the window with status 5.
                if (_parried)
                {
                    parryHitFeedbacks?.PlayFeedbacks();
                    darkShieldAnimator.SetInteger(AnimatorShieldStatus, 4);
                    yield return new WaitForSeconds(darkShieldDuration - parryDarkShieldTime);
                    parryFeedbacks?.PlayFeedbacks();
                    darkShieldAnimator.SetInteger(AnimatorShieldStatus, 2);
                }
                else
                    darkShieldAnimator.SetInteger(AnimatorShieldStatus, 5);

                shieldEndFeedbacks?.PlayFeedbacks();
            }
            else
            {
                DarkShieldAvailable = false;
                // Status 6 marks an auto-parried shield and 1 a normal one; the shield stays for
                // darkShieldDuration.
                darkShieldAnimator.SetInteger(AnimatorShieldStatus, _autoParried ? 6 : 1);
                shieldStartFeedbacks?.PlayFeedbacks();

                yield return new WaitForSeconds(darkShieldDuration);
                darkShieldAnimator.SetInteger(AnimatorShieldStatus, 2);
                shieldEndFeedbacks?.PlayFeedbacks();
            }

            // Invulnerability and knockback immunity end before the cooldown starts.
            _darkShieldActive = false;
            KingVariables._health.ImmuneToKnockback = false;
            

			// An auto-parry takes twice the default cooldown, for example 30 s gives 60 s.
			if (_autoParried)
			{
				darkShieldStartCooldown?.Invoke(defaultCooldownDarkShieldTime * 2);
				yield return new WaitForSeconds(defaultCooldownDarkShieldTime * 2);
				_autoParried = false;
				DarkShieldAvailable = true;
			}
			else if (KingPerks.Perks[KingPerks.PerkId.CooldownDarkShield].Acquired || _parried)
			{
				// A parry takes priority over the perk cooldown: 1 s after a parry, otherwise the
				// 10 s perk cooldown; the parry flag is cleared after the wait.
				var cdStartTime = _parried ? parryCooldownDarkShieldTime : cooldownDarkShieldTime;
				darkShieldStartCooldown?.Invoke(cdStartTime);
				yield return new WaitForSeconds(cdStartTime);
				_parried = false;
				DarkShieldAvailable = true;
			}
			else
			{
				// Without perk or parry the default cooldown applies.
				darkShieldStartCooldown?.Invoke(defaultCooldownDarkShieldTime);
				yield return new WaitForSeconds(defaultCooldownDarkShieldTime);
				DarkShieldAvailable = true;
			}
			
            // Played on every path once the shield can be used again.
            shieldReloadedFeedbacks?.PlayFeedbacks();
        }

		/// <summary>
		/// Heals 30, spends and saves a charge, counts the heal in progress data, then blocks
		/// another potion for potionsCooldown.
		/// </summary>
		private IEnumerator PotionCoroutine()
		{
			_potionAvailable = false;
			// A flat 30 is added to current health.
			KingVariables._health.CurrentHealth += 30;
			KingVariables._health.CantHealFlick();
			potionStartFeedbacks?.PlayFeedbacks();
			// The new count is saved immediately.
			potionCurrentLoads--;
			ESAsync.Save("PotionCurrentLoads", potionCurrentLoads);
			ProgressController.Progress.AddHealCounter();

			// Only _potionAvailable is held off during the cooldown; other skills aren't affected.
			yield return new WaitForSeconds(potionsCooldown);
			
			potionEndFeedbacks?.PlayFeedbacks();
			_potionAvailable = true;
		}

		/// <summary>
		/// Each call starts its own timer; whichever finishes sets the flag false, whatever skill
		/// set it.
		/// </summary>
		private IEnumerator
			SkillCooldownCoroutine(float cooldown)
		{
			yield return new WaitForSeconds(cooldown);
			// Clearing the flag reopens every gate that checks _skillInProgress and lets queued
			// repeats fire.
			_skillInProgress = false;
		}

		private void SetCrosshairTrue()
		{
			crossHair.GetComponent<SpriteRenderer>().enabled = true;
		}

		/// <summary>
		/// The attack and its cancel window start together and run in parallel.
		/// </summary>
		private void BasicAttack() // First Skill
		{
			StartCoroutine(BasicAttackCoroutine());
			StartCoroutine(BasicAttackCancelAbilitiesCoroutine());
		}

		/// <summary>
		/// ignoreCD decides who frees _skillInProgress after an early release; see
		/// HardAttackLoadCoroutine.
		/// </summary>
		private void HardAttackStartLoad(bool ignoreCD)
		{
			StartCoroutine(HardAttackLoadCoroutine(ignoreCD));
		}

		/// <summary>
		/// Stopping the pending reset by name keeps an earlier swing's delayed reset from clearing
		/// the new swing's bools.
		/// </summary>
		private void ScytheAttack()
		{
			StopCoroutine(
				nameof(StopScytheBoolsWithDelay));
			StartCoroutine(ScytheCoroutine());
		}

		private void ScytheInstantAttack()
		{
			StopCoroutine(
				nameof(StopScytheBoolsWithDelay));
			StartCoroutine(ScytheInstantCoroutine());
		}

		/// <summary>
		/// Stops all scythe feedbacks and ends ScytheFreeze on its next check, which also clears
		/// the swing bools.
		/// </summary>
		public void StopScythe()
		{
			scytheAttack1Feedbacks?.StopFeedbacks();
			scytheAttack2Feedbacks?.StopFeedbacks();
			scytheAttackAirFeedbacks?.StopFeedbacks();
			_scytheFreezeContinue = false;
		}

		public void SpearAttack() // Air Skill
		{
			StartCoroutine(SpearAttackCoroutine());
		}

		/// <summary>
		/// Ends a running dive from outside; ignored unless the spear is the current skill and
		/// still in progress.
		/// </summary>
		public void StopSpearAttack() // Air Skill Interrupt
		{
			// Both checks must hold, so a call after the spear's global cooldown has ended does
			// nothing.
			if (!_skillInProgress || _currentSkill != Skill.SpearAttack)
				return;

			characterAnimator.SetBool(Grounded, false);
			characterAnimator.SetBool(AnimatorSpearAttack, false);

			_controller.GravityActive(true);
			_character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);

			// The dive loop sees this flag next frame and takes its stop exit, which clears it.
			_stopSpearAttack = true;
		}

		public void KatanaSlash()
		{
			StartCoroutine(KatanaSlashCoroutine());
		}

		public void KatanaFeint()
		{
			StartCoroutine(KatanaFeintCoroutine());
		}

		public void ThrowScythe()
		{
			StartCoroutine(ThrowScytheCoroutine());
		}

		public void DarkPortal()
		{
			StartCoroutine(DarkPortalCoroutine());
		}

		public void PortalToLibrary()
		{
			StartCoroutine(PortalToLibraryCoroutine());
		}

		public void PortalToTutorial()
		{
			StartCoroutine(PortalToTutorialCoroutine());
		}

		public void PortalToLibraryAfterDash()
		{
			StartCoroutine(PortalToLibraryAfterDashCoroutine());
		}

		/// <summary>
		/// The first call unlocks the portal with one charge; each later call adds one up to 3, and
		/// every call refills to the maximum. Example: four calls give maxima 1, 2, 3, 3.
		/// </summary>
		public void DarkPortalAddLoad()
		{
			if (!darkPortalAllowed)
			{
				darkPortalAllowed = true;
				darkPortalMaxLoads = 1;
			}
			else
			{
				darkPortalMaxLoads++;
				darkPortalMaxLoads = Mathf.Min(darkPortalMaxLoads, 3);
			}
			
			// Current charges always refill to the new maximum, and all three values are saved.
			darkPortalCurrentLoads = darkPortalMaxLoads;
			ESAsync.Save("HaveDarkPortal", darkPortalAllowed);
			ESAsync.Save("DarkPortalMaxLoads", darkPortalMaxLoads);
			ESAsync.Save("DarkPortalCurrentLoads", darkPortalCurrentLoads);
		}

		/// <summary>
		/// Adds one charge without going above the maximum, then saves.
		/// </summary>
		public void DarkPortalReloadOne()
		{
			darkPortalCurrentLoads++;
			darkPortalCurrentLoads = Mathf.Min(darkPortalCurrentLoads, darkPortalMaxLoads);
			ESAsync.Save("DarkPortalCurrentLoads", darkPortalCurrentLoads);
		}

		/// <summary>
		/// Refills to the maximum and saves.
		/// </summary>
		public void DarkPortalReloadAll()
		{
			darkPortalCurrentLoads = darkPortalMaxLoads;
			ESAsync.Save("DarkPortalCurrentLoads", darkPortalCurrentLoads);
		}

		public void DarkShield()
		{
			StartCoroutine(DarkShieldCoroutine());
		}

		public void Potion()
		{
			StartCoroutine(PotionCoroutine());
		}

		/// <summary>
		/// Marks the skill as running without a cooldown timer; the caller must clear
		/// _skillInProgress itself or later call SetCooldown.
		/// </summary>
		public void SetSkill(Skill skill)
		{
			_lastSkill = _currentSkill;
			_currentSkill = skill;
			_skillInProgress = true;
		}

		/// <summary>
		/// Shifts the start times so _lastSkillStartTime holds the previous start, then starts a
		/// new cooldown timer.
		/// </summary>
		public void SetCooldown(float cooldown)
		{
			_lastSkillStartTime = _currentSkillStartTime;
			_currentSkillStartTime = Time.time;
			_currentSkillCooldown = cooldown;
			StartCoroutine(SkillCooldownCoroutine(cooldown));
		}

		/// <summary>
		/// Combines SetSkill and SetCooldown; the previous values are moved into the last-skill
		/// fields before being overwritten, which the combo checks rely on.
		/// </summary>
		public void SetSkillAndCooldown(Skill skill, float cooldown)
		{
			_lastSkill = _currentSkill;
			_currentSkill = skill;
			_skillInProgress = true;
			_currentSkillCooldown = cooldown;
			_lastSkillStartTime = _currentSkillStartTime;
			_currentSkillStartTime = Time.time;
			StartCoroutine(SkillCooldownCoroutine(cooldown));
		}

		/// <summary>
		/// Marks a parry when a zero-damage hit arrives during the parry window and the ParryShield
		/// perk is acquired.
		/// </summary>
		private void OnHitZeroDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
			float invincibilityDuration)
		{
            if (KingPerks.Perks[KingPerks.PerkId.ParryShield].Acquired && _parrying)
            {
                _parried = true;
            }
        }

		/// <summary>
		/// Damage during a katana charge requests its cancellation through _stopKatana.
		/// </summary>
		private void OnHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
			float invincibilityDuration)
		{
			if (_chargeKatana)
				_stopKatana = true;
		}

		/// <summary>
		/// With the AutoParried perk, raises the shield from this health callback when it is
		/// allowed and available and the character isn't already invulnerable in any way.
		/// </summary>
		private void OnHitPreDamage()
		{
			if (KingPerks.Perks[KingPerks.PerkId.AutoParried].Acquired && darkShieldAllowed && _darkShieldAvailable &&
			    !KingVariables._health.TemporaryInvulnerable && 
			    !KingVariables._health.Invulnerable &&
			    !KingVariables._health.TotalInvulnerable)
			{
				// The flag is set before DarkShield so the coroutine takes the auto-parry path and
				// cooldown.
				_autoParried = true;
				DarkShield();
			}
		}

		private void OnKingDeath()
		{
			var levelManager = Singleton<LevelManager>.Instance;
			_ = levelManager.BladeContact;
		}

		public void SavePoint()
		{
			_savePoint = true;
		}

		public void SavePointFullHeal()
		{
			_savePoint = true;
			_savePointFullHeal = true;
		}

		/// <summary>
		/// After 1 s, loads the named level through GoToLevelEntryPoint on the object found as
		/// GameManagers in Start.
		/// </summary>
		private IEnumerator TPToTeleport()
		{
			yield return new WaitForSeconds(1f);
			gotoLevel.GetComponent<GoToLevelEntryPoint>()
				.GoToNextLevelByName("WOTFTeleport");
		}

		private IEnumerator TPToOrbTempleInside()
		{
			yield return new WaitForSeconds(1f);
			gotoLevel.GetComponent<GoToLevelEntryPoint>()
				.GoToNextLevelByName("OrbTempleInside");
		}

		/// <summary>
		/// Initializes and plays the feedback for the current combo step at this object's position;
		/// a step outside 1 to 3 plays nothing.
		/// </summary>
		private void AttackFeedbacksStart()
		{
			if (_attackAnim == 1)
			{
				basicAttack1Feedbacks.Initialization();
				basicAttack1Feedbacks?.PlayFeedbacks(transform.position);
			}
			else if (_attackAnim == 2)
			{
				basicAttack2Feedbacks.Initialization();
				basicAttack2Feedbacks?.PlayFeedbacks(transform.position);
			}
			else if (_attackAnim == 3)
			{
				basicAttack3Feedbacks.Initialization();
				basicAttack3Feedbacks?.PlayFeedbacks(transform.position);
			}
		}

		/// <summary>
		/// Stops all three step feedbacks whichever one is playing.
		/// </summary>
		public void AttackFeedbacksStop()
		{
			var position = transform.position;
			basicAttack1Feedbacks?.StopFeedbacks(position);
			basicAttack2Feedbacks?.StopFeedbacks(position);
			basicAttack3Feedbacks?.StopFeedbacks(position);
		}

		public void ModifyBasicAttackCost()
		{
			_costBasicAttackOrbReduced = true;
		}

		public void ModifyHardAttackCost()
		{
			_costHardAttackOrbReduced = true;
		}

		public void ModifyWhirlwindCost()
		{
			_costWhirlwindReduced = true;
		}

		public void PlayLevelUpFeedback()
		{
			levelUpFeedbacks?.PlayFeedbacks();
		}

		/// <summary>
		/// Clears queued repeats so a pending basic or scythe attack doesn't fire when the current
		/// skill ends.
		/// </summary>
		public void CancelAllRepeatingSkills()
		{
			_repeatBasicAttack = false;
			_repeatScytheAttack = false;
			_repeatScytheInstantAttack = false;
		}

		/// <summary>
		/// Shows the feint range around this object when it is selected in the editor.
		/// </summary>
		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireSphere(transform.position, katanaFeintMaxDistance);
		}
	}
}
