/*
 * Drives a walking enemy that patrols until Action is called. It then walks toward the king and
 * winds up, fires one projectile at where the king was, and goes back to patrol. The Attack
 * coroutine shares two flags with Action and NoAction: _working stops a second attack from
 * overlapping the first, and _canTurn makes each Action call face the player while it searches and
 * winds up. Death stops every coroutine and feedback, freezes the body, waits 1.8 s and then calls
 * autoRespawn.Kill. Revive restores the patrol settings that Start applies.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class SickleGhostEnemyController : IController {
    /// <summary>
    /// Hashed once and set by id. The values used here are -1 on death, 0 for patrol or idle, and 1
    /// for the wind-up.
    /// </summary>
    private static readonly int AnimatorStatus = Animator.StringToHash("Status");

    #region Variables
    
    [SerializeField, BoxGroup("Patrol"), Header("Settings")] private float patrolSpeed;
    [SerializeField, BoxGroup("Patrol"), Header("Feedbacks")] private MMFeedbacks patrolFeedbacks;
    [SerializeField, BoxGroup("Search"), Header("Settings")] private float searchWalkSpeed;
    [SerializeField, BoxGroup("Search")] private float searchMaxDuration;
    [SerializeField, BoxGroup("Search")] private float searchMinDistance;
    [SerializeField, BoxGroup("Search"), Header("Feedbacks")] private MMFeedbacks searchFeedbacks;
    [SerializeField, BoxGroup("Attack"), Header("Settings")] private float loadAttackDuration;
    [SerializeField, BoxGroup("Attack")] private float attackCooldown;
    [SerializeField, BoxGroup("Attack"), Header("References")] private Transform projectileSpawnPoint;
    [SerializeField, BoxGroup("Attack")] private GameObject projectilePrefab;
    [SerializeField, BoxGroup("Attack"), Header("Feedbacks")] private MMFeedbacks attackFeedbacks;

    /// <summary>
    /// Awake looks for this in children, inactive ones included, and then in parents. If it stays
    /// null, projectiles get no soul container extension.
    /// </summary>
    private CharacterSoulContainer _characterSoulContainer;
    
    /// <summary>
    /// True only during the search and wind-up, so Action keeps turning the ghost toward the player
    /// in that phase.
    /// </summary>
    private bool _canTurn;
    /// <summary>
    /// Stays true from the start of Attack through the cooldown. Until it clears, Action starts no
    /// new attack and NoAction leaves flipping alone.
    /// </summary>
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

    /// <summary>
    /// Waits one frame after base.Start, so the patrol speed, animator status and feedbacks are
    /// applied after the first frame.
    /// </summary>
    protected IEnumerator Start() {
        base.Start();
        yield return null;
        
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        aiActionPatrol.CanMove = true;
        characterAnimator.SetInteger(AnimatorStatus, 0);
        patrolFeedbacks.Play(true);
    }

    public override void Action() {
        base.Action();
        
        if (_canTurn) {
            LookAtPlayer();
        }
        
        // Turning above still runs during an attack; only starting a new attack is blocked.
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
        
        // Re-enables flipping only when no attack runs, because Attack switches it off between
        // firing and going back to patrol.
        character.FlipModelOnDirectionChange = true;
    }

    protected override void OnEnemyDeath() {
        base.OnEnemyDeath();
        
        // Stopping Attack midway would leave its flags set, so they are cleared by hand below.
        StopAllCoroutines();
        
        _working = false;
        _canTurn = false;
        
        characterHorizontalMovement.MovementSpeed = 0.0f;
        corgiController.GravityActive(false);
        corgiController.SetForce(Vector2.zero);
        characterAnimator.SetInteger(AnimatorStatus, -1);
        
        patrolFeedbacks.Stop();
        searchFeedbacks.Stop();
        attackFeedbacks.Stop();
        
        StartCoroutine(DelayedDeath());
    }
    
    /// <summary>
    /// Zeroes gravity, force and speed again one frame after death so the body stays still. It then
    /// waits 1.8 s before removing the enemy through autoRespawn.
    /// </summary>
    private IEnumerator DelayedDeath() {
        yield return null;
        corgiController.GravityActive(false);
        corgiController.SetForce(Vector2.zero);
        characterHorizontalMovement.MovementSpeed = 0.0f;
        yield return new WaitForSeconds(1.8f);
        autoRespawn.Kill();
    }

    protected override void OnEnemyRevive() {
        base.OnEnemyRevive();
        corgiController.GravityActive(true);
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        aiActionPatrol.CanMove = true;
        characterAnimator.SetInteger(AnimatorStatus, 0);
        patrolFeedbacks.Play(true);
    }

    public override void LookAtPlayer() {
        base.LookAtPlayer();
        // After turning, sets a horizontal move of +1 or -1 in the facing direction, so the walker
        // heads where it now faces at the current speed.
        characterHorizontalMovement.SetHorizontalMove(character.IsFacingRight ? 1 : -1);
    }
    
    #endregion
    
    #region AI Functions

    private IEnumerator Attack() {
        _working = true;
        _canTurn = true;

        characterHorizontalMovement.MovementSpeed = searchWalkSpeed;
        
        patrolFeedbacks.Stop(true);
        searchFeedbacks.Play(true);
        
        yield return null;
        // Ends at searchMaxDuration or once the king is within searchMinDistance. With 3 and 2, it
        // stops after about 3 s or when the king is closer than 2 units. If searchMaxDuration is 0
        // or less, it does not wait.
        for (float timer = 0.0f; timer < searchMaxDuration && Vector2.Distance(transform.position, KingVariables._theKing.transform.position) > searchMinDistance; timer += Time.deltaTime) {
            yield return null;
        }
        characterHorizontalMovement.MovementSpeed = 0.0f;
        aiActionPatrol.CanMove = false;
        
        characterAnimator.SetInteger(AnimatorStatus, 1);
        
        // The wind-up lasts at least 0.417 s: a loadAttackDuration of 0.2 gives 0.417, and 1 gives
        // 1.
        yield return new WaitForSeconds(Mathf.Max(0.417f, loadAttackDuration));

        searchFeedbacks.Stop(true);
        _canTurn = false;
        character.FlipModelOnDirectionChange = false;
        
        characterAnimator.SetInteger(AnimatorStatus, 0);
        // Sampled 0.1 s before the spawn, so the shot heads where the king was at this moment. The
        // offset is passed on without normalizing.
        Vector2 projectileDirection = KingVariables._theKing.transform.position - projectileSpawnPoint.position;
        
        yield return new WaitForSeconds(0.1f);
        var projectile = Instantiate(projectilePrefab, projectileSpawnPoint.position, Quaternion.identity);
        // If the prefab lacks this controller, the projectile still spawns, but without a
        // direction or owner.
        if (projectile.TryGetComponent(out SickleGhostProjectileController controller)) {
            controller.MoveDirection = projectileDirection;
            controller.Enemy = this;
        }
        if (_characterSoulContainer != null) {
            var soulContainerExtension = projectile.AddComponent<CharacterSoulContainerExtension>();
            soulContainerExtension.SoulContainer = _characterSoulContainer;
        }
        
        attackFeedbacks.Play(true);
        
        yield return new WaitForSeconds(0.25f);

        // Resumes patrol in the direction the ghost faces after the shot.
        if (character.IsFacingRight)
            aiActionPatrol.GoRight();
        else
            aiActionPatrol.GoLeft();
        
        aiActionPatrol.CanMove = true;
        character.FlipModelOnDirectionChange = true;
        characterHorizontalMovement.MovementSpeed = patrolSpeed;

        // _working stays true through the cooldown, so the next attack cannot start before it
        // ends.
        yield return new WaitForSeconds(attackCooldown);

        _working = false;
    }
    
    #endregion
}
