/*
 * Runs a flying enemy that has a real body and a fake body, each with its own Health. Hits on
 * either body only set flags through the health events. LateUpdate resolves those flags once per
 * frame, passing damage to this enemy's own health only when the real body is judged hit, and then
 * starts a spin (HitCoroutine) followed by one counterattack (AttackImmediate). Action starts the
 * Attack loop, which keeps a fly safe zone active and fires homing projectiles from alternating
 * shoot points while the player stays in range. The flags _working, _spinning and _attackInstant
 * decide which of these coroutines may start, and ResetIgnis clears them after the King's total
 * death.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AbyssIgnisEnemyController : IController
{
    /// <summary>
    /// Animator parameter hashes: Shift is the spin played after a hit, and TrueAttack and
    /// FalseAttack fire from the real and fake shoot points.
    /// </summary>
    private static readonly int AnimatorShift = Animator.StringToHash("Shift");
    private static readonly int AnimatorTrueAttack = Animator.StringToHash("TrueAttack");
    private static readonly int AnimatorFalseAttack = Animator.StringToHash("FalseAttack");

    [Header("Settings")] [SerializeField] private float attackCooldown;
    [SerializeField] private float timeBeforeProjectileChaseTarget;

    [Header("Prefabs")] [SerializeField] private AbyssIgnisProjectileController projectilePrefab;

    [Header("References")] [SerializeField]
    private Transform realRoot;

    [SerializeField] private Transform realShootPoint;
    [SerializeField] private Collider2D realCollider;
    [SerializeField] private Health realHealth;

    [SerializeField] private Transform fakeRoot;
    [SerializeField] private Transform fakeShootPoint;
    [SerializeField] private Collider2D fakeCollider;
    [SerializeField] private Health fakeHealth;

    /// <summary>
    /// Config for the FlySafeZone that Start builds around the King's transform; OnValidate also
    /// builds one so gizmos can draw in the editor.
    /// </summary>
    [SerializeField] private FlySafeZoneConfig safeZoneConfig = new();
    private CharacterSoulContainer _characterSoulContainer;
    private FlySafeZone _flySafeZone;

    /// <summary>
    /// _working is true while Attack or AttackImmediate runs, _spinning during HitCoroutine, and
    /// _attackInstant during AttackImmediate; together they decide whether Action or a hit may
    /// start new coroutines.
    /// </summary>
    private bool _working;
    private bool _spinning;
    private bool _attackInstant;

    // Hit On Real
    private float _defaultFlySpeed;
    /// <summary>
    /// Set by the hit handlers, then read and cleared by LateUpdate; the _real* fields hold the
    /// latest real-body hit, so a later hit in the same frame overwrites an earlier one.
    /// </summary>
    private bool _realWasHit;
    private bool _fakeWasHit;
    private GameObject _realInstigator;
    private DamageOnTouch _realDamageOnTouch;
    private int _realDamage;
    private float _realFlickDuration;
    private float _realInvincibilityDuration;

    [Header("Feedbacks")] [SerializeField] private MMFeedbacks patrolFeedbacks;
    [SerializeField] private MMFeedbacks startFlySafeZoneFeedbacks;
    [SerializeField] private MMFeedbacks stopFlySafeZoneFeedbacks;
    [SerializeField] private MMFeedbacks realShootFeedbacks;
    [SerializeField] private MMFeedbacks fakeShootFeedbacks;
    [SerializeField] private MMFeedbacks commonDamageFeedbacks;
    [SerializeField] private MMFeedbacks fakeDamageFeedbacks;

    /// <summary>
    /// Builds a new list on every get; OnEnemyDeath walks it to stop each feedback and skips null
    /// entries.
    /// </summary>
    public List<MMFeedbacks> AbyssIgnisFeedbacks
    {
        get
        {
            List<MMFeedbacks> feedbacks = new List<MMFeedbacks>();
            feedbacks.Add(patrolFeedbacks);
            feedbacks.Add(startFlySafeZoneFeedbacks);
            feedbacks.Add(stopFlySafeZoneFeedbacks);
            feedbacks.Add(realShootFeedbacks);
            feedbacks.Add(fakeShootFeedbacks);
            feedbacks.Add(commonDamageFeedbacks);
            return feedbacks;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Looks for the soul container in children, including inactive ones, and then in parents;
        // if none is found, projectiles get no CharacterSoulContainerExtension.
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
    }

    protected override void Start()
    {
        base.Start();
        // Hits on the two bodies only set flags here; damage to this enemy's own health is applied
        // later in LateUpdate.
        realHealth.OnHitZeroDamage += OnRealHit;
        fakeHealth.OnHitZeroDamage += OnFakeHit;
        _flySafeZone = new FlySafeZone(this, safeZoneConfig, KingVariables._theKing.transform);
        _defaultFlySpeed = characterFly.FlySpeed;
        patrolFeedbacks?.PlayFeedbacks();
    }

    private void LateUpdate()
    {
        if (_realWasHit)
        {
            bool hitOnTrue;
            if (!_fakeWasHit)
            {
                hitOnTrue = true;
            }
            else
            {
                // When both bodies were hit in one frame, the body whose collider's closest point
                // lies nearer the King wins. For example, distances of 1.2 (real) and 0.8 (fake)
                // count as a fake hit, and a tie also counts as fake because the comparison is
                // strict.
                hitOnTrue = Vector2.Distance(realCollider.ClosestPoint(KingVariables._theKing.transform.position),
                    KingVariables._theKing.transform.position) <
                            Vector2.Distance(fakeCollider.ClosestPoint(KingVariables._theKing.transform.position),
                                KingVariables._theKing.transform.position);
            }

            if (hitOnTrue)
            {
                // Invulnerable is lifted only for this Damage call and set back to true right
                // after, so the main health takes damage through this path using the damage,
                // instigator and durations stored by OnRealHit.
                health.Invulnerable = false;
                if (GameManager.Instance.haveDamageNumbers)
                {
                    // A damage popup appears at the real collider only if damage numbers are on,
                    // the instigator carried a DamageOnTouch with a popup prefab, and the health
                    // is not temporarily invulnerable.
                    if (_realDamageOnTouch != null && _realDamageOnTouch.DamagePopupPrefab != null &&
                        !health.TemporaryInvulnerable)
                    {
                        var findPopup = Instantiate(_realDamageOnTouch.DamagePopupPrefab,
                            realCollider.transform.position, Quaternion.identity);
                        findPopup.Initialize(_realDamage, _realDamageOnTouch.IsCritAttack, health);
                    }
                }

                health.Damage(_realDamage, _realInstigator, _realFlickDuration, _realInvincibilityDuration);
                health.Invulnerable = true;
            }
            else
            {
                fakeDamageFeedbacks?.PlayFeedbacks();
            }
        }
        else if (_fakeWasHit)
        {
            fakeDamageFeedbacks?.PlayFeedbacks();
        }

        // The flags are cleared in every frame that sees them. The spin reaction is skipped while
        // spinning or during AttackImmediate; otherwise StopAllCoroutines cuts off a running
        // Attack before it reaches its own Stop of the safe zone, and the zone is started again
        // here.
        if (_realWasHit || _fakeWasHit)
        {
            _realWasHit = false;
            _fakeWasHit = false;
            if (!_attackInstant && !_spinning)
            {
                StopAllCoroutines();
                StartCoroutine(HitCoroutine());
                _flySafeZone.Start();
            }
        }

        // Once the King's character is dead with TotalDie set, ResetIgnis is started; Update runs
        // the same check.
        if (CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState)
        {
            if (KingVariables._Character.TotalDie)
            {
                StartCoroutine(ResetIgnis());
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        if (CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState)
        {
            if (KingVariables._Character.TotalDie)
            {
                StartCoroutine(ResetIgnis());
            }
        }
    }

    /// <summary>
    /// Disables the AI brain for three seconds, then stops coroutines, clears every state flag and
    /// pending hit so the next Action begins a fresh Attack, and re-enables the brain.
    /// </summary>
    private IEnumerator ResetIgnis()
    {
        aiBrain.enabled = false;
        yield return new WaitForSeconds(3f);

        StopAllCoroutines();
        _working = false;
        _spinning = false;
        _attackInstant = false;
        _realWasHit = false;
        _fakeWasHit = false;
        aiBrain.enabled = true;
    }

    /// <summary>
    /// A new Attack loop starts only when no attack is running and no spin is in progress.
    /// </summary>
    public override void Action()
    {
        base.Action();
        if (!_working)
        {
            if (!_spinning)
            {
                StartCoroutine(Attack());
            }
        }
    }

    /// <summary>
    /// Fires at least one shot, then repeats while playerInRange, which is checked after each shot.
    /// The first side is random and then alternates, so a loop that starts real fires real, fake,
    /// real and so on.
    /// </summary>
    private IEnumerator Attack()
    {
        _working = true;
        _flySafeZone.Start();
        startFlySafeZoneFeedbacks?.PlayFeedbacks();

        var trueAttack = Random.value > 0.5f;
        do
        {
            // Each cycle waits attackCooldown first, then 1.08 seconds between the animation
            // trigger and the projectile spawn.
            yield return new WaitForSeconds(attackCooldown);
            if (trueAttack)
            {
                characterAnimator.SetTrigger(AnimatorTrueAttack);
                realShootFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(1.08f);

                var projectile = Instantiate(projectilePrefab, realShootPoint.position, Quaternion.identity);
                // The projectile first flies along the shoot point's negative up axis and gets the
                // King as its Target only after timeBeforeProjectileChaseTarget.
                projectile.MoveDirection = -realShootPoint.up;
                if (_characterSoulContainer != null)
                {
                    projectile.gameObject.AddComponent<CharacterSoulContainerExtension>()
                        .SoulContainer = _characterSoulContainer;
                }

                yield return new WaitForSeconds(timeBeforeProjectileChaseTarget);
                projectile.Target = KingVariables._theKing.transform;
            }
            else
            {
                characterAnimator.SetTrigger(AnimatorFalseAttack);
                fakeShootFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(1.08f);

                var projectile = Instantiate(projectilePrefab, fakeShootPoint.position, Quaternion.identity);
                projectile.MoveDirection = -fakeShootPoint.up;
                if (_characterSoulContainer != null)
                {
                    projectile.gameObject.AddComponent<CharacterSoulContainerExtension>()
                        .SoulContainer = _characterSoulContainer;
                }

                yield return new WaitForSeconds(timeBeforeProjectileChaseTarget);
                projectile.Target = KingVariables._theKing.transform;
            }

            trueAttack = !trueAttack;
        } while (playerInRange);

        // The safe zone is stopped and _working cleared only when the loop ends because the player
        // left range.
        _flySafeZone.Stop();
        stopFlySafeZoneFeedbacks?.PlayFeedbacks();
        _working = false;
    }
    
    /// <summary>
    /// Fires a single shot from a random side with no cooldown wait, as the counterattack after a
    /// hit; _attackInstant keeps LateUpdate from interrupting it with another spin.
    /// </summary>
    private IEnumerator AttackImmediate()
    {
        _working = true;
        _attackInstant = true;
        
        if (Random.value > 0.5f)
        {
            characterAnimator.SetTrigger(AnimatorTrueAttack);
            realShootFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(1.08f);

            var projectile = Instantiate(projectilePrefab, realShootPoint.position, Quaternion.identity);
            projectile.MoveDirection = -realShootPoint.up;

            if (_characterSoulContainer != null)
            {
                projectile.gameObject.AddComponent<CharacterSoulContainerExtension>()
                    .SoulContainer = _characterSoulContainer;
            }

            yield return new WaitForSeconds(timeBeforeProjectileChaseTarget);
            projectile.Target = KingVariables._theKing.transform;
        }
        else
        {
            characterAnimator.SetTrigger(AnimatorFalseAttack);
            fakeShootFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(1.08f);

            var projectile = Instantiate(projectilePrefab, fakeShootPoint.position, Quaternion.identity);
            projectile.MoveDirection = -fakeShootPoint.up;

            if (_characterSoulContainer != null)
            {
                projectile.gameObject.AddComponent<CharacterSoulContainerExtension>()
                    .SoulContainer = _characterSoulContainer;
            }

            yield return new WaitForSeconds(timeBeforeProjectileChaseTarget);
            projectile.Target = KingVariables._theKing.transform;
        }
        
        _working = false;
        _attackInstant = false;
    }

    /// <summary>
    /// Ignores hits during a spin, self-inflicted hits and damage of zero or less; otherwise it
    /// records the hit, and the instigator's DamageOnTouch if it has one, for LateUpdate.
    /// </summary>
    private void OnRealHit(Health receiver, GameObject instigator, int damage, float flickerDuration,
        float invincibilityDuration)
    {
        if (_spinning)
        {
            return;
        }

        if (receiver.gameObject == instigator.gameObject)
        {
            return;
        }

        if (damage <= 0)
        {
            return;
        }

        _realWasHit = true;
        _realInstigator = instigator;
        _realDamage = damage;
        instigator.TryGetComponent(out _realDamageOnTouch);
        _realFlickDuration = flickerDuration;
        _realInvincibilityDuration = invincibilityDuration;
    }

    /// <summary>
    /// Unlike the real-body handler, this one does not check the damage value before setting the
    /// flag.
    /// </summary>
    private void OnFakeHit(Health receiver, GameObject instigator, int damage, float flickerDuration,
        float invincibilityDuration)
    {
        if (_spinning)
        {
            return;
        }

        if (receiver.gameObject == instigator.gameObject)
        {
            return;
        }

        _fakeWasHit = true;
    }

    /// <summary>
    /// Marks the spin, plays the damage feedback and waits for the Shift animation through
    /// AnimatorUtilities; the counterattack follows only if this enemy's health is still above
    /// zero.
    /// </summary>
    private IEnumerator HitCoroutine()
    {
        _spinning = true;
        commonDamageFeedbacks?.PlayFeedbacks();
        yield return AnimatorUtilities.SetTriggerAndWait(characterAnimator, 2, AnimatorShift);
        _spinning = false;
        if (health.CurrentHealth > 0)
        {
            StartCoroutine(AttackImmediate());
        }
    }

    /// <summary>
    /// Stops the listed feedbacks, the safe zone and every coroutine, including any attack or spin
    /// in progress.
    /// </summary>
    protected override void OnEnemyDeath()
    {
        AbyssIgnisFeedbacks.ForEach(feedbacks => { feedbacks?.StopFeedbacks(); });
        base.OnEnemyDeath();
        _flySafeZone.Stop();
        StopAllCoroutines();
    }

    /// <summary>
    /// Clears the state flags and restores the fly speed captured in Start.
    /// </summary>
    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        _working = false;
        _spinning = false;
        _attackInstant = false;
        patrolFeedbacks?.PlayFeedbacks();
        characterFly.FlySpeed = _defaultFlySpeed;
    }

    /// <summary>
    /// Rebuilt on each inspector change so the gizmos reflect the config; the cast uses Unity's
    /// object bool check and falls back to this transform when the King is absent.
    /// </summary>
    private void OnValidate()
    {
        _flySafeZone = new FlySafeZone(this,
            safeZoneConfig,
            (bool)KingVariables._theKing
                ? KingVariables._theKing.transform
                : transform);
    }

    private void OnDrawGizmos()
    {
        _flySafeZone?.OnDrawGizmos();
    }

    private void OnDrawGizmosSelected()
    {
        _flySafeZone?.OnDrawGizmosSelected();
    }

}
