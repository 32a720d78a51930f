/*
 * Runs an enemy that patrols and, each time Action is called while it is free, starts one of two
 * attacks, alternating between them. The charge first walks toward the king's x position, then
 * rushes until the patrol reports a wall or a hole. The spikes attack stands still and spawns
 * missiles from shuffled spawners. The flags _working, _turning and _onCooldown are shared by
 * Action, the attack coroutines and the turn handler, and they decide what may start. Death stops
 * every coroutine, resets that state and calls autoRespawn.Kill after a delay.
 */
using System;
using System.Collections;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

public class OhmuniteEnemyController : IController
{
    [SerializeField] [BoxGroup("Patrol")] [Header("Settings")]
    private float patrolSpeed;

    [SerializeField] [BoxGroup("Patrol")] [Header("Feedbacks")]
    private MMFeedbacks patrolFeedbacks;

    [SerializeField] [BoxGroup("Search")] [Header("Settings")]
    private float searchWalkSpeed;
    [SerializeField] [BoxGroup("Search")]
    private float searchMaxDuration;
    [SerializeField] [BoxGroup("Search")] [Header("Feedbacks")]
    private MMFeedbacks searchFeedbacks;

    [SerializeField] [BoxGroup("Charge Attack")] [Header("Settings")]
    private float attackSpeed;
    [SerializeField] [BoxGroup("Charge Attack")]
    private float attackCooldown;
    [SerializeField] [BoxGroup("Charge Attack")] [Header("Feedbacks")]
    private MMFeedbacks attackFeedbacks;

    [SerializeField] [BoxGroup("Spikes Attack")] [Header("Settings")]
    private float spikesAttackDuration;
    [SerializeField] [BoxGroup("Spikes Attack")]
    private float betweenSpikesDelay;
    [SerializeField] [BoxGroup("Spikes Attack")] [Header("References")]
    private Transform[] spikesSpawners;
    [SerializeField] [BoxGroup("Spikes Attack")]
    private BouncingMissileController spikePrefab;
    [SerializeField] [BoxGroup("Spikes Attack")] [Header("Feedbacks")]
    private MMFeedbacks spikesAttackFeedbacks;
    
    /// <summary>
    /// Hashed "Status" parameter. Every SetInteger call in this class goes through it: 0 is set for
    /// patrol, -1 on death and -2 while turning.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("Status");

    private CharacterSoulContainer _characterSoulContainer;
    private bool _canTurn;
    private bool _turning;
    private bool _working;
    private bool _onCooldown;
    /// <summary>
    /// Raised by the patrol's wall and hole events. The charge clears both right before it waits on
    /// them, so an event from earlier patrolling cannot end the charge at once.
    /// </summary>
    private bool _wallDetected;
    private bool _holeDetected;
    /// <summary>
    /// Chooses the next attack. Action flips it after every start, so true gives a charge and then
    /// spikes on the next call; NoAction rerolls it when idle.
    /// </summary>
    private bool _doCharge;

