/*
 * Runs a multi-phase boss fight as a single coroutine loop. Each pass of Loop calls Decide, which
 * advances the phase (refilling health by difficulty and reviving), then picks a state (spawn,
 * sword, melee or death), then picks an attack; Loop then runs the matching attack coroutine and
 * repeats. Attacks are chosen least-used-first from per-phase counters, and sword throws and
 * recoveries are inserted as transitions between the sword and melee states, tracked by
 * _haveSword, _sword and _swordFlying. Each attack coroutine teleports the boss beside or above
 * the king, drives animator parameters and feedbacks on fixed timings, and may spawn waves or
 * projectiles. Public methods let outside scripts start the fight, release the intro and death
 * waits, open or close doors and show the defeated pose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fungus;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class EmperorBossController : IController
{
    /// <summary>
    /// Usage count per attack, used by ChoseNextAttack to prefer the least-used attacks. It only
    /// ever holds non-transition attacks enabled in the current phase, because ResetAttacksCounter
    /// adds and removes keys on each phase change.
    /// </summary>
    private readonly Dictionary<Attack, int> _attacksCounter = new Dictionary<Attack, int>();
    /// <summary>
    /// Last attack chosen. NextAttack also reads it to tell whether the previous attack belonged to
    /// the other group, which triggers a throw or recovery transition.
    /// </summary>
    [ShowNonSerializedField] private Attack _currentAttack;
    private EmperorBossConfig _currentPhase;
    [ShowNonSerializedField] private int _currentPhaseIndex = 0;
    [ShowNonSerializedField] private State _currentState;
    private bool _faceToRight = false;
    /// <summary>
    /// True only until the first Decide finishes, so NextPhase and NextState set up phase 0 and the
    /// Spawn state exactly once.
    /// </summary>
    private bool _firstLoop = true;
    /// <summary>
    /// Whether the boss currently holds its sword. Throws clear it and recoveries set it, and
    /// ChoseNextAttack uses it to force the transition attacks.
    /// </summary>
    private bool _haveSword = true;
    private bool _skipIntro;
    private bool _skipIntroBossRush;

    /// <summary>
    /// Counts the non-transition attacks picked in the current state. NextState compares it with
    /// the phase's minimum before switching between sword and melee, then resets it to 0.
    /// </summary>
    private int _switchStateCounter;

    /// <summary>
    /// Phase configs in fight order. Index 2 is treated specially: the state is locked to melee and
    /// throws use the projectile instead of the wall.
    /// </summary>
    [SerializeField] private EmperorBossConfig[] phases;

    [Header("References")] [SerializeField]
    private Transform deathKingPosition;

    [SerializeField] private Transform talismanParticles;
    [SerializeField] private Flowchart flowchart;
    [SerializeField] private MMFeedbacks FBNoHitAchievementStart;

    /// <summary>
    /// Applied to GameManager.enemyDamageMultiplier in Start on Mythic, and set back to 1 in
    /// OnDestroy.
    /// </summary>
    [SerializeField] private int mythicDamageMultiplier = 2;

    /// <summary>
    /// Only set by the projectile throws. In phase index 2, ChoseNextAttack treats a null or
    /// destroyed projectile (Unity's == overload) as the cue to throw again or recover.
    /// </summary>
    private BouncingMissileController _sword;
    /// <summary>
    /// Set by the Mythic projectile throw so that the next recovery in Loop becomes RetrieveSword
    /// instead of a wall recovery.
    /// </summary>
    private bool _swordFlying = false;
    /// <summary>
    /// Written by SwordThrowWall and read by both recoveries to choose which way the boss faces.
    /// </summary>
    private bool _swordInLeftWall;

    /// <summary>
    /// Released by ContinueDeath. Death waits on this flag after starting the "Death" flowchart
    /// block.
    /// </summary>
    private bool _continueDeath;

    /// <summary>
    /// Released by ContinueIntro. Spawn waits on this flag after starting the "AfterTransformation"
    /// flowchart block.
    /// </summary>
    private bool _continueIntro;

    private static readonly int AnimatorBattle = Animator.StringToHash("RoomBattle");

    /// <summary>
    /// Integer state driven throughout: -10 start dead, -1 intro, 0 idle, 1 and 2 recoveries, 3
    /// vertical sword attack, 4 slashes, 5 death, 6 sword retrieval.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorSlash1 = Animator.StringToHash("slash1");
    private static readonly int AnimatorSlash2 = Animator.StringToHash("slash2");
    private static readonly int AnimatorSlash3 = Animator.StringToHash("slash3");
    private static readonly int AnimatorHardSlash = Animator.StringToHash("hardSlash");
    private static readonly int AnimatorThrowSword = Animator.StringToHash("throwSword");
    private static readonly int AnimatorHorizontalFinger = Animator.StringToHash("hFinger");
    private static readonly int AnimatorVerticalFinger = Animator.StringToHash("vFinger");
    private static readonly int AnimatorHorizontalKick = Animator.StringToHash("hKick");
    private static readonly int AnimatorVerticalKick = Animator.StringToHash("vKick");
    private static readonly int AnimatorSwordNailed = Animator.StringToHash("SwordNailed");
    private static readonly int AnimatorDead = Animator.StringToHash("Dead");
    private static readonly int AnimatorStartDead = Animator.StringToHash("startDead");
    private static readonly int AnimatorDoorsOpen = Animator.StringToHash("DoorsOpen");
    private static readonly int AnimatorStartIdle = Animator.StringToHash("startIdle");
    private static readonly int AnimatorSlashDestroy = Animator.StringToHash("Destroy");

    protected override void Awake()
    {
        base.Awake();
        // Only in boss rush does the king's death report the boss's remaining health. OnDestroy
        // unsubscribes the handler again.
        if(LevelManager.Instance.IsBossRushScene) KingVariables._health.OnDeath += KingDeath;   
    }

    private void KingDeath()
    {
        // OnDeath can fire while health is still above zero, so only a real death is reported.
        if(KingVariables._health.CurrentHealth > 0)
            return;

        var per = 0f;
        
        if(health.DamagepopupMinimumHealth > 0)
        {
            // Scales the popup threshold to current maximum health and reports how much of it is
            // left. Example: threshold 100, base 100, max 100, current 40 gives (100 - 60) / 100 *
            // 100 = 40. NextPhase sets all five health values to the same number, so this normally
            // equals current / max.
            per = ((float)health.DamagepopupMinimumHealth / (float)health.BaseHealth * health.MaximumHealth - (health.MaximumHealth - health.CurrentHealth)) / ((float)health.DamagepopupMinimumHealth/ (float)health.BaseHealth * health.MaximumHealth) * 100f;
        }
        else
        {
            // Without a popup threshold the figure is the plain percentage of maximum health left,
            // e.g. 30 of 120 gives 25.
            per = ((float)health.CurrentHealth / (float)health.MaximumHealth) * 100f;
        }
        
        Debug.Log("BOSS PERCENT: " + per.ToString());
        BossRushManager.Instance.KingDefeated(per);
    }

    protected override void Start()
    {
        base.Start();
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
        {
            // Mythic turns off item drops on hit, raises the damage the enemy deals and switches
            // the animator to its Mythic variants.
            GetComponent<DropItemOnHit>().enabled = false;
            PersistentSingleton<GameManager>.Instance.enemyDamageMultiplier = mythicDamageMultiplier;
            characterAnimator.SetBool("Mythic", true);
        }

        // The boss rush scene skips the saved intro and death states, so the fight always starts
        // fresh there.
        if (SceneManager.GetActiveScene().name.Equals("BossRushEmperor")) return;
        
        if (ESAsync.KeyExists("IntroEmperorDone"))
        {
            // Once the intro has been seen, the collider on the flowchart's parent is disabled so
            // the intro cannot start again, and the boss goes straight to idle.
            flowchart.transform.parent.GetComponent<BoxCollider2D>().enabled = false;
            characterAnimator.SetTrigger("startIdle");
        }

        // A saved kill shows the dead pose, except on Mythic, where the fight can always be
        // replayed.
        if (ESAsync.Load("EmperorDead", false) &&
            PersistentSingleton<GameManager>.Instance.BossDifficulty != BossDifficulty.Mythic)
        {
            AlreadyDead();
        }
    }

    private void OnDestroy()
    {
        if (KingVariables._health != null)
        {
            KingVariables._health.OnDeath -= KingDeath;
        }
        
        // Undoes the multiplier set in Start so it doesn't carry over into other scenes.
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
            PersistentSingleton<GameManager>.Instance.enemyDamageMultiplier = 1;
    }

    /// <summary>
    /// The order matters. NextPhase revives the boss when a non-final phase ends, so NextState only
    /// sees a dead boss in the last phase and only then picks Death. NextAttack needs the state
    /// that has just been chosen.
    /// </summary>
    private void Decide()
    {
        NextPhase();
        NextState();
        NextAttack();
        _firstLoop = false;
    }

    private void NextPhase()
    {
        if (_firstLoop)
        {
            // The first pass loads phase 0 and sets every health field to the difficulty value:
            // bossRushHealth on Mythic, otherwise easy, normal or hard.
            _currentPhase = phases[0];
            if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                health.InitialHealth = _currentPhase.bossRushHealth;
                health.MaximumHealth = _currentPhase.bossRushHealth;
                health.CurrentHealth = _currentPhase.bossRushHealth;
                
                health.BaseHealth = _currentPhase.bossRushHealth;
                health.DamagepopupMinimumHealth = _currentPhase.bossRushHealth;
            }
            else
            {
                switch (PersistentSingleton<GameManager>.Instance._difficulty)
                {
                    case Difficulty.Easy:
                        health.InitialHealth = _currentPhase.easyHealth;
                        health.MaximumHealth = _currentPhase.easyHealth;
                        health.CurrentHealth = _currentPhase.easyHealth;
                        health.BaseHealth = _currentPhase.easyHealth;
                        health.DamagepopupMinimumHealth = _currentPhase.easyHealth;
                        break;
                    case Difficulty.Normal:
                        health.InitialHealth = _currentPhase.normalHealth;
                        health.MaximumHealth = _currentPhase.normalHealth;
                        health.CurrentHealth = _currentPhase.normalHealth;
                        health.BaseHealth = _currentPhase.normalHealth;
                        health.DamagepopupMinimumHealth = _currentPhase.normalHealth;
                        break;
                    case Difficulty.Hard:
                        health.InitialHealth = _currentPhase.hardHealth;
                        health.MaximumHealth = _currentPhase.hardHealth;
                        health.CurrentHealth = _currentPhase.hardHealth;
                        health.BaseHealth = _currentPhase.hardHealth;
                        health.DamagepopupMinimumHealth = _currentPhase.hardHealth;
                        break;
                }
            }

            ResetAttacksCounter();
        }
        else if (!health.IsAlive && _currentPhaseIndex < phases.Length - 1)
        {
            // A dead boss with phases left moves to the next config, refills health from it,
            // revives and rebalances the attack counters. In the last phase nothing changes, so
            // health stays at zero and NextState picks Death.
            _currentPhase = phases[++_currentPhaseIndex];
            if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
            {
                health.InitialHealth = _currentPhase.bossRushHealth;
                health.MaximumHealth = _currentPhase.bossRushHealth;
                health.CurrentHealth = _currentPhase.bossRushHealth;

                health.BaseHealth = _currentPhase.bossRushHealth;
                health.DamagepopupMinimumHealth = _currentPhase.bossRushHealth;
            }
            else
            {
                switch (PersistentSingleton<GameManager>.Instance._difficulty)
                {
                    case Difficulty.Easy:
                        health.InitialHealth = _currentPhase.easyHealth;
                        health.MaximumHealth = _currentPhase.easyHealth;
                        health.CurrentHealth = _currentPhase.easyHealth;
                        
                        health.BaseHealth = _currentPhase.easyHealth;
                        health.DamagepopupMinimumHealth = _currentPhase.easyHealth;
                        break;
                    case Difficulty.Normal:
                        health.InitialHealth = _currentPhase.normalHealth;
                        health.MaximumHealth = _currentPhase.normalHealth;
                        health.CurrentHealth = _currentPhase.normalHealth;
                        
                        health.BaseHealth = _currentPhase.normalHealth;
                        health.DamagepopupMinimumHealth = _currentPhase.normalHealth;
                        break;
                    case Difficulty.Hard:
                        health.InitialHealth = _currentPhase.hardHealth;
                        health.MaximumHealth = _currentPhase.hardHealth;
                        health.CurrentHealth = _currentPhase.hardHealth;
                        
                        health.BaseHealth = _currentPhase.hardHealth;
                        health.DamagepopupMinimumHealth = _currentPhase.hardHealth;
                        break;
                }
            }
            health.Revive();
            ResetAttacksCounter();
        }
    }

    private void NextState()
    {
        if (_firstLoop)
        {
            // The first pass always spawns; NextAttack then returns without choosing an attack.
            _currentState = State.Spawn;
            return;
        }

        if (_currentState == State.Spawn)
        {
            // Once the spawn is done, the fight always opens in the sword state.
            _currentState = State.SwordAttacks;
            return;
        }

        if (!health.IsAlive && _currentPhaseIndex >= phases.Length - 1)
        {
            _currentState = State.Death;
            return;
        }

        // Phase index 2 never returns to the sword state. Sword handling there is left to
        // ChoseNextAttack's projectile checks.
        if (_currentPhaseIndex == 2)
        {
            _currentState = State.MeleeAttacks;
            return;
        }

        // Example: with minAttacksToSwitchToMelee = 3, the third sword pick brings the counter to
        // 3, and the next Decide switches to melee and resets it.
        if (_currentState == State.SwordAttacks && _switchStateCounter >= _currentPhase.minAttacksToSwitchToMelee)
        {
            _switchStateCounter = 0;
            _currentState = State.MeleeAttacks;
        }
        else if (_currentState == State.MeleeAttacks &&
                 _switchStateCounter >= _currentPhase.minAttacksToSwitchToSword)
        {
            _switchStateCounter = 0;
            _currentState = State.SwordAttacks;
        }
    }

    private void NextAttack()
    {
        // Spawn and Death run their own coroutines, so no attack is chosen for them.
        if (_currentState == State.Spawn || _currentState == State.Death) return;

        switch (_currentState)
        {
            case State.SwordAttacks:
                // Entering the sword state right after a melee attack first forces a recovery from
                // the MeleeToSword group. That pick doesn't count toward the switch counter.
                if ((_currentAttack & MeleeAttacks) != 0)
                    ChoseNextAttack(MeleeToSword);
                else
                {
                    ChoseNextAttack(SwordAttacks);
                    _switchStateCounter++;
                }

                break;
            case State.MeleeAttacks:
                // Entering melee right after a sword attack first forces a throw from the
                // SwordToMelee group, also without counting.
                if ((_currentAttack & SwordAttacks) != 0)
                    ChoseNextAttack(SwordToMelee);
                else
                {
                    ChoseNextAttack(MeleeAttacks);
                    _switchStateCounter++;
                }

                break;
        }
    }

    private void ChoseNextAttack(Attack attacksGroup)
    {
        // Forces a recovery (50/50 normal or attacking) when asked for the recovery group, when a
        // slash is wanted without the sword, or in phase index 2 once the thrown projectile is
        // gone.
        if ((attacksGroup & MeleeToSword) != 0 || (!_haveSword && (attacksGroup & Attack.SwordSlash) != 0) ||
            (_currentPhaseIndex == 2 && !_haveSword && _sword == null))
        {
            _currentAttack = Random.value < 0.5f ? Attack.SwordRecoverNormal : Attack.SwordRecoverAttack;
            _haveSword = true;
        }
        else if ((attacksGroup & SwordToMelee) != 0 ||
                 (_haveSword && (attacksGroup & MeleeAttacks) != 0) || (_currentPhaseIndex == 2 && _haveSword && _sword == null))
        {
            // Forces a throw when asked for the throw group, when a melee attack is wanted while
            // still holding the sword, or in phase index 2 while holding the sword with no
            // projectile out. Phases before index 2 nail the sword to a wall; later ones throw a
            // projectile.
            _currentAttack = _currentPhaseIndex < 2 ? Attack.SwordThrowWall : Attack.SwordThrowProjectile;
            _haveSword = false;
        }
        else
        {
            // The group must have at least one enabled attack in the counter, because Min on an
            // empty sequence throws.
            var minCounter = _attacksCounter.Where(p => (p.Key & attacksGroup) != 0).Min(p => p.Value);
            // Candidates are the group's attacks at the lowest count, excluding the previous
            // attack. Example: Slash=2, Vertical=1 gives only Vertical; Slash=1, Vertical=1 after
            // Slash also gives Vertical.
            var possibleAttacks = _attacksCounter.Where(p => p.Key != _currentAttack && (p.Key & attacksGroup) != 0 && !(p.Value > minCounter)).Select(pair => pair.Key).ToArray();
            // If the only candidate was the previous attack, nothing changes and the same attack
            // runs again.
            if (possibleAttacks.Length <= 0)
                return;
            var chosenAttack = possibleAttacks[Random.Range(0, possibleAttacks.Length)];
            _attacksCounter[chosenAttack]++;
            _currentAttack = chosenAttack;
        }
    }

    private void ResetAttacksCounter()
    {
        // New phases start every enabled attack at the lowest existing count, so carried-over
        // attacks aren't favoured over new ones. With no entries yet the level is 0.
        var minCounter = _attacksCounter.Count > 0 ? _attacksCounter.Min(pair => pair.Value) : 0;
        // Example: counts Slash=3, Vertical=2 and a next phase enabling Slash, Vertical and
        // HorizontalFinger leave all three at 2.
        foreach (Attack a in Enum.GetValues(typeof(Attack)))
        {
            // Throws and recoveries are transition attacks chosen directly by ChoseNextAttack, so
            // they never get a counter.
            if ((a & (Attack.SwordThrowWall | Attack.SwordThrowProjectile |
                      Attack.SwordRecoverNormal | Attack.SwordRecoverAttack)) != 0) continue;
            
            // An attack not enabled in this phase is removed, so ChoseNextAttack can no longer
            // pick it.
            if ((a & _currentPhase.enabledAttacks) != 0)
                _attacksCounter[a] = minCounter;
            else if (_attacksCounter.ContainsKey(a))
                _attacksCounter.Remove(a);
        }
    }

    /// <summary>
    /// The fight's main driver, started by the StartBoss methods. Each attack coroutine is awaited
    /// in full before the next Decide, so at most one attack runs at a time apart from the waves it
    /// spawns.
    /// </summary>
    private IEnumerator Loop()
    {
        do
        {
            Decide();
            switch (_currentState)
            {
                case State.Spawn:
                    yield return Spawn();
                    break;
                case State.SwordAttacks:
                case State.MeleeAttacks:
                    switch (_currentAttack)
                    {
                        case Attack.SwordSlash:
                            yield return SwordSlash();
                            break;
                        case Attack.SwordVerticalAttack:
                            yield return SwordVerticalAttack();
                            break;
                        case Attack.SwordThrowWall:
                            // On Mythic, half of the wall throws become flying projectile throws,
                            // which set _swordFlying.
                            if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic && Random.value > 0.5f)
                                yield return SwordThrowProjectileMythic();
                            else
                                yield return SwordThrowWall();
                            break;
                        case Attack.SwordThrowProjectile:
                            yield return SwordThrowProjectile();
                            break;
                        case Attack.SwordRecoverNormal:
                            // On Mythic, a flying sword is retrieved where it is; otherwise Mythic
                            // always uses the attacking recovery, so the normal recovery only runs
                            // on other difficulties.
                            if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic && _swordFlying)
                            {
                                _swordFlying = false;
                                yield return RetrieveSword();
                            }
                            else if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
                                yield return SwordRecoverAttack();
                            else
                                yield return SwordRecoverNormal();
                            break;
                        case Attack.SwordRecoverAttack:
                            if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic && _swordFlying)
                            {
                                _swordFlying = false;
                                yield return RetrieveSword();
                            }
                            else
                                yield return SwordRecoverAttack();
                            break;
                        case Attack.MeleeVerticalFinger:
                            // On Mythic, each melee attack has a 25% chance to be replaced by the
                            // finger projectile fan.
                            if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic && Random.value < 0.25f)
                                yield return MeleeFingerProjectiles();
                            else
                                yield return MeleeVerticalFinger();
                            break;
                        case Attack.MeleeHorizontalFinger:
                            if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic && Random.value < 0.25f)
                                yield return MeleeFingerProjectiles();
                            else
                                yield return MeleeHorizontalFinger();
                            break;
                        case Attack.MeleeVerticalKick:
                            if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic && Random.value < 0.25f)
                                yield return MeleeFingerProjectiles();
                            else
                                yield return MeleeVerticalKick();
                            break;
                        case Attack.MeleeHorizontalKick:
                            if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic && Random.value < 0.25f)
                                yield return MeleeFingerProjectiles();
                            else
                                yield return MeleeHorizontalKick();
                            break;
                        default:
                            yield return null;
                            break;
                    }

                    break;
                case State.Death:
                    yield return Death();
                    break;
                default:
                    yield return null;
                    break;
            }

            // Short pause between actions. The do-while still runs Death in full before the loop
            // condition ends the loop.
            yield return new WaitForSeconds(0.05f);
        } while (isActiveAndEnabled && _currentState != State.Death);
    }

    private IEnumerator Spawn()
    {
        characterAnimator.SetBool(AnimatorBattle, true);
        LevelManager.Instance.ReloadLevelOnPlayerDeath = true;
        LevelManager.Instance.DarkPortalAllowed = false;
        PersistentSingleton<GameManager>.Instance.StorePointsOfEntry(SceneManager.GetActiveScene().name, 0,
            Character.FacingDirections.Right);

        if (!_skipIntro)
        {
            characterAnimator.SetInteger(AnimatorStatus, -1);
            // Two waits, 12 s in total, cover the transformation before the flowchart block runs.
            yield return new WaitForSeconds(10.5f);
            yield return new WaitForSeconds(1.5f);
            flowchart.ExecuteBlock("AfterTransformation");
            CloseDoors();
            // Blocks until ContinueIntro is called, so the fight does not begin until the
            // "AfterTransformation" block finishes.
            yield return new WaitUntil(() => _continueIntro);
        }
        else
        {
            CloseDoors();
            // With the intro skipped, the king is frozen for 3.2 s. Boss rush skips the flowchart
            // dialogue as well.
            FreezeKingScript.FreezeKingStatic();
            yield return new WaitForSeconds(3.2f);
            if (!_skipIntroBossRush)
            {
                flowchart.ExecuteBlock("AfterTransformation");
                yield return new WaitUntil(() => _continueIntro);
            }
        }
        
        // Starts the feedback linked to the no-hit achievement only once the intro is over and the
        // fight begins.
        FBNoHitAchievementStart.Play(true);
        
        characterAnimator.SetInteger(AnimatorStatus, 0);
        yield return new WaitForSeconds(0.208f);
    }

    private IEnumerator SwordSlash()
    {
        var config = _currentPhase.swordSlashConfig;

        // Random.Range on floats includes both ends. Example: x=2, y=4 rounds to 2, 3 or 4
        // slashes, with the end values half as likely as 3.
        var slashesAmount = Mathf.RoundToInt(Random.Range(config.slashesAmount.x, config.slashesAmount.y));
        characterAnimator.SetInteger(AnimatorStatus, 4);
        var slashes = new[] { 0, 1, 2 };
        var lastSlash = -1;
        // The integer Random.Range excludes 4, so the index is 1 to 3. When the boss slashes no
        // more times than that, no hard slash occurs.
        var hardSlashIndex = Random.Range(1, 4);
        for (var i = 0; i < slashesAmount; i++)
        {
            // A longer wait can be set before the first slash; later slashes use the shorter gap.
            yield return new WaitForSeconds(i == 0 ? config.timeBeforeFirstSlash : config.timeBetweenSlashes);
            // Each slash teleports the boss beside the king on a random side, within the config
            // bounds.
            transform.position = GetHorizontalBossPosition(Random.value < 0.5f, config.minPossiblePosition.position,
                config.maxPossiblePosition.position, config.distanceFromKing);
            FacePlayer();
            config.clueFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(config.clueDuration);
            
            //Never same slash 2x
            var chosenSlash = slashes.Where(s => s != lastSlash).RandomElement();
            // Stores the random pick before the Mythic override below, so the slash after a hard
            // slash still avoids this pick.
            lastSlash = chosenSlash;
            
            var attackTime = 0f;
            var disappearTime = 0f;
            var endTime = 0f;

            //If mythic, force hard slash on the 2nd, 3rd or 4th slash except phase 2
            if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic && i == hardSlashIndex && _currentPhaseIndex != 1)
            {
                // Case 3 is the hard slash, which is never picked at random because it isn't in
                // the slashes array.
                chosenSlash = 3;
            }
            
            switch (chosenSlash)
            {
                case 0:
                    characterAnimator.SetTrigger(AnimatorSlash1);
                    attackTime = 0.458f;
                    disappearTime = 0.209f;
                    endTime = 0.208f;
                    config.appearFeedbacks0?.PlayFeedbacks();
                    // The hit feedback is delayed to land at attackTime, in step with the
                    // animation, while the coroutine keeps waiting.
                    DOVirtual.DelayedCall(attackTime, () => config.slashFeedbacks?.PlayFeedbacks());
                    break;
                case 1:
                    characterAnimator.SetTrigger(AnimatorSlash2);
                    attackTime = 0.292f;
                    disappearTime = 0.208f;
                    endTime = 0.167f;
                    config.appearFeedbacks1?.PlayFeedbacks();
                    DOVirtual.DelayedCall(attackTime, () => config.slashFeedbacks?.PlayFeedbacks());
                    break;
                case 2:
                    characterAnimator.SetTrigger(AnimatorSlash3);
                    attackTime = 0.208f;
                    disappearTime = 0.167f;
                    endTime = 0.208f;
                    config.appearFeedbacks2?.PlayFeedbacks();
                    DOVirtual.DelayedCall(attackTime, () => config.slashFeedbacks?.PlayFeedbacks());
                    break;
                case 3:
                    attackTime = 0.4f;
                    disappearTime = 0.3f;
                    endTime = 0.5f;
                    config.appearFeedbacks3?.PlayFeedbacks();
                    // The hard slash plays its appear feedback 0.22 s before its animation trigger
                    // and plays no slashFeedbacks.
                    yield return new WaitForSeconds(0.22f);
                    characterAnimator.SetTrigger(AnimatorHardSlash);
                    break;
            }

            // The wave spawns at the moment of the hit. It runs in its own coroutine so the slash
            // timing doesn't wait for it.
            yield return new WaitForSeconds(attackTime);
            if (config.enableSlashWave)
            {
                StartCoroutine(InstantiateSlashWave(config));
            }

            yield return new WaitForSeconds(disappearTime);
            config.disappearFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(endTime);
        }

        characterAnimator.SetInteger(AnimatorStatus, 0);
    }

    private IEnumerator InstantiateSlashWave(SwordSlashConfig config)
    {
        var waveInstantiatePosition = config.waveInstantiatePoint.position;
        // With _faceToRight set (by FaceLeft), the wave is turned 180° and travels toward negative
        // x; otherwise it travels toward positive x.
        var waveRotation = _faceToRight ? Quaternion.AngleAxis(180, Vector3.forward) : Quaternion.identity;
        var wave = Instantiate(config.slashWavePrefab, waveInstantiatePosition, waveRotation);
        // Travel distance is speed * timeAlive. Example: speed 20 and 0.5 s give 10 units from the
        // spawn point.
        var destinationX = config.waveInstantiatePoint.position.x + (_faceToRight ? -1 : 1) * config.slashWaveSpeed * config.slashWaveTimeAlive;
        // After the destroy trigger, the wave keeps moving another 0.34 s worth of distance (6.8
        // units at speed 20) while its destroy animation plays.
        var endDestinationX = destinationX + (_faceToRight ? -1 : 1) * config.slashWaveSpeed * 0.34f;
        // SetSpeedBased makes DOTween read the duration argument as units per second, so
        // slashWaveSpeed is a speed here.
        var tween = wave.transform.DOMoveX(destinationX, config.slashWaveSpeed).SetEase(Ease.Linear).SetSpeedBased(true);
        yield return tween.WaitForCompletion();
        wave.SetTrigger(AnimatorSlashDestroy);
        tween = wave.transform.DOMoveX(endDestinationX, config.slashWaveSpeed).SetEase(Ease.Linear).SetSpeedBased(true);
        yield return tween.WaitForCompletion();
        // Waits 1 s after stopping before removing the object, giving the destroy animation time
        // to finish.
        yield return new WaitForSeconds(1f);
        Destroy(wave.gameObject);
    }
    
    private IEnumerator SwordVerticalAttack()
    {
        var config = _currentPhase.swordVerticalAttackConfig;
        yield return new WaitForSeconds(config.timeBeforeAppear);
        transform.localPosition = new Vector3(0f, 5f, 0f);
        FacePlayer();
        config.clueFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(config.clueDuration);
        characterAnimator.SetInteger(AnimatorStatus, 3);
        config.appearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1f);
        config.swordStartMoveFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.25f);
        config.swordImpactWallFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1f);
        config.bossGetSwordFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.916f);
        config.bossAttackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.167f);
        config.swordImpactFloorFeedbacks?.PlayFeedbacks();
        // Mythic shortens the recovery after the floor impact from 1.761 s to 0.8 s, plus the
        // configured delay.
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
            yield return new WaitForSeconds(.8f + config.timeBeforeDisappear);
        else
            yield return new WaitForSeconds(1.761f + config.timeBeforeDisappear);

        characterAnimator.SetInteger(AnimatorStatus, 0);
        config.disappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.667f);
    }

    private IEnumerator SwordThrowWall()
    {
        var config = _currentPhase.swordTrowWallConfig;
        yield return new WaitForSeconds(config.timeBeforeAppear);
        transform.localPosition = new Vector3(0f, 5f, 0f);
        FacePlayer();
        config.clueFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(config.clueDuration);
        // The sword lands in the wall opposite to the one the recoveries face away from; this flag
        // passes that side to SwordRecoverNormal and SwordRecoverAttack.
        _swordInLeftWall = !_faceToRight;
        // Mirrors the sword that stays nailed to the wall so it matches the side the projectile
        // hits.
        config.nailedSword.localScale = _swordInLeftWall ? new Vector3(-1f, 1f, 1f) : new Vector3(1f, 1f, 1f);
        characterAnimator.SetTrigger(AnimatorThrowSword);
        config.appearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1.083f);
        var sword = Instantiate(config.swordProjectilePrefab, config.swordOrigin.position, Quaternion.identity);
        // The flying sword is mirrored the other way from the nailed one.
        sword.transform.localScale = _swordInLeftWall ? new Vector3(1f, 1f, 1f) : new Vector3(-1f, 1f, 1f);
        var wallPosition = _faceToRight ? config.rightSwordDestination : config.leftSwordDestination;
        // When the tween ends, the flying sword is removed and the nailed sword is shown through
        // the SwordNailed animator bool until a recovery clears it.
        sword.transform.DOMove(wallPosition.position, config.swordMoveSpeed).SetSpeedBased(true).SetEase(config.swordMoveEase).OnComplete(
            () =>
            {
                Destroy(sword);
                characterAnimator.SetBool(AnimatorSwordNailed, true);
                config.swordImpactWallFeedbacks?.PlayFeedbacks();
            });
        config.swordStartMoveFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.25f);
        config.disappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.25f);
    }

    private IEnumerator SwordThrowProjectile()
    {
        var config = _currentPhase.swordThrowProjectileConfig;
        yield return new WaitForSeconds(config.timeBeforeAppear);
        transform.localPosition = new Vector3(0f, 5f, 0f);
        FacePlayer();
        config.clueFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(config.clueDuration);
        characterAnimator.SetTrigger(AnimatorThrowSword);
        config.appearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1.083f);
        // Kept in _sword so that, in phase index 2, ChoseNextAttack waits for this projectile to
        // be destroyed before recovering.
        _sword = Instantiate(config.swordProjectilePrefab, config.swordOrigin.position, Quaternion.identity);
        var wallPosition = _faceToRight ? config.rightSwordDestination : config.leftSwordDestination;
        // The projectile moves by itself toward the chosen wall point; no tween is used.
        _sword.MoveDirection = (wallPosition.position - config.swordOrigin.position).normalized;
        config.swordStartMoveFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.25f);
        config.disappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.25f);
    }

    private IEnumerator SwordThrowProjectileMythic()
    {
        // Set before the throw so that whichever recovery comes next in Loop on Mythic becomes
        // RetrieveSword.
        _swordFlying = true;
        var config = _currentPhase.swordThrowProjectileConfig;
        yield return new WaitForSeconds(config.timeBeforeAppear);
        transform.localPosition = new Vector3(0f, 5f, 0f);
        FacePlayer();
        config.clueFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(config.clueDuration);
        characterAnimator.SetTrigger(AnimatorThrowSword);
        config.appearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(1.083f);
        _sword = Instantiate(config.swordProjectilePrefab, config.swordOrigin.position, Quaternion.identity);
        var wallPosition = _faceToRight ? config.rightSwordDestination : config.leftSwordDestination;
        _sword.MoveDirection = (wallPosition.position - config.swordOrigin.position).normalized;
        config.swordStartMoveFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.25f);
        config.disappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.25f);
    }

    private IEnumerator RetrieveSword()
    {
        var config = _currentPhase.recoverFlyingSwordConfig;
        yield return new WaitForSeconds(config.timeBeforeRecoverSword);
        // Needs _sword to still exist: the boss teleports onto the flying sword before destroying
        // it.
        transform.position = _sword.transform.position;
        // Single frames are left between teleport, facing and destroying, so each change takes
        // effect before the next.
        yield return null;
        FacePlayer();
        config.swordRetrieveFeedbacks.Play(true);
        yield return null;
        Destroy(_sword.gameObject);
        characterAnimator.SetInteger(AnimatorStatus,6); 
        config.appearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(2f);
        config.disappearFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 0);
        yield return new WaitForSeconds(0.5f);
    }
    
    private IEnumerator MeleeFingerProjectiles()
    {
        var config = _currentPhase.meleeFingerProjectiles;
        yield return new WaitForSeconds(config.timeBeforeAppear);
        // Appears 25 units beside the king, a fixed distance unlike the other melee attacks.
        transform.position = GetHorizontalBossPosition(Random.value < 0.5, config.minPossiblePosition.position,
            config.maxPossiblePosition.position, 25f);
        FacePlayer();
        characterAnimator.SetTrigger(AnimatorHorizontalFinger);
        yield return new WaitForSeconds(0.33f);
        // Fans five homing fingers 36° apart. Toward a king on the right, the angles are -90, -54,
        // -18, 18 and 54°; toward the left, 90 to 234°. Both start at the vertical.
        for (var i = 0; i < 5; i++)
        {
            var finger = Instantiate(config.projectilesFinger, config.instantiatePoint.position, Quaternion.identity);
            finger.Target = KingVariables._theKing.transform;
            
            if (KingVariables._theKing.transform.position.x > finger.transform.position.x)
                finger.MoveDirection = Quaternion.AngleAxis(-90 + i * 36, Vector3.forward) * Vector3.right;
            else
                finger.MoveDirection = Quaternion.AngleAxis(90 + i * 36, Vector3.forward) * Vector3.right;
        }

        yield return new WaitForSeconds(1f);
    }
    
    private IEnumerator SwordRecoverNormal()
    {
        var config = _currentPhase.swordRecoverNormalConfig;
        // The recovery always happens from the centre spot, and the boss's facing follows the wall
        // the sword was nailed to.
        transform.localPosition = new Vector3(0f, 5f, 0f);
        if (_swordInLeftWall)
            FaceRight();
        else
            FaceLeft();
        yield return new WaitForSeconds(config.timeBeforeAppear);
        config.clueFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(config.clueDuration);
        characterAnimator.SetInteger(AnimatorStatus, 1);
        config.appearFeedbacks?.PlayFeedbacks();
        // The extra 0.333 s lets the appear animation play before the nailed sword starts to move.
        yield return new WaitForSeconds(0.333f + config.timeBeforeSwordMove);
        var initialSwordPosition = config.swordNailed.position;
        var initialSwordLocalPosition = config.swordNailed.localPosition;
        var initialSwordRotation = config.swordNailed.localRotation;
        var finalSwordRotation = Quaternion.AngleAxis(90, Vector3.forward);
        // Moves the nailed sword at a constant speed to the boss while turning it toward 90°.
        var tween = config.swordNailed.DOMove(config.swordDestination.position, config.swordMoveSpeed).SetSpeedBased(true).SetEase(config.swordMoveEase)
            .OnUpdate(() =>
            {
                // Rotation follows horizontal progress. Example: start x=-10, destination x=0 and
                // current x=-5 give 0.5, which is half the turn.
                float lerpValue = Mathf.InverseLerp(initialSwordPosition.x, config.swordDestination.position.x,
                    config.swordNailed.position.x);
                config.swordNailed.localRotation = Quaternion.Lerp(initialSwordRotation, finalSwordRotation, lerpValue);
            });
        config.swordStartMoveFeedbacks?.PlayFeedbacks();
        yield return tween.WaitForCompletion();
        characterAnimator.SetInteger(AnimatorStatus, 0);
        characterAnimator.SetBool(AnimatorSwordNailed, false);
        config.bossGetSwordFeedbacks?.PlayFeedbacks();
        yield return null;
        // Resets the nailed sword one frame after hiding it, so the next wall throw starts from
        // the original pose.
        config.swordNailed.localPosition = initialSwordLocalPosition;
        config.swordNailed.localRotation = initialSwordRotation;
        yield return new WaitForSeconds(0.083f);
        config.disappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.25f);
    }

    private IEnumerator SwordRecoverAttack()
    {
        var config = _currentPhase.swordRecoverAttackConfig;
        transform.localPosition = new Vector3(0f, 5f, 0f);
        
        if (_swordInLeftWall)
            FaceRight();
        else
            FaceLeft();
        yield return new WaitForSeconds(config.timeBeforeAppear);
        config.clueFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(config.clueDuration);
        characterAnimator.SetInteger(AnimatorStatus, 2);
        config.appearFeedbacks?.PlayFeedbacks();

        // On Mythic a full-screen warning appears for this slash and vanishes after it.
        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
            config.warningFullScreenAnimator.SetTrigger("Appear");
        
        yield return new WaitForSeconds(0.25f + config.timeBeforeSlash);
        characterAnimator.SetInteger(AnimatorStatus, 0);
        characterAnimator.SetBool(AnimatorSwordNailed, false);
        if (config.enableSlashWave)
        {
            // The wave is launched the same way as InstantiateSlashWave, using the recover-attack
            // config.
            StartCoroutine(Instantiate2HSlashWave(config));
        }
        config.slashFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.333f);
        config.disappearFeedbacks?.PlayFeedbacks();

        if (PersistentSingleton<GameManager>.Instance.BossDifficulty == BossDifficulty.Mythic)
            config.warningFullScreenAnimator.SetTrigger("Vanish");
        
        yield return new WaitForSeconds(0.5f);
    }

    private IEnumerator Instantiate2HSlashWave(SwordRecoverAttackConfig config)
    {
        var waveInstantiatePosition = config.waveInstantiatePoint.position;
        var waveRotation = _faceToRight ? Quaternion.AngleAxis(180, Vector3.forward) : Quaternion.identity;
        var wave = Instantiate(config.slashWavePrefab, waveInstantiatePosition, waveRotation);
        var destinationX = config.waveInstantiatePoint.position.x + (_faceToRight ? -1 : 1) * config.slashWaveSpeed * config.slashWaveTimeAlive;
        var endDestinationX = destinationX + (_faceToRight ? -1 : 1) * config.slashWaveSpeed * 0.34f;
        var tween = wave.transform.DOMoveX(destinationX, config.slashWaveSpeed).SetEase(Ease.Linear).SetSpeedBased(true);
        yield return tween.WaitForCompletion();
        wave.SetTrigger(AnimatorSlashDestroy);
        tween = wave.transform.DOMoveX(endDestinationX, config.slashWaveSpeed).SetEase(Ease.Linear).SetSpeedBased(true);
        yield return tween.WaitForCompletion();
        yield return new WaitForSeconds(1f);
        Destroy(wave.gameObject);
    }

    private IEnumerator MeleeVerticalFinger()
    {
        var config = _currentPhase.meleeVerticalFingerConfig;
        yield return new WaitForSeconds(config.timeBeforeAppear);
        transform.position = GetVerticalBossPosition(config.maxPossiblePosition.position.y, config.distanceFromKing);
        FacePlayer();
        config.clueFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(config.clueDuration);
        // The boss is turned upside down to strike downward from above the king. The last line
        // restores it.
        transform.rotation = Quaternion.AngleAxis(-180, Vector3.forward);
        characterAnimator.SetTrigger(AnimatorVerticalFinger);
        config.appearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.458f);
        Instantiate(config.impactWavePrefab, config.impactInstantiatePoint.position,
            Quaternion.AngleAxis(-90, Vector3.forward));
        config.attackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.055f);
        // Freezing the animator holds the attack pose for timeAfterAttack; speed 1 resumes it.
        characterAnimator.speed = 0;
        yield return new WaitForSeconds(config.timeAfterAttack);
        characterAnimator.speed = 1;
        yield return new WaitForSeconds(0.112f);
        config.disappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.125f);
        transform.rotation = Quaternion.identity;
    }

    private IEnumerator MeleeHorizontalFinger()
    {
        var config = _currentPhase.meleeHorizontalFingerConfig;
        yield return new WaitForSeconds(config.timeBeforeAppear);
        transform.position = GetHorizontalBossPosition(Random.value < 0.5, config.minPossiblePosition.position,
            config.maxPossiblePosition.position, config.distanceFromKing);
        FacePlayer();
        config.clueFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(config.clueDuration);
        characterAnimator.SetTrigger(AnimatorHorizontalFinger);
        config.appearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.458f);
        var fingerRotation = _faceToRight ? Quaternion.AngleAxis(180, Vector3.forward) : Quaternion.identity;
        Instantiate(config.impactWavePrefab, config.impactInstantiatePoint.position, fingerRotation);
        config.attackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.055f);
        characterAnimator.speed = 0;
        yield return new WaitForSeconds(config.timeAfterAttack);
        characterAnimator.speed = 1;
        yield return new WaitForSeconds(0.112f);
        config.disappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.125f);
    }

    private IEnumerator MeleeVerticalKick()
    {
        var config = _currentPhase.meleeVerticalKickConfig;
        yield return new WaitForSeconds(config.timeBeforeAppear);
        transform.position = GetVerticalBossPosition(config.maxPossiblePosition.position.y, config.distanceFromKing);
        FacePlayer();
        config.clueFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(config.clueDuration);
        characterAnimator.SetTrigger(AnimatorVerticalKick);
        config.appearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.541f);
        // The impact wave is turned -90° so it points downward, as in the vertical finger.
        Instantiate(config.impactWavePrefab, config.impactInstantiatePoint.position,
            Quaternion.AngleAxis(-90, Vector3.forward));
        config.attackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.055f);
        characterAnimator.speed = 0;
        yield return new WaitForSeconds(config.timeAfterAttack);
        characterAnimator.speed = 1;
        yield return new WaitForSeconds(0.925f);
        config.disappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.126f);
    }

    private IEnumerator MeleeHorizontalKick()
    {
        var config = _currentPhase.meleeHorizontalKickConfig;
        yield return new WaitForSeconds(config.timeBeforeAppear);
        transform.position = GetHorizontalBossPosition(Random.value < 0.5, config.minPossiblePosition.position,
            config.maxPossiblePosition.position, config.distanceFromKing);
        FacePlayer();
        config.clueFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(config.clueDuration);
        characterAnimator.SetTrigger(AnimatorHorizontalKick);
        config.appearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.55f);
        var fingerRotation = _faceToRight ? Quaternion.AngleAxis(180, Vector3.forward) : Quaternion.identity;
        Instantiate(config.impactWavePrefab, config.impactInstantiatePoint.position, fingerRotation);
        config.attackFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.05f);
        characterAnimator.speed = 0;
        yield return new WaitForSeconds(config.timeAfterAttack);
        characterAnimator.speed = 1;
        yield return new WaitForSeconds(0.925f);
        config.disappearFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(0.125f);
    }

    private IEnumerator Death()
    {
        // Dies at the centre spot and removes any flying projectile sword.
        transform.localPosition = new Vector3(0f, 5f, 0f);
        characterAnimator.SetBool(AnimatorBattle, false);
        characterAnimator.SetInteger(AnimatorStatus, 5);
        if (_sword != null)
        {
            _sword.DestroyObject();
        }

        yield return new WaitForSeconds(0.083f);
        // Faces opposite to FacePlayer: a boss to the right of the king uses FaceRight. The choice
        // is saved so AlreadyDead shows the same pose later.
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            FaceRight();
            ESAsync.Save("EmperorDeadFacingRight", true);
        }
        else
        {
            FaceLeft();
            ESAsync.Save("EmperorDeadFacingRight", false);
        }

        // In boss rush, the king is frozen and the defeat is reported right away, without waiting
        // for the death sequence.
        if (LevelManager.Instance.IsBossRushScene)
        {
            FreezeKingScript.FreezeKingStatic();
            BossRushManager.Instance.BossDefeated(5f);
        }
        
        // The king is moved to a fixed spot and frozen for the death cutscene.
        KingVariables._theKing.transform.position = deathKingPosition.position;
            FreezeKingScript.FreezeKingStatic();
        yield return new WaitForSeconds(2.917f);
        if (!LevelManager.Instance.IsBossRushScene)
        {
            flowchart.ExecuteBlock("Death");
            // Outside boss rush, the "Death" block must call ContinueDeath, or the doors never
            // open.
            yield return new WaitUntil(() => _continueDeath);
        }

        characterAnimator.SetInteger(AnimatorStatus, -10);
        characterAnimator.SetTrigger(AnimatorStartDead);

        // 13 s for the death animation, then the doors open; the king is freed 2 s later.
        yield return new WaitForSeconds(13f);
        OpenDoors();

        // Stop king freeze
        yield return new WaitForSeconds(2f);
        // Undoes the level settings made in Spawn, so player death and the dark portal act
        // normally again.
        FreezeKingScript.UnFreezeKingStatic();
        LevelManager.Instance.ReloadLevelOnPlayerDeath = false;
        LevelManager.Instance.DarkPortalAllowed = true;
    }

    private Vector3 GetHorizontalBossPosition(bool leftSide, Vector3 minPosition, Vector3 maxPosition,
        float distanceFromKing)
    {
        // Places the boss distanceFromKing to the left or right of the king, at the king's height.
        var bossPosition = leftSide
            ? KingVariables._theKing.transform.position - new Vector3(distanceFromKing, 0f)
            : KingVariables._theKing.transform.position + new Vector3(distanceFromKing, 0f);

        // Right to Left
        if (leftSide && bossPosition.x < maxPosition.x)
            bossPosition = KingVariables._theKing.transform.position + new Vector3(distanceFromKing, 0f);

        // Left to Right
        else if (!leftSide && bossPosition.x > minPosition.x)
            bossPosition = KingVariables._theKing.transform.position - new Vector3(distanceFromKing, 0f);

        // Only the chosen or flipped side is used; it isn't checked again. Example: king at x=0,
        // distance 8, left side gives -8; with maxPosition.x = -5, -8 < -5 flips it to 8. Height
        // is then clamped to the min and max y.
        if (bossPosition.y < minPosition.y)
            bossPosition.y = minPosition.y;
        else if (bossPosition.y > maxPosition.y)
            bossPosition.y = maxPosition.y;

        return bossPosition;
    }

    private Vector3 GetVerticalBossPosition(float maxYPosition, float distanceFromKing)
    {
        // Above the king by distanceFromKing, capped at maxYPosition; x always matches the king.
        var bossPosition = KingVariables._theKing.transform.position + new Vector3(0f, distanceFromKing);

        if (bossPosition.y > maxYPosition)
            bossPosition.y = maxYPosition;

        return bossPosition;
    }

    private void FacePlayer()
    {
        if (transform.position.x < KingVariables._theKing.transform.position.x)
            FaceRight();
        else
            FaceLeft();
    }

    private void FaceRight()
    {
        var scale = transform.localScale;
        // A negative x scale is used for this direction. Abs keeps the scale's size, so repeated
        // calls don't flip it back.
        scale.x = -Mathf.Abs(scale.x);
        transform.localScale = scale;
        scale = talismanParticles.localScale;
        scale.x = -Mathf.Abs(scale.x);
        talismanParticles.localScale = scale;
        // FaceRight clears _faceToRight and FaceLeft sets it. Waves and throws read the flag:
        // false sends them toward positive x.
        _faceToRight = false;
    }

    private void FaceLeft()
    {
        var scale = transform.localScale;
        scale.x = Mathf.Abs(scale.x);
        transform.localScale = scale;
        scale = talismanParticles.localScale;
        scale.x = Mathf.Abs(scale.x);
        talismanParticles.localScale = scale;
        _faceToRight = true;
    }

    public void StartBoss()
    {
        // Each call starts another Loop coroutine on this object.
        StartCoroutine(Loop());
    }

    public void StartBossSkipIntro()
    {
        _skipIntro = true;
        // Skipping the intro makes Spawn close the doors and freeze the king for 3.2 s instead of
        // playing the transformation.
        StartCoroutine(Loop());
    }

    public void StartBossSkipBossRush()
    {
        _skipIntro = true;
        // Also skips the "AfterTransformation" dialogue, so no ContinueIntro call is needed.
        _skipIntroBossRush = true;
        StartCoroutine(Loop());
    }

    public void ContinueIntro()
    {
        // Releases the WaitUntil in Spawn. The flag is never reset.
        _continueIntro = true;
    }

    public void ContinueDeath()
    {
        // Releases the WaitUntil in Death. The flag is never reset.
        _continueDeath = true;
    }

    public void OpenDoors()
    {
        characterAnimator.SetBool(AnimatorDoorsOpen, true);
    }

    public void CloseDoors()
    {
        characterAnimator.SetBool(AnimatorDoorsOpen, false);
    }

    public void AlreadyTalked()
    {
        characterAnimator.SetTrigger(AnimatorStartIdle);
        // Makes the next StartBoss take the short intro path in Spawn.
        _skipIntro = true;
    }

    public void AlreadyDead()
    {
        transform.localPosition = new Vector3(0f, 5f, 0f);

        // Uses the facing saved by Death. With no saved value it defaults to FaceRight.
        if (ESAsync.Load("EmperorDeadFacingRight", true))
            FaceRight();
        else
            FaceLeft();

        characterAnimator.SetBool(AnimatorDead, true);
    }

    /// <summary>
    /// Values are distinct bits. Only single states are assigned, compared with ==.
    /// </summary>
    [Flags]
    public enum State
    {
        Spawn = 1 << 0,
        SwordAttacks = 1 << 1,
        MeleeAttacks = 1 << 2,
        Death = 1 << 3
    }
    
    /// <summary>
    /// Distinct bits let groups of attacks be combined into masks and tested with &amp;, both here
    /// and against each phase's enabledAttacks.
    /// </summary>
    [Flags]
    public enum Attack
    {
        SwordSlash = 1 << 0,
        SwordVerticalAttack = 1 << 1,
        SwordThrowWall = 1 << 2,
        SwordThrowProjectile = 1 << 3,
        SwordRecoverNormal = 1 << 4,
        SwordRecoverAttack = 1 << 5,

        MeleeVerticalFinger = 1 << 6,
        MeleeHorizontalFinger = 1 << 7,
        MeleeVerticalKick = 1 << 8,
        MeleeHorizontalKick = 1 << 9
    }

    /// <summary>
    /// The sword-state attacks chosen by counter. Throws and recoveries are left out because they
    /// are transitions.
    /// </summary>
    private const Attack SwordAttacks = Attack.SwordSlash | Attack.SwordVerticalAttack;
    private const Attack MeleeAttacks = Attack.MeleeVerticalFinger | Attack.MeleeHorizontalFinger | Attack.MeleeVerticalKick | Attack.MeleeHorizontalKick;
    /// <summary>
    /// Throws end the sword state and recoveries end the melee state. NextAttack passes these
    /// groups to ChoseNextAttack, whose first checks turn them into forced picks.
    /// </summary>
    private const Attack SwordToMelee = Attack.SwordThrowWall | Attack.SwordThrowProjectile;
    private const Attack MeleeToSword = Attack.SwordRecoverNormal | Attack.SwordRecoverAttack;
}
