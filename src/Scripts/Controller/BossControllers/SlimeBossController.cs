/*
 * Runs a slime boss fight as a chain of coroutines: StartBoss starts Spawn, which hands off to
 * StatesLoop, which keeps picking an attack through NextState and running it to completion while
 * the boss lives. Each attack repositions the boss through Jump, a DOTween arc whose landing x is
 * clamped to the room edges. When the main boss dies it plays SplitState, which activates two
 * child controllers, polls until at most one "BossSlime" object still has its health enabled, then
 * runs the MainDeathState cutscene. Each child tracks its side in _inLeftSide, which its sibling
 * reads to pick landing spots and avoid repeating the same attack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using Scripts.Controller.MobsCollectionControllers;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Flags choose the role: mainBoss splits at death, while the non-main children each hold leftBoss
/// and rightBoss references to the pair and end in DeathState.
/// </summary>
public class SlimeBossController : IController
{
	/// <summary>
	/// Values that StatesLoop dispatches on; NextState only picks from the four keys Awake puts in
	/// _stateCounter, so the other values run only through forceState or the end of StatesLoop.
	/// </summary>
	enum State
	{
		Spawn,
		Jumps,
		Spit,
		AcidRain,
		Scream,
		Split,
		MainDeath,
		Death
	}

	[Header("Boss Settings")]
	[SerializeField] private int easyHealth;
	[SerializeField] private int normalHealth;
	[SerializeField] private int hardHealth;
	[SerializeField] private int bossRushHealth;
	/// <summary>
	/// Written into GameManager.enemyDamageMultiplier in Start on Mythic difficulty, and reset to 1
	/// in OnDestroy.
	/// </summary>
	[SerializeField] private int mythicDamageMultiplier = 2;
	[SerializeField] private bool mainBoss;
	/// <summary>
	/// Sibling references for a child; Awake compares leftBoss with this to know which side the
	/// instance starts on.
	/// </summary>
	[SerializeField, HideIf(nameof(mainBoss))] private SlimeBossController leftBoss;
	[SerializeField, HideIf(nameof(mainBoss))] private SlimeBossController rightBoss;
    
	[Header("Death Particles")]
	[SerializeField] private ParticleSystem[] deathParticles;

	[Header("Room References")]
	[SerializeField] private Transform leftPosition;
	/// <summary>
	/// Alternate landing spots used only by children, so the two siblings do not land on the same
	/// point.
	/// </summary>
	[SerializeField] private Transform leftPosition2;
	[SerializeField] private Transform rightPosition;
	[SerializeField] private Transform rightPosition2;        
	[SerializeField] private Fungus.Flowchart flowchart;
        
	[Header("States Settings")]
	[SerializeField] private SpawnStateConfig spawnStateConfig = new();
	[SerializeField] private JumpsStateConfig jumpsStateConfig = new();
	[SerializeField] private SpitStateConfig spitStateConfig = new();
	[SerializeField] private AcidRainStateConfig acidRainStateConfig = new();
	[SerializeField] private ScreamStateConfig screamStateConfig = new();
	[SerializeField] private SplitStateConfig splitStateConfig = new();
	[SerializeField] private MainDeathStateConfig mainDeathStateConfig = new();
	[SerializeField] private DeathStateConfig deathStateConfig = new();
	[SerializeField] private HitConfig hitConfig = new();
        
	[Header("Debug")]
	[SerializeField, DropdownAttribute(nameof(StatesValues))] private string forceState;

	private static readonly int AnimatorStatus = Animator.StringToHash("status");
	private static readonly int AnimatorSpit = Animator.StringToHash("Spit");
	private static readonly int KingAnimatorTeleport = Animator.StringToHash("Teleport");
	/// <summary>
	/// Per-attack usage counts that NextState uses to favour the least used attack; it is read by
	/// key, so only the four keys added in Awake can be selected.
	/// </summary>
	private readonly Dictionary<State, int> _stateCounter = new();
	/// <summary>
	/// Starts as Spawn, the enum default, which has no counter entry, so the first NextState call
	/// excludes nothing. A sibling reads it to avoid picking the same attack.
	/// </summary>
	private State _currentState;
	private FeedbacksUtils _feedbacksUtils;
	/// <summary>
	/// Read by the sibling in GetLeftJumpPoint and GetRightJumpPoint, and rewritten by Jump
	/// whenever the target is not the king.
	/// </summary>
	private bool _inLeftSide;
	/// <summary>
	/// The state before the current one; SpitState and AcidRainState skip their repositioning jump
	/// when it was Jumps or Spawn, because those already end at an edge facing inward.
	/// </summary>
	private State _lastState;
        
	#region Extends
        
	/// <summary>
	/// Sets up the four selectable attacks at zero uses; a child gets its starting side from
	/// whether it is assigned as the left boss.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		_feedbacksUtils = GetComponent<FeedbacksUtils>();
		_stateCounter.Add(State.Jumps, 0);
		_stateCounter.Add(State.Spit, 0);
		_stateCounter.Add(State.AcidRain, 0);
		_stateCounter.Add(State.Scream, 0);
		if (!mainBoss)
		{
			_inLeftSide = leftBoss == this;
		}
	}

	/// <summary>
	/// Sets health from difficulty; Mythic overrides the normal difficulty and uses bossRushHealth.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		// In boss rush, the king's death is reported to the BossRushManager with the boss's
		// remaining health percentage.
		if (LevelManager.Instance.IsBossRushScene)
		{
			KingVariables._health.OnDeath += KingDeath;
		}


		if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
		{
			GameManager.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
			health.InitialHealth = bossRushHealth;
			health.MaximumHealth = bossRushHealth;
			health.CurrentHealth = bossRushHealth;
			// Zero makes KingDeath use the plain CurrentHealth over MaximumHealth ratio, while the
			// other branches set it to the full health.
			health.DamagepopupMinimumHealth = 0;
		}
		else
		{
			switch (GameManager.Instance._difficulty)
			{
				case Difficulty.Easy:
					health.InitialHealth = easyHealth;
					health.MaximumHealth = easyHealth;
					health.CurrentHealth = easyHealth;
					health.DamagepopupMinimumHealth = easyHealth;
					break;
				case Difficulty.Normal:
					health.InitialHealth = normalHealth;
					health.MaximumHealth = normalHealth;
					health.CurrentHealth = normalHealth;
					health.DamagepopupMinimumHealth = normalHealth;
					break;
				case Difficulty.Hard:
					health.InitialHealth = hardHealth;
					health.MaximumHealth = hardHealth;
					health.CurrentHealth = hardHealth;
					health.DamagepopupMinimumHealth = hardHealth;
					break;
			}

		}
	}

    /// <summary>
    /// Runs on the king's OnDeath and exits unless his health really reached zero or below.
    /// </summary>
    void KingDeath()
    {
	    if (KingVariables._health.CurrentHealth > 0) return;
	    
	    // With a popup threshold D, the budget is D/BaseHealth*MaximumHealth and the percent is
	    // that budget minus damage taken, over the budget. Example: D=100, BaseHealth=100,
	    // Max=100, Current=60 gives (100-40)/100*100 = 60. Otherwise it is Current/Max*100.
	    var percent = health.DamagepopupMinimumHealth > 0 ? ((((float)health.DamagepopupMinimumHealth/(float)health.BaseHealth) * health.MaximumHealth) - (health.MaximumHealth - health.CurrentHealth))/(((float) (health.DamagepopupMinimumHealth / (float)health.BaseHealth)) * health.MaximumHealth) * 100 :  ((float) health.CurrentHealth /  (float) health.MaximumHealth) * 100;
	    Debug.Log("BOSS PERCENT: "+ percent);
	    BossRushManager.Instance.KingDefeated(percent);
    }

	/// <summary>
	/// Undoes Start: unsubscribes from the king's death and restores the damage multiplier that
	/// Mythic raised.
	/// </summary>
	private void OnDestroy()
	{
		if (KingVariables._health != null)
		{
			KingVariables._health.OnDeath -= KingDeath;
		}
		
		if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
		{
			GameManager.Instance.enemyDamageMultiplier = 1;
		}
	}

	#endregion
        
	/// <summary>
	/// Exposed as an inspector button; SplitState also calls it on each child after activating it.
	/// </summary>
	[Button]
	public void StartBoss()
	{
		StartCoroutine(Spawn());
	}

	/// <summary>
	/// Intro sequence: the boss is invulnerable until it has landed, then waits timeAfter and
	/// starts the state loop.
	/// </summary>
	IEnumerator Spawn()
	{
		health.Invulnerable = true;
		// Assignment replaces any earlier OnDeath handlers; stopping the rain feedbacks here keeps
		// the acid rain effect from running on if the boss dies mid-rain.
		health.OnDeath = () =>
		{
			acidRainStateConfig.acidRainStartFeedbacks?.StopFeedbacks();
		};
		LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
		GameManager.Instance.StorePointsOfEntry(SceneManager.GetActiveScene().name, 4, Character.FacingDirections.Right);
		// The main boss plays its scripted entrance and waits out its fixed length before jumping
		// to the right edge; a child waits one second and jumps to the side opposite its starting
		// one.
		if (mainBoss)
		{
			characterAnimator.SetInteger(AnimatorStatus, -1);
			spawnStateConfig.spawnSequenceFeedbacks?.PlayFeedbacks();
			yield return new WaitForSeconds(6.778f);
			yield return Jump(rightPosition, spawnStateConfig.jumpForce, spawnStateConfig.jumpDuration,
				spawnStateConfig.jumpEase);
			FaceLeft();
		}
		else
		{
			characterAnimator.SetInteger(AnimatorStatus, 0);
			yield return new WaitForSeconds(1f);
			if (_inLeftSide)
			{
				yield return Jump(rightPosition, spawnStateConfig.jumpForce, spawnStateConfig.jumpDuration,
					spawnStateConfig.jumpEase);
				FaceLeft();
			}
			else
			{
				yield return Jump(leftPosition, spawnStateConfig.jumpForce, spawnStateConfig.jumpDuration,
					spawnStateConfig.jumpEase);
				FaceRight();
			}
		}

		// Vulnerability returns only after the landing, so hits during the entrance do nothing.
		health.Invulnerable = false;
		yield return new WaitForSeconds(spawnStateConfig.timeAfter);
		StartCoroutine(StatesLoop());
	}

	/// <summary>
	/// Each state coroutine runs to the end before health is checked again, so a death during an
	/// attack takes effect only once that attack finishes.
	/// </summary>
	IEnumerator StatesLoop()
	{
		while (health.IsAlive && isActiveAndEnabled)
		{
			_lastState = _currentState;
			_currentState = NextState();
			switch (_currentState)
			{
				case State.Spawn:
					yield return Spawn();
					break;
				case State.Jumps:
					yield return JumpsState();
					break;
				case State.Spit:
					yield return SpitState();
					break;
				case State.AcidRain:
					yield return AcidRainState();
					break;
				case State.Scream:
					yield return ScreamState();
					break;
				case State.Split:
					yield return SplitState();
					break;
				case State.Death:
					yield return DeathState();
					break;
				case State.MainDeath:
					yield return MainDeathState();
					break;
			}
		}

		// A disabled or deactivated object skips the death sequence; otherwise the main boss
		// splits and then plays the final cutscene, while a child runs its own DeathState.
		if (isActiveAndEnabled)
		{
			if (mainBoss)
			{
				_currentState = State.Split;
				yield return SplitState();
				_currentState = State.MainDeath;
				yield return MainDeathState();
			}
			else
			{
				_currentState = State.Death;
				yield return DeathState();
			}
		}
	}

	/// <summary>
	/// Picks the least used attack other than the current one, breaking ties at random, and counts
	/// it. Example: Jumps 2, Spit 1, AcidRain 1, Scream 1 with current Spit leaves AcidRain and
	/// Scream at minimum 1, and one of them gets its count raised to 2.
	/// </summary>
	private State NextState()
	{
		// The debug override wins and is not counted.
		if (Enum.TryParse(forceState, out State state))
		{
			return state;
		}

		State[] lowerStates;
		if (mainBoss)
		{
			var minState = _stateCounter.Where(p => p.Key != _currentState).Min(p => p.Value);
			lowerStates = _stateCounter
				.Where(p => p.Key != _currentState && p.Value == minState)
				.Select(p => p.Key).ToArray();
		}
		else
		{
			// A child also excludes whatever its sibling is doing right now, so the pair does not
			// run the same attack at once.
			var otherBossState = leftBoss == this ? rightBoss._currentState : leftBoss._currentState;
			var minState = _stateCounter.Where(p => p.Key != _currentState && p.Key != otherBossState)
				.Min(p => p.Value);
			lowerStates = _stateCounter
				.Where(p => p.Key != _currentState && p.Key != otherBossState && p.Value == minState)
				.Select(p => p.Key).ToArray();
		}

		// Random.Range with int bounds excludes the upper bound, so every index of lowerStates is
		// reachable.
		var nextState = lowerStates[UnityEngine.Random.Range(0, lowerStates.Length)];
		_stateCounter[nextState]++;

		return nextState;
	}

	/// <summary>
	/// Leaps at the king jumpsAmount times, then jumps back to the edge opposite the side it ended
	/// on and turns to face inward.
	/// </summary>
	private IEnumerator JumpsState()
	{
		for (var i = 0; i < jumpsStateConfig.jumpsAmount; i++)
		{
			// Jumping at the king's transform leaves _inLeftSide unchanged, so the follow-up edge
			// jump uses the side known before these leaps.
			yield return Jump(KingVariables._theKing.transform, jumpsStateConfig.jumpForce,
				jumpsStateConfig.jumpDuration, jumpsStateConfig.jumpEase);
			yield return new WaitForSeconds(jumpsStateConfig.timeBetweenJumps);
		}

		if (_inLeftSide)
		{
			yield return Jump(GetRightJumpPoint(), jumpsStateConfig.jumpForce, jumpsStateConfig.jumpDuration,
				jumpsStateConfig.jumpEase);
			FaceLeft();
		}
		else
		{
			yield return Jump(GetLeftJumpPoint(), jumpsStateConfig.jumpForce, jumpsStateConfig.jumpDuration,
				jumpsStateConfig.jumpEase);
			FaceRight();
		}

		yield return new WaitForSeconds(jumpsStateConfig.timeAfter);
	}

	/// <summary>
	/// Returns to an edge if needed, winds up, then fires spitAmount shots (spitAmountMythic on
	/// Mythic) with per-shot delays, aiming away from the edge it stands on.
	/// </summary>
	private IEnumerator SpitState()
	{
		if (_lastState != State.Jumps && _lastState != State.Spawn)
		{
			if (_inLeftSide)
			{
				yield return Jump(GetRightJumpPoint(), spitStateConfig.jumpForce, spitStateConfig.jumpDuration,
					spitStateConfig.jumpEase);
				FaceLeft();
			}
			else
			{
				yield return Jump(GetLeftJumpPoint(), spitStateConfig.jumpForce, spitStateConfig.jumpDuration,
					spitStateConfig.jumpEase);
				FaceRight();
			}
		}
		

		// Status 2 holds the spit pose; it drops to 0 on the last shot so the animation ends with
		// the volley.
		characterAnimator.SetInteger(AnimatorStatus, 2);
		spitStateConfig.loadSplitFeedbacks?.PlayFeedbacks();
		yield return new WaitForSeconds(1.083f);
		var spitAmount = GameManager.Instance.BossDifficulty == BossDifficulty.Mythic
			? spitStateConfig.spitAmountMythic
			: spitStateConfig.spitAmount;
		for (var i = 0; i < spitAmount; i++)
		{
			var spitDelay = GameManager.Instance.BossDifficulty == BossDifficulty.Mythic
				? spitStateConfig.timeBetweenSpitsMythic
				: spitStateConfig.timeBetweenSpits;
			yield return new WaitForSeconds(spitDelay);
			characterAnimator.SetTrigger(AnimatorSpit);
			if (i == spitAmount - 1)
			{
				characterAnimator.SetInteger(AnimatorStatus, 0);
			}

			yield return new WaitForSeconds(0.316f);
			if (_inLeftSide)
			{
				spitStateConfig.splitFeedbacks?.PlayFeedbacks();
				if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
				{
					// Mythic fires two slimes sharing one random x and y: j=0 gives (x, y) and j=1
					// gives (3x, y/2). Example x=100, y=20 gives forces (100, 20) and (300, 10).
					var x = UnityEngine.Random.Range(50f, 300f);
					var y = UnityEngine.Random.Range(10f, 40f);
					for (var j = 0; j < 2; j++)
					{
						spitStateConfig.splitFeedbacks?.PlayFeedbacks();
						var slime = Instantiate(spitStateConfig.leftSpitPrefab, spitStateConfig.spitSpawn.position,
							Quaternion.identity);
						slime.SetForce(new Vector2(x * (2 * j + 1), y / (j + 1)));
					}
				}
				else
				{
					var slime = Instantiate(spitStateConfig.rightSpitPrefab,
						spitStateConfig.spitSpawn.position,
						Quaternion.identity);
					slime.SetHorizontalForce(spitStateConfig.spitForce);
				}
			}
			else
			{
				if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
				{
					// From the right side the pair goes leftward with a wider x range: j=0 gives
					// (-x, y) and j=1 gives (-2x, y/2).
					var x = UnityEngine.Random.Range(50f, 500f);
					var y = UnityEngine.Random.Range(10f, 40f);
					for (var j = 0; j < 2; j++)
					{
						spitStateConfig.splitFeedbacks?.PlayFeedbacks();
						var slime = Instantiate(spitStateConfig.leftSpitPrefab,
							spitStateConfig.spitSpawn.position,
							Quaternion.identity);
						slime.SetForce(new Vector2(-x * (j + 1), y / (j + 1)));
					}
				}
				else
				{
					spitStateConfig.splitFeedbacks?.PlayFeedbacks();
					var slime = Instantiate(spitStateConfig.leftSpitPrefab,
						spitStateConfig.spitSpawn.position,
						Quaternion.identity);
					slime.SetHorizontalForce(-spitStateConfig.spitForce);
				}
			}
			
			yield return new WaitForSeconds(0.2f);
		}


		// Lets the last spit animation settle before timeAfter counts.
		yield return new WaitForSeconds(0.517f + spitStateConfig.timeAfter);
	}

	/// <summary>
	/// Returns to an edge if needed, then drops acid at random points for rainDuration seconds
	/// before stopping the loop feedbacks and returning to idle.
	/// </summary>
	private IEnumerator AcidRainState()
	{
		if (_lastState != State.Jumps && _lastState != State.Spawn)
		{
			if (_inLeftSide)
			{
				yield return Jump(GetRightJumpPoint(), acidRainStateConfig.jumpForce,
					acidRainStateConfig.jumpDuration, acidRainStateConfig.jumpEase);
				FaceLeft();
			}
			else
			{
				yield return Jump(GetLeftJumpPoint(), acidRainStateConfig.jumpForce, acidRainStateConfig.jumpDuration,
					acidRainStateConfig.jumpEase);
				FaceRight();
			}
		}

		acidRainStateConfig.acidRainStartFeedbacks?.PlayFeedbacks();
		characterAnimator.SetInteger(AnimatorStatus, 1);
		yield return new WaitForSeconds(0.417f);
		// The duration is timed from after the wind-up wait, not from the start of the state.
		var startTime = Time.time;
		// The time check runs before each wait, so the last drop can fall up to one interval past
		// rainDuration. Example: duration 3 and interval 1 check at 0, 1 and 2, giving drops at 1,
		// 2 and 3.
		while (Time.time - startTime < acidRainStateConfig.rainDuration)
		{
			if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
			{
				yield return new WaitForSeconds(acidRainStateConfig.timeBetweenDropsMythic);
			}
			else
			{
				yield return new WaitForSeconds(acidRainStateConfig.timeBetweenDrops);
			}
            
			// Random.value lies in 0 to 1, so drops land anywhere on the segment between the two
			// rain references.
			var dropSpawn = Vector3.Lerp(acidRainStateConfig.leftPosition.position,
				acidRainStateConfig.rightPosition.position, UnityEngine.Random.value);
			if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
			{
				Instantiate(acidRainStateConfig.dropPrefabMythic, dropSpawn, Quaternion.identity);
			}
			else
			{
				Instantiate(acidRainStateConfig.dropPrefab, dropSpawn, Quaternion.identity);
			}
		}

		acidRainStateConfig.acidRainStartFeedbacks?.StopFeedbacks();
		acidRainStateConfig.acidRainEndFeedbacks?.PlayFeedbacks();
		characterAnimator.SetInteger(AnimatorStatus, 0);
		yield return new WaitForSeconds(0.5f + acidRainStateConfig.timeAfter);
	}

	/// <summary>
	/// Scream is selectable through the counters but only waits one frame, so StatesLoop moves
	/// straight to the next choice.
	/// </summary>
	private IEnumerator ScreamState()
	{
		yield return null;
	}

	/// <summary>
	/// Main boss only: moves to the split point, plays the divide effect, brings both children in,
	/// then blocks until the children's fight is over.
	/// </summary>
	private IEnumerator SplitState()
	{
		yield return Jump(splitStateConfig.splitPosition, splitStateConfig.jumpForce, splitStateConfig.jumpDuration,
			splitStateConfig.jumpEase);
		FaceRight();
		// The divide effect lives on deathStateConfig, not on splitStateConfig.
		deathStateConfig.divideFeedbacks?.PlayFeedbacks();
		characterAnimator.SetInteger(AnimatorStatus, 4);
		yield return new WaitForSeconds(1.75f);
		splitStateConfig.leftBoss.gameObject.SetActive(true);
		splitStateConfig.leftBoss.StartBoss();
		splitStateConfig.rightBoss.gameObject.SetActive(true);
		splitStateConfig.rightBoss.StartBoss();
		// The count runs twice, 0.1 s apart, and both must show no more than one enabled health
		// among "BossSlime" objects. DeathState disables a child's health before destroying it,
		// which lowers the count.
		do
		{
			while (GameObject.FindGameObjectsWithTag("BossSlime").Select(go => go.GetComponent<SlimeBossController>())
				.Count(bs => bs.health.enabled) > 1)
			{
				yield return new WaitForSeconds(0.1f);
			}

			yield return new WaitForSeconds(0.1f);
		} while (GameObject.FindGameObjectsWithTag("BossSlime").Select(go => go.GetComponent<SlimeBossController>())
			.Count(bs => bs.health.enabled) > 1);
	}

	/// <summary>
	/// Outside boss rush it records the win first, then runs a fixed-timing cutscene: freeze and
	/// teleport the king, clear the small slimes, and play the power-up before the "After"
	/// flowchart block.
	/// </summary>
	private IEnumerator MainDeathState()
	{
		if (!LevelManager.Instance.IsBossRushScene)
		{
			ProgressController.Progress.saveBossDefeated(1);
			MobsCollectionController.MobsCollection.RegisterEnemyKill("HR.SlimeQueen");
			PersistentSingleton<QuestManager>.Instance.SetQuestStage(QuestManager.QuestId.Quest3, 10);
			MobsCollectionController.CurrentQuest3State = 10;
		}
		// Snaps the boss to x = 0 in local space so the death animation plays centered.
		var t = transform.localPosition;
		t.x = 0;
		transform.localPosition = t;
		mainDeathStateConfig.finalDeathFeedbacks?.PlayFeedbacks();
		_feedbacksUtils.FreezeKing();
		yield return new WaitForSeconds(1f);
		KingVariables._kingAnimator.SetBool(KingAnimatorTeleport, true);
		yield return new WaitForSeconds(0.11f);
		KingVariables._theKing.transform.position = mainDeathStateConfig.kingPosition.position;
		KingVariables._Character.Face(Character.FacingDirections.Right);
		yield return new WaitForSeconds(0.11f);
		KingVariables._kingAnimator.SetBool(KingAnimatorTeleport, false);
		// Each "BossSlimeEnemy" found at this moment is killed with a 0.1 s gap between them.
		foreach (var slime in GameObject.FindGameObjectsWithTag("BossSlimeEnemy"))
		{
			yield return new WaitForSeconds(0.1f);
			slime.GetComponent<Health>().Kill();
		}

		characterAnimator.SetInteger(AnimatorStatus, 5);
		yield return new WaitForSeconds(11.5f);
		KingVariables._kingAnimator.SetBool("Hide", true);
		// In boss rush the king is frozen and defeat is reported here, before the remaining
		// power-up steps.
		if (LevelManager.Instance.IsBossRushScene)
		{
			FreezeKingScript.FreezeKingStatic();
			BossRushManager.Instance.BossDefeated(5f);
		}
		yield return new WaitForSeconds(4.75f);
		KingVariables._kingAnimator.SetBool("Hide", false);
		yield return null;
		mainDeathStateConfig.kingPowerUpFeedbacks?.PlayFeedbacks();
		KingVariables._kingAnimator.SetBool("PowerUp", true);
		yield return new WaitForSeconds(6.333f);
		KingVariables._kingAnimator.SetBool("PowerUp", false);
		yield return new WaitForSeconds(1f);
		// Turns off the level reload that Spawn enabled, so a player death after the fight no
		// longer restarts the level.
		LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
		flowchart.ExecuteBlock("After");
	}

	/// <summary>
	/// Child death: three bursts of two slimes one second apart, then the health is disabled so the
	/// main boss's SplitState count drops, then the object is destroyed.
	/// </summary>
	private IEnumerator DeathState()
	{
		characterAnimator.SetInteger(AnimatorStatus, 4);
		yield return new WaitForSeconds(1f);
		SpawnSlimesOnDeath();
		yield return new WaitForSeconds(1f);
		SpawnSlimesOnDeath();
		yield return new WaitForSeconds(1f);
		SpawnSlimesOnDeath();
		health.enabled = false;
		yield return new WaitForSeconds(1f);
		Destroy(gameObject);
	}


	/// <summary>
	/// Shared leap: faces the target, crouches, re-aims, then arcs to the target x (clamped between
	/// leftPosition and rightPosition) while tilting 98 degrees toward the landing, keeping its
	/// current height.
	/// </summary>
	private IEnumerator Jump(Transform to, float force, float duration, Ease ease)
	{
		var toRight = transform.position.x < to.position.x;
		// Jumping at the king is a mid-fight leap, so the side flag tracks only edge jumps.
		if (KingVariables._theKing.transform != to)
		{
			_inLeftSide = !toRight;
		}

		if (toRight)
		{
			FaceRight();
		}
		else
		{
			FaceLeft();
		}

		characterAnimator.SetInteger(AnimatorStatus, 3);
		yield return new WaitForSeconds(0.21f);
		// Direction is checked again after the crouch because the target, such as the king, may
		// have moved.
		toRight = transform.position.x < to.position.x;
		if (toRight)
		{
			FaceRight();
		}
		else
		{
			FaceLeft();
		}

		yield return new WaitForSeconds(0.125f);
		var position = transform.position;
		// Only x changes; y stays the boss's current height, so the arc starts and ends on the
		// same level.
		position.x = Mathf.Clamp(to.position.x, leftPosition.position.x, rightPosition.position.x);
		jumpsStateConfig.startJumpFeedbacks?.PlayFeedbacks();
		var sequence = DOTween.Sequence();
		sequence.Append(transform.DOJump(position, force, 1, duration)
			.SetEase(ease));
		if (toRight)
		{
			// Tilts clockwise (negative z) when heading right and the opposite when heading left;
			// the rotation is reset to identity on landing.
			sequence.Join(transform.DORotate(new Vector3(0, 0, -98f), duration, RotateMode.Fast)
				.SetEase(ease));
		}
		else
		{
			sequence.Join(transform.DORotate(new Vector3(0, 0, 98f), duration, RotateMode.Fast)
				.SetEase(ease));
		}

		yield return sequence.WaitForCompletion();
		jumpsStateConfig.startJumpFeedbacks?.StopFeedbacks();
		jumpsStateConfig.onGroundFeedbacks?.PlayFeedbacks();
		transform.rotation = Quaternion.identity;
		characterAnimator.SetInteger(AnimatorStatus, 0);
		// On Mythic each landing spawns two waves at floor height, one rotated 180 degrees around
		// z so they travel in opposite directions.
		if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
		{
			jumpsStateConfig.slimeSplashLand.Play(true);
			var rotation = Quaternion.AngleAxis(180, Vector3.forward);
			Instantiate(jumpsStateConfig.mythicWavePrefab,
				new Vector3(transform.position.x, jumpsStateConfig.mythicFloorLevelReference.position.y, 0),
				rotation);
			Instantiate(jumpsStateConfig.mythicWavePrefab,
				new Vector3(transform.position.x, jumpsStateConfig.mythicFloorLevelReference.position.y, 0),
				Quaternion.identity);
		}

		yield return new WaitForSeconds(0.5f);
	}

	/// <summary>
	/// Main boss always uses leftPosition; a child takes leftPosition2 when its sibling is already
	/// on the left.
	/// </summary>
	private Transform GetLeftJumpPoint()
	{
		if (mainBoss)
		{
			return leftPosition;
		}

		if (!(leftBoss == this ? rightBoss : leftBoss)._inLeftSide)
		{
			return leftPosition;
		}

		return leftPosition2;
	}

	/// <summary>
	/// A child takes rightPosition2 when its sibling is on the right, otherwise rightPosition.
	/// </summary>
	private Transform GetRightJumpPoint()
	{
		if (mainBoss)
		{
			return rightPosition;
		}

		if (!(leftBoss == this ? rightBoss : leftBoss)._inLeftSide)
		{
			return rightPosition2;
		}

		return rightPosition;
	}


	/// <summary>
	/// Sets the x scale sign to positive and keeps its size, so repeated calls are harmless;
	/// FaceLeft does the same with a negative sign.
	/// </summary>
	public void FaceRight()
	{
		var scale = enemyBody.transform.localScale;
		scale.x = Mathf.Abs(scale.x);
		enemyBody.transform.localScale = scale;
		foreach (var effect in deathParticles)
		{
			scale = effect.transform.localScale;
			scale.x = Mathf.Abs(scale.x);
			effect.transform.localScale = scale;
		}
	}

	public void FaceLeft()
	{
		var scale = enemyBody.transform.localScale;
		scale.x = -Mathf.Abs(scale.x);
		enemyBody.transform.localScale = scale;
		foreach (var effect in deathParticles)
		{
			scale = effect.transform.localScale;
			scale.x = -Mathf.Abs(scale.x);
			effect.transform.localScale = scale;
		}
	}


	/// <summary>
	/// After normal hit handling, rolls 1 to 100 against chanceDropEnemy (25 means 25%, 0 never)
	/// and throws a small slime away from the king's side: left when the boss is left of the king,
	/// right otherwise.
	/// </summary>
	protected override void OnEnemyHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
		float invincibilityDuration)
	{
		base.OnEnemyHitDamage(receiver, instigator, damage, flickerDuration, invincibilityDuration);
		if (transform.position.x < KingVariables._theKing.transform.position.x)
		{
			if (UnityEngine.Random.Range(0, 100) + 1 <= hitConfig.chanceDropEnemy)
			{
				hitConfig.AppearSlimeFeedbacks?.PlayFeedbacks();
				// Random.Range(0, 10) + 1 gives 1 to 10, added to both force components.
				var randomForce = UnityEngine.Random.Range(0, 10) + 1;
				CorgiController slimeToLeft;
				if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
				{
					slimeToLeft = Instantiate(hitConfig.slimeToLeftMythic, transform.position, Quaternion.identity);
				}
				else
				{
					slimeToLeft = Instantiate(hitConfig.slimeToLeft, transform.position, Quaternion.identity);
				}
			 
				StartCoroutine(SetForceToSlimesLeft(slimeToLeft, randomForce));
			}
		}
		else
		{
			if (UnityEngine.Random.Range(0, 100) + 1 <= hitConfig.chanceDropEnemy)
			{
				hitConfig.AppearSlimeFeedbacks?.PlayFeedbacks();
				var randomForce = UnityEngine.Random.Range(0, 10) + 1;
				CorgiController slimeToRight;
				if (GameManager.Instance.BossDifficulty == BossDifficulty.Mythic)
				{
					slimeToRight = Instantiate(hitConfig.slimeToRightMythic, transform.position, Quaternion.identity);
				}
				else
				{
					slimeToRight = Instantiate(hitConfig.slimeToRight, transform.position, Quaternion.identity);
				}
				StartCoroutine(SetForceToSlimesRight(slimeToRight, randomForce));
			}
		}
	}
        
	/// <summary>
	/// Waits one frame so the spawned controller is running before its forces are set.
	/// </summary>
	private IEnumerator SetForceToSlimesLeft(CorgiController controller, int randomForce)
	{
		yield return null;
		controller.SetVerticalForce(hitConfig.spawnVerticalForce + randomForce);
		// The random bonus is added to a negative base, so it weakens the leftward push. Example:
		// base 8 and bonus 3 give -5 here but 11 in SetForceToSlimesRight.
		controller.SetHorizontalForce(-hitConfig.spawnHorizontalForce + randomForce);
	}

	private IEnumerator SetForceToSlimesRight(CorgiController controller, int randomForce)
	{
		yield return null;
		controller.SetVerticalForce(hitConfig.spawnVerticalForce + randomForce);
		controller.SetHorizontalForce(hitConfig.spawnHorizontalForce + randomForce);
	}

	/// <summary>
	/// Spawns one slime each way with a shared 1 to 10 bonus, adding the forces right away rather
	/// than setting them a frame later as hits do.
	/// </summary>
	private void SpawnSlimesOnDeath()
	{
		var randomForce = UnityEngine.Random.Range(0, 10) + 1;
		var slimeToLeft = Instantiate(deathStateConfig.slimeToLeft, transform.position, Quaternion.identity);
		slimeToLeft.AddVerticalForce(deathStateConfig.spawnVerticalForce + randomForce);
		slimeToLeft.AddHorizontalForce(-deathStateConfig.spawnHorizontalForce + randomForce);

		var slimeToRight = Instantiate(deathStateConfig.slimeToRight, transform.position, Quaternion.identity);
		slimeToRight.AddVerticalForce(deathStateConfig.spawnVerticalForce + randomForce);
		slimeToRight.AddHorizontalForce(deathStateConfig.spawnHorizontalForce + randomForce);
	}


	/// <summary>
	/// Supplies the forceState dropdown: the enum names with "--NONE--" first.
	/// </summary>
	private List<string> StatesValues()
	{
		var values = Enum.GetNames(typeof(State)).ToList();
		values.Insert(0, "--NONE--");
		return values;
	}

	#region States
    
	/// <summary>
	/// Timing and jump shape for the entrance; jumpForce is DOJump's jump power and the durations
	/// are seconds.
	/// </summary>
	[Serializable]
	public class SpawnStateConfig
	{
		[Header("Settings")]
		public Ease jumpEase;
		public float jumpForce;
		public float jumpDuration;
		public float timeAfter;
		public MMFeedbacks spawnSequenceFeedbacks;
	}

	/// <summary>
	/// jumpsAmount is the number of leaps at the king. Jump reads the feedbacks and Mythic wave
	/// fields on this config for every leap, whichever state called it.
	/// </summary>
	[Serializable]
	public class JumpsStateConfig
	{
		[Header("Settings")]
		public Ease jumpEase;
		public float jumpForce;
		public float jumpDuration;
		public int jumpsAmount;
		public float timeBetweenJumps;
		public float timeAfter;
		public MMFeedbacks startJumpFeedbacks;
		public MMFeedbacks onGroundFeedbacks;
		public MMFeedbacks slimeSplashLand;
		public GameObject mythicWavePrefab;
		public Transform mythicFloorLevelReference;
	}

	/// <summary>
	/// Counts and delays for the spit volley, with separate Mythic values read each shot.
	/// </summary>
	[Serializable]
	public class SpitStateConfig
	{
		[Header("Settings")]
		public Ease jumpEase;
		public float jumpForce;
		public float jumpDuration;
		public int spitAmount;
		public int spitAmountMythic;
		public float spitForce;
		public float timeBetweenSpits;
		public float timeBetweenSpitsMythic = 1f;
		public float timeAfter;
		public MMFeedbacks loadSplitFeedbacks;
		public MMFeedbacks splitFeedbacks;
		[Header("Prefabs")]
		public CorgiController rightSpitPrefab;
		public CorgiController leftSpitPrefab;
		[Header("References")]
		public Transform spitSpawn;
	}

	/// <summary>
	/// rainDuration bounds the drop loop; the two references are the ends of the segment drops
	/// spawn along.
	/// </summary>
	[Serializable]
	public class AcidRainStateConfig
	{
		[Header("Settings")]
		public Ease jumpEase;
		public float jumpForce;
		public float jumpDuration;
		public float rainDuration;
		public float timeBetweenDrops;
		public float timeBetweenDropsMythic;
		public float timeAfter;
		public MMFeedbacks acidRainStartFeedbacks;
		public MMFeedbacks acidRainEndFeedbacks;
		[Header("Prefabs")]
		public GameObject dropPrefab;
		public GameObject dropPrefabMythic;
		[Header("References")]
		public Transform leftPosition;
		public Transform rightPosition;
	}

	[Serializable]
	public class ScreamStateConfig
	{
	}

	/// <summary>
	/// The two children this boss activates, and where it lands before splitting.
	/// </summary>
	[Serializable]
	public class SplitStateConfig
	{
		[Header("Settings")]
		public Ease jumpEase;
		public float jumpForce;
		public float jumpDuration;
		[Header("References")]
		public SlimeBossController leftBoss;
		public SlimeBossController rightBoss;
		public Transform splitPosition;
	}

	[Serializable]
	public class MainDeathStateConfig
	{
		[Header("References")]
		public Transform kingPosition;
		public MMFeedbacks finalDeathFeedbacks;
		public MMFeedbacks kingPowerUpFeedbacks;
	}

	/// <summary>
	/// Forces for the slimes thrown in DeathState.
	/// </summary>
	[Serializable]
	public class DeathStateConfig
	{
		[Header("Settings")]
		public float spawnHorizontalForce;
		[Header("Settings")]
		public float spawnVerticalForce;
		[Header("Settings")]
		public int chanceDropEnemy;
		[Header("Prefabs")]
		public CorgiController slimeToLeft;
		public CorgiController slimeToRight;
		[Header("Feedbacks")]
		public MMFeedbacks divideFeedbacks;
	}

	/// <summary>
	/// Chance and forces for the slimes thrown when the boss is hit; chanceDropEnemy is a percent
	/// from 0 to 100.
	/// </summary>
	[Serializable]
	public class HitConfig
	{
		[Header("Settings")]
		public float spawnHorizontalForce;
		[Header("Settings")]
		public float spawnVerticalForce;
		[Header("Settings")]
		public int chanceDropEnemy;
		[Header("Prefabs")]
		public CorgiController slimeToLeft;
		public CorgiController slimeToRight;
		public CorgiController slimeToLeftMythic;
		public CorgiController slimeToRightMythic;
		public MMFeedbacks AppearSlimeFeedbacks;
	}

	#endregion
}