    protected override void Awake()
    {
        base.Awake();
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null) _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        // Coin flip, so the first attack is a charge about half the time.
        _doCharge = UnityEngine.Random.value < 0.5f;
    }

    protected IEnumerator Start()
    {
        base.Start();
        
        // Every patrol direction change goes through OnBeginDirectionChange, which either plays a
        // timed turn or reverses the direction back.
        aiActionPatrol.OnBeginDirectionChange += OnBeginDirectionChange;

        aiActionPatrol.OnWallDetected += () =>
        {
            _wallDetected = true;
        };

        aiActionPatrol.OnHoleDetected += () =>
        {
            _holeDetected = true;
        };

        // The patrol speed, animator status and feedbacks are applied only after one frame has
        // passed.
        yield return null;
        
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        characterAnimator.SetInteger(AnimatorStatus, 0);
        patrolFeedbacks.Play(true);
    }

    public override void Action()
    {
        base.Action();
        if (_canTurn) LookAtPlayer();
        // LookAtPlayer above still runs, but no attack starts while one is running, a turn is
        // playing, the enemy is dead or the cooldown is active.
        if (_working || _turning || !health.IsAlive || _onCooldown) return;
        
        if (_doCharge) StartCoroutine(ChargeAttack());
        else StartCoroutine(SpikesAttack());
        // Toggled after starting, so the attacks alternate: charge, spikes, charge, and so on.
        _doCharge = !_doCharge;
    }

    public override void NoAction()
    {
        base.NoAction();
        if (_working) return;
        
        character.FlipModelOnDirectionChange = true;
        // While the cooldown runs, the alternation is kept. Otherwise the next attack is picked at
        // random again.
        if (_onCooldown) return;
        _doCharge = UnityEngine.Random.value < 0.5f;
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        
        StopAllCoroutines();
        
        // StopAllCoroutines leaves these flags as they were mid-attack or mid-turn. Without this
        // reset, Action would keep returning early after a revive.
        _working = false;
        _turning = false;
        _canTurn = false;
        _onCooldown = false;
        
        characterHorizontalMovement.MovementSpeed = 0;
        corgiController.GravityActive(false);
        corgiController.SetForce(Vector2.zero);
        characterAnimator.SetInteger(AnimatorStatus, -1);
        
        patrolFeedbacks.Stop();
        searchFeedbacks.Stop();
        attackFeedbacks.Stop();
        
        // Kills the hole slide tween by its id, so it stops writing MovementSpeed after death.
        DOTween.Kill("OhmuniteChargeImpact");
        
        // A charge stopped by death may have left the look-ahead at 6 or -1.
        var holeDetectionOffset = aiActionPatrol.HoleDetectionOffset;
        holeDetectionOffset.x = 0;
        aiActionPatrol.HoleDetectionOffset = holeDetectionOffset;
        
        StartCoroutine(DelayedDeath());
    }
    
    private IEnumerator DelayedDeath()
    {
        // Applies the stop again one frame later, so no change made to these values during the
        // death frame persists.
        yield return null;
        corgiController.GravityActive(false);
        corgiController.SetForce(Vector2.zero);
        characterHorizontalMovement.MovementSpeed = 0;
        yield return new WaitForSeconds(1.8f);
        autoRespawn.Kill();
    }
    
    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        corgiController.GravityActive(true);
        
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        // A turn stopped by death leaves AbilityPermitted and CanMove false, so they are restored
        // here.
        characterHorizontalMovement.AbilityPermitted = true;
        aiActionPatrol.CanMove = true;
        
        characterAnimator.SetInteger(AnimatorStatus, 0);
        patrolFeedbacks.Play(true);
    }

    public override void LookAtPlayer()
    {
        base.LookAtPlayer();
        // Feeds a unit horizontal input whose sign matches the facing set by the base
        // LookAtPlayer.
        characterHorizontalMovement.SetHorizontalMove(character.IsFacingRight ? 1 : -1);
    }

    private IEnumerator ChargeAttack()
    {
        _working = true;

        // Keeps the model from flipping while the attack steers the patrol.
        character.FlipModelOnDirectionChange = false;
        
        characterHorizontalMovement.MovementSpeed = searchWalkSpeed;
        patrolFeedbacks.Stop(true);
        searchFeedbacks.Play(true);

        yield return null;
        // For searchMaxDuration seconds, each frame steers the patrol toward the side of the
        // king's x position. Time is summed from frame deltas.
        for (var timer = 0f; timer < searchMaxDuration; timer += Time.deltaTime)
        {
            yield return null;
            
            if (transform.position.x < KingVariables._theKing.transform.position.x)
            {
                // _working is cleared around the call. If OnBeginDirectionChange fires during it,
                // a turn starts instead of the direction being reversed.
                _working = false;
                aiActionPatrol.GoRight();
                _working = true;
            }
            else
            {
                _working = false;
                aiActionPatrol.GoLeft();
                _working = true;
            }
        }

        // Waits out any turn started during the search before winding up.
        if (_turning) yield return new WaitWhile(() => _turning);
        
        characterHorizontalMovement.MovementSpeed = 0;
        characterAnimator.SetInteger(AnimatorStatus, 2);
        
        yield return new WaitForSeconds(0.8f);

        searchFeedbacks.Stop(true);
        characterAnimator.SetInteger(AnimatorStatus, 2);
        attackFeedbacks.Play(true);
        
        var holeDetectionOffset = aiActionPatrol.HoleDetectionOffset;
        // Moves hole detection 6 units along x during the rush.
        holeDetectionOffset.x = 6f;
        aiActionPatrol.HoleDetectionOffset = holeDetectionOffset;
        
        characterHorizontalMovement.MovementSpeed = attackSpeed;

        _wallDetected = false;
        _holeDetected = false;
        yield return new WaitUntil(() => _wallDetected || _holeDetected);

        // On a wall, the enemy stops dead. On a hole, it slides to a stop.
        if (_wallDetected)
        {
            characterAnimator.SetInteger(AnimatorStatus, 3);
            characterHorizontalMovement.MovementSpeed = 0;
        }
        else if (_holeDetected)
        {
            characterAnimator.SetInteger(AnimatorStatus, 4);
            // Speed eases from attackSpeed to 0 over 0.8 s. With attackSpeed 10, it is about 5 at
            // 0.4 s.
            var slideTween = DOVirtual.Float(attackSpeed, 0, 0.8f, speed =>
            {
                characterHorizontalMovement.MovementSpeed = speed;
            }).SetId("OhmuniteChargeImpact");
                
            // With the look-ahead pulled to -1, the slide ends early if a hole is found there; the
            // tween is then killed so it cannot raise the speed again.
            holeDetectionOffset.x = -1f;
            aiActionPatrol.HoleDetectionOffset = holeDetectionOffset;
            
            _holeDetected = false;
            yield return new WaitUntil(() => _holeDetected || !slideTween.active || slideTween.IsComplete());
            if (_holeDetected) slideTween.Kill();
                
            characterHorizontalMovement.MovementSpeed = 0;
        }
        
        // Restores the neutral look-ahead before recovery.
        holeDetectionOffset.x = 0;
        aiActionPatrol.HoleDetectionOffset = holeDetectionOffset;
        
        yield return new WaitForSeconds(2f);

        characterAnimator.SetInteger(AnimatorStatus, 0);
        yield return new WaitForSeconds(0.25f);
        character.FlipModelOnDirectionChange = true;
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        if (character.IsFacingRight)
        {
            _working = false;
            aiActionPatrol.GoRight();
            _working = true;
        }
        else
        {
            _working = false;
            aiActionPatrol.GoLeft();
            _working = true;
        }
        
        // _working is released before the cooldown, so the gate during the cooldown is
        // _onCooldown, and NoAction keeps the alternation.
        _working = false;
        _onCooldown = true;
        yield return new WaitForSeconds(attackCooldown);
        _onCooldown = false;
    }

    private IEnumerator SpikesAttack()
    {
        _working = true;
        
        character.FlipModelOnDirectionChange = false;
        
        // The spikes attack is cast standing still. Status 5 plays for a fixed 1.5 s before the
        // first spike.
        characterHorizontalMovement.MovementSpeed = 0f;
        patrolFeedbacks.Stop(true);
        
        characterAnimator.SetInteger(AnimatorStatus, 5);
        
        yield return new WaitForSeconds(1.5f);

        // The duration is measured from after the wind-up. The loop checks time before each delay,
        // so the last spike can land at or just past endTime.
        var endTime = Time.time + spikesAttackDuration;
        
        spikesSpawners.Shuffle();
        var index = 0;

        while (Time.time < endTime)
        {
            // With a duration of 2 and a delay of 0.5, spikes spawn at about 0.5, 1, 1.5 and 2 s,
            // which is four spikes.
            yield return new WaitForSeconds(betweenSpikesDelay);
            
            var spawner = spikesSpawners[index];
            // A spawner mirrored on x (negative lossy scale) gets its rotation turned 180 degrees
            // around z.
            var rotation = spawner.lossyScale.x < 0 ? spawner.rotation * Quaternion.AngleAxis(180, Vector3.forward) : spawner.rotation;
            var spike = Instantiate(spikePrefab, spawner.position, rotation);
            if (_characterSoulContainer != null)
            {
                // Each spike carries this enemy's soul container, if one was found in Awake.
                spike.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
            }
            
            spikesAttackFeedbacks.Play(true);
            // Walks the shuffled order and wraps. With 3 spawners, the index runs 0, 1, 2, 0.
            index = (++index) % spikesSpawners.Length;
        }

        characterAnimator.SetInteger(AnimatorStatus, 1);
        yield return new WaitForSeconds(2f);

        characterAnimator.SetInteger(AnimatorStatus, 0);
        yield return new WaitForSeconds(0.25f);
        character.FlipModelOnDirectionChange = true;
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        if (character.IsFacingRight)
        {
            _working = false;
            aiActionPatrol.GoRight();
            _working = true;
        }
        else
        {
            _working = false;
            aiActionPatrol.GoLeft();
            _working = true;
        }

        _working = false;
        _onCooldown = true;
        yield return new WaitForSeconds(attackCooldown);
        _onCooldown = false;
    }

    private void OnBeginDirectionChange(Vector2 direction)
    {
        if (_turning || _working)
        {
            // While an attack or turn is running, the patrol's direction is reversed instead of
            // starting a turn.
            aiActionPatrol.Direction *= -1;
            return;
        };
        
        StartCoroutine(TurnCoroutine(direction));
    }
    private IEnumerator TurnCoroutine(Vector2 direction)
    {
        _turning = true;
        // Movement and forces are frozen for the whole turn.
        aiActionPatrol.CanMove = false;
        characterHorizontalMovement.AbilityPermitted = false;
        corgiController.SetForce(Vector2.zero);
        
        characterAnimator.SetInteger(AnimatorStatus, -2);
        yield return new WaitForSeconds(1.017f);
        characterAnimator.SetInteger(AnimatorStatus, 0);
        // The facing is applied only after the turn animation time.
        character.Face(direction.x > 0 ? Character.FacingDirections.Right : Character.FacingDirections.Left);
        
        aiActionPatrol.CanMove = true;
        characterHorizontalMovement.AbilityPermitted = true;
        // _turning stays true for another 0.1 s after movement resumes, which ChargeAttack waits
        // on.
        yield return new WaitForSeconds(0.1f);
        _turning = false;
    }
}
