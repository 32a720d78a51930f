/*
 * Drives a flying enemy. On Action it leaves the patrol state and flies under a FlySafeZone around
 * the king for a bounded time, then winds up and dashes straight at the king. The dash ends after
 * attackDuration or on the first collision, and the ghost then hovers at half search speed through
 * the cooldown. If the player is out of range after the search, the attack is dropped and patrol
 * resumes. As with the sickle ghost, _working blocks overlapping attacks and _canTurn lets Action
 * face the player. Death and revive also stop or restart the safe zone and the brain state.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class SwordsGhostEnemyController : IController {
    private static readonly int AnimatorStatus = Animator.StringToHash("Status");

    #region Variables
    
    [SerializeField, BoxGroup("Patrol"), Header("Settings")] private float patrolSpeed;
    [SerializeField, BoxGroup("Patrol"), Header("Feedbacks")] private MMFeedbacks patrolFeedbacks;
    [SerializeField, BoxGroup("Search"), Header("Settings")] private float searchFlySpeed;
    /// <summary>
    /// Lower bound on the search time. Together with searchMaxDuration it drives the search loop in
    /// Attack.
    /// </summary>
    [SerializeField, BoxGroup("Search")] private float searchMinDuration;
    [SerializeField, BoxGroup("Search")] private float searchMaxDuration;
    [SerializeField, BoxGroup("Search")] private FlySafeZoneConfig safeZoneConfig;
    [SerializeField, BoxGroup("Search"), Header("Feedbacks")] private MMFeedbacks searchFeedbacks;
    [SerializeField, BoxGroup("Attack"), Header("Settings")] private float loadAttackDuration;
    [SerializeField, BoxGroup("Attack")] private float attackSpeed;
    [SerializeField, BoxGroup("Attack")] private float attackDuration;
    [SerializeField, BoxGroup("Attack")] private float attackCooldown;
    [SerializeField, BoxGroup("Attack"), Header("References")] private Transform projectileSpawnPoint;
    [SerializeField, BoxGroup("Attack")] private GameObject projectilePrefab;
    [SerializeField, BoxGroup("Attack"), Header("Feedbacks")] private MMFeedbacks attackFeedbacks;

    private CharacterSoulContainer _characterSoulContainer;

    /// <summary>
    /// Built in Start, one frame in, around the king. OnValidate also rebuilds it in the editor for
    /// gizmos, falling back to this transform when there is no king.
    /// </summary>
    private FlySafeZone _flySafeZone;
    
    private bool _canTurn;
    private bool _working;
    
    #endregion

    #region Controller Functions

    protected override void Awake() {
        base.Awake();
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null) {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
    }

    protected IEnumerator Start() {
        base.Start();
        yield return null;
        
        // Created only after the first frame, so OnEnemyDeath and Attack rely on Start having got
        // this far.
        _flySafeZone = new FlySafeZone(this, safeZoneConfig, KingVariables._theKing.transform);

        aiBrain.TransitionToState("Patrol");
        characterFly.FlySpeed = patrolSpeed;
        characterAnimator.SetInteger(AnimatorStatus, 0);
        patrolFeedbacks.Play(true);
    }

    public override void Action() {
        base.Action();
        
        if (_canTurn) {
            LookAtPlayer();
        }
        
        if (_working || !health.IsAlive) {
            return;
        }
        
        StartCoroutine(Attack());
    }

    public override void NoAction() {
        base.NoAction();
        
        if (_working) {
            return;
        }
        
        character.FlipModelOnDirectionChange = true;
    }

    protected override void OnEnemyDeath() {
        base.OnEnemyDeath();
        
        StopAllCoroutines();
        
        _working = false;
        _canTurn = false;
        
        characterFly.FlySpeed = 0f;
        _flySafeZone.Stop();
        
        characterAnimator.SetInteger(AnimatorStatus, -1);
        
        patrolFeedbacks.Stop();
        searchFeedbacks.Stop();
        attackFeedbacks.Stop();
        
        StartCoroutine(DelayedDeath());
    }

    private IEnumerator DelayedDeath() {
        yield return null;
        characterFly.FlySpeed = 0.0f;
        yield return new WaitForSeconds(1.8f);
        autoRespawn.Kill();
    }

    protected override void OnEnemyRevive() {
        base.OnEnemyRevive();
        aiBrain.TransitionToState("Patrol");
        corgiController.GravityActive(true);
        characterFly.FlySpeed = patrolSpeed;
        characterAnimator.SetInteger(AnimatorStatus, 0);
        patrolFeedbacks.Play(true);
    }

    #endregion
    
    #region AI Functions

    private IEnumerator Attack() {
        _working = true;
        _canTurn = true;

        aiBrain.TransitionToState("NoPatrol");
        // Flipping stays off for the whole attack. NoAction turns it back on only after _working
        // clears.
        character.FlipModelOnDirectionChange = false;
        
        characterFly.FlySpeed = searchFlySpeed;
        
        patrolFeedbacks.Stop(true);
        searchFeedbacks.Play(true);
        
        _flySafeZone.Start();
        
        yield return null;
        
        float timer = 0.0f;
        // && binds tighter than ||, so the loop runs while timer < min, or while timer < max and
        // the ghost is outside the zone. With min 1 and max 4, the search always lasts at least 1
        // s, ends once the ghost is in the zone, and ends at 4 s regardless. If min is larger than
        // max, min decides.
        while (timer < searchMinDuration || timer < searchMaxDuration && !_flySafeZone.InSafeZone()) {
            yield return null;
            timer += Time.deltaTime;
        }

        // Range is checked once, after the search. If the player has left, the coroutine restores
        // patrol and ends without attacking.
        if (!playerInRange) {
            aiBrain.TransitionToState("Patrol");
            characterFly.FlySpeed = patrolSpeed;
            _flySafeZone.Stop();
            patrolFeedbacks.Play(true);
            _canTurn = false;
            _working = false;
            yield break;
        }
        
        characterFly.FlySpeed = 0.0f;
        _flySafeZone.Stop();
        characterAnimator.SetInteger(AnimatorStatus, 1);
        
        // Same wind-up floor as the sickle ghost: at least 0.417 s.
        yield return new WaitForSeconds(Mathf.Max(0.417f, loadAttackDuration));

        searchFeedbacks.Stop(true);
        _canTurn = false;
        
        characterAnimator.SetInteger(AnimatorStatus, 2);
        // Measured from the ghost's own position and normalized. The dash keeps this fixed
        // direction.
        Vector2 attackDirection = KingVariables._theKing.transform.position - transform.position;
        
        characterFly.SetMove(attackDirection.normalized);
        characterFly.FlySpeed = attackSpeed;
        
        attackFeedbacks.Play(true);
        
        timer = 0.0f;
        // Ends when attackDuration runs out or on the first frame the controller reports any
        // collision.
        while (timer < attackDuration && !corgiController.State.HasCollisions) {
            yield return null;
            timer += Time.deltaTime;
        }
        
        characterAnimator.SetInteger(AnimatorStatus, 0);
        
        characterFly.FlySpeed = 0.0f;

        yield return new WaitForSeconds(0.25f);

        _canTurn = true;

        // During the cooldown the ghost turns again and drifts under the safe zone at half the
        // search speed.
        characterFly.FlySpeed = searchFlySpeed / 2.0f;
        
        _flySafeZone.Start();

        yield return new WaitForSeconds(attackCooldown);

        // If the player is still in range, the ghost stays in NoPatrol with the safe zone active
        // at half speed, ready for the next Action call.
        if (!playerInRange) {
            aiBrain.TransitionToState("Patrol");
            _flySafeZone.Stop();
            characterFly.FlySpeed = patrolSpeed;
            patrolFeedbacks.Play(true);
            _canTurn = false;
        }

        _working = false;
    }
    
    #endregion

    #region Debug

    /// <summary>
    /// Rebuilds the safe zone whenever inspector values change, so gizmos reflect the current
    /// config.
    /// </summary>
    private void OnValidate() {
        _flySafeZone = new FlySafeZone(this, safeZoneConfig, KingVariables._theKing ? KingVariables._theKing.transform : transform);
    }

    private void OnDrawGizmos() {
        _flySafeZone?.OnDrawGizmos();
    }

    private void OnDrawGizmosSelected() {
        _flySafeZone?.OnDrawGizmosSelected();
    }
    
    #endregion
}
