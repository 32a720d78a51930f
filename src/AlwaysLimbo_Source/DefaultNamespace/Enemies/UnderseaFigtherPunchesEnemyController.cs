/*
 * Runs an enemy that patrols and, on each Action call, picks either a close melee attack or a
 * ranged attack that launches two punch projectiles and waits for them to come back. Action
 * measures the vector to KingVariables._theKing and starts one of two coroutines. Both coroutines
 * share the _working flag, so only one attack runs at a time. Each attack stops movement and locks
 * facing at its start, then restores patrol speed and flipping at its end. Death stops every
 * coroutine, cleans up live punches and feedbacks, and hands off to autoRespawn one frame later.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class UnderseaFigtherPunchesEnemyController : IController
{
    /// <summary>
    /// Horizontal speed used outside attacks; it is applied in Start, at the end of each attack and
    /// on revive.
    /// </summary>
    [SerializeField] private float patrolMoveSpeed;
    
    [Header("Settings")]
    [SerializeField, BoxGroup("Punches State")] private float minDistancePunches;
    [SerializeField, BoxGroup("Punches State")] private float timeBeforePunches;
    [SerializeField, BoxGroup("Punches State")] private float punchesDuration;
    /// <summary>
    /// The Range attribute limits the inspector value to 1.5–100 seconds of recovery after the
    /// punch animation, before patrol resumes.
    /// </summary>
    [SerializeField, BoxGroup("Punches State"), Range(1.5f, 100f)] private float timeAfterPunches;
    [Header("Feedbacks")]
    [SerializeField, BoxGroup("Punches State")] private MMFeedbacks punchesFeedbacks;

    [Header("Settings")]
    [SerializeField, BoxGroup("Punches State")] private float minDistanceProjectiles;
    [SerializeField, BoxGroup("Projectiles State")] private float timeBeforeAim;
    [SerializeField, BoxGroup("Projectiles State")] private float timeBeforeProjectiles;
    [SerializeField, BoxGroup("Projectiles State")] private float timeAfterReload;
    [Header("Prefabs")]
    [SerializeField, BoxGroup("Projectiles State")] private UnderseaFigtherPunchController punch1Prefab;
    [SerializeField, BoxGroup("Projectiles State")] private UnderseaFigtherPunchController punch2Prefab;
    [Header("References")]
    [SerializeField, BoxGroup("Projectiles State")] private Transform punch1Spawn;
    [SerializeField, BoxGroup("Projectiles State")] private Transform punch2Spawn;
    [Header("Feedbacks")]
    [SerializeField, BoxGroup("Projectiles State")] private MMFeedbacks aimFeedbacks;
    [SerializeField, BoxGroup("Projectiles State")] private MMFeedbacks projectilesFeedbacks;
    [SerializeField, BoxGroup("Projectiles State")] private MMFeedbacks reloadFeedbacks;

    /// <summary>
    /// Handed to each spawned punch through CharacterSoulContainerExtension; it may stay null, and
    /// then the punches get no extension.
    /// </summary>
    private CharacterSoulContainer _characterSoulContainer;
    
    /// <summary>
    /// Live punch instances during the ranged state, null otherwise, so OnEnemyDeath only cleans up
    /// punches still in flight.
    /// </summary>
    private UnderseaFigtherPunchController _punch1;
    private UnderseaFigtherPunchController _punch2;
    
    /// <summary>
    /// Set while either attack coroutine runs; a coroutine started while it is set exits at once,
    /// so repeated Action calls never stack attacks.
    /// </summary>
    private bool _working;

    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorDeath = Animator.StringToHash("Death");

    protected override void Awake()
    {
        base.Awake();
        // Searches the children first, including inactive ones, then falls back to the parents.
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
    }

    protected override void Start()
    {
        base.Start();
        characterHorizontalMovement.MovementSpeed = patrolMoveSpeed;
    }

    public override void Action()
    {
        var direction = (Vector2)(KingVariables._theKing.transform.position - transform.position);
        // Example: king 2 units away with minDistancePunches 3 gives melee; 5 units away at 90°
        // with minDistanceProjectiles 8 gives the ranged attack; 10 units away gives nothing. A
        // target within 45° of transform.up gives melee at any distance.
        if (direction.magnitude < minDistancePunches || Vector2.Angle(transform.up, direction) < 45f)
        {
            StartCoroutine(PunchesState());
        }
        else if (direction.magnitude < minDistanceProjectiles)
        {
            StartCoroutine(ProjectilesState());
        }
    }

    private IEnumerator PunchesState()
    {
        if (_working)
        {
            yield break;
        }

        _working = true;
        
        // Freezing movement and disabling flipping keeps the facing set by LookAtPlayer through
        // the windup.
        characterHorizontalMovement.MovementSpeed = 0f;
        character.FlipModelOnDirectionChange = false;
        LookAtPlayer();
        
        yield return new WaitForSeconds(timeBeforePunches);
        
        punchesFeedbacks?.PlayFeedbacks();
        // Status 2 is held for a single frame and then reset to 0, which makes it act as a
        // one-shot signal to the animator.
        characterAnimator.SetInteger(AnimatorStatus, 2);
        yield return null;
        characterAnimator.SetInteger(AnimatorStatus, 0);
        
        yield return new WaitForSeconds(timeAfterPunches);
        
        character.FlipModelOnDirectionChange = true;
        characterHorizontalMovement.MovementSpeed = patrolMoveSpeed;
        
        _working = false;
    }

    private IEnumerator ProjectilesState()
    {
        if (_working)
        {
            yield break;
        }

        _working = true;
        
        characterHorizontalMovement.MovementSpeed = 0f;
        character.FlipModelOnDirectionChange = false;
        LookAtPlayer();
        
        yield return new WaitForSeconds(timeBeforeAim);

        // Re-aims every frame for timeBeforeProjectiles seconds; the do-while still runs one
        // LookAtPlayer and one frame even when the value is 0.
        var time = Time.time;
        do
        {
            LookAtPlayer();
            yield return null;
        } while (Time.time - time < timeBeforeProjectiles);

        aimFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 1);
        
        // A fixed 1.08 s passes after the aim animation starts before the first punch spawns; the
        // second follows 0.25 s later.
        yield return new WaitForSeconds(1.08f);
        _punch1 = Instantiate(punch1Prefab, punch1Spawn.position, Quaternion.identity);
        // Facing stays locked during the attack, so mirroring the x scale and setting the
        // direction from IsFacingRight sends the punch forward.
        _punch1.transform.localScale = character.IsFacingRight ? new Vector3(1f, 1f, 1f) : new Vector3(-1f, 1f, 1f);
        _punch1.Direction = character.IsFacingRight ? Vector3.right : Vector3.left;
        if (_characterSoulContainer != null)
        {
            _punch1.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
        }

        projectilesFeedbacks?.PlayFeedbacks();
        
        yield return new WaitForSeconds(0.25f);
        _punch2 = Instantiate(punch2Prefab, punch2Spawn.position, Quaternion.identity);
        _punch2.transform.localScale = character.IsFacingRight ? new Vector3(1f, 1f, 1f) : new Vector3(-1f, 1f, 1f);
        _punch2.Direction = character.IsFacingRight ? Vector3.right : Vector3.left;
        if (_characterSoulContainer != null)
        {
            _punch2.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
        }

        // Waits until both punches have finished their outward move plus their own delay, then
        // recalls them together.
        yield return new WaitUntil(() => _punch1.CanReturn && _punch2.CanReturn);

        _punch1.Return();
        _punch2.Return();

        yield return new WaitUntil(() => _punch1.Returned && _punch2.Returned);

        // Clearing the references tells OnEnemyDeath there is nothing left to clean up.
        _punch1 = null;
        _punch2 = null;
        
        reloadFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 0);
        yield return new WaitForSeconds(timeAfterReload);
        
        character.FlipModelOnDirectionChange = true;
        characterHorizontalMovement.MovementSpeed = patrolMoveSpeed;
        
        _working = false;
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        // Stopping the coroutines leaves _working set and movement frozen; DelayedDeath clears the
        // flag and OnEnemyRevive restores speed and flipping.
        StopAllCoroutines();
        if (_punch1 != null) _punch1.DestroyObject();
        if (_punch2 != null) _punch2.DestroyObject();
        aimFeedbacks?.StopFeedbacks();
        projectilesFeedbacks?.StopFeedbacks();
        reloadFeedbacks?.StopFeedbacks();
        punchesFeedbacks?.StopFeedbacks();
        characterAnimator.SetBool(AnimatorDeath, true);
        characterAnimator.SetInteger(AnimatorStatus, 0);
        StartCoroutine(DelayedDeath());
    }

    private IEnumerator DelayedDeath()
    {
        // The one-frame wait lets the animator take the Death bool and the status reset before
        // Kill runs.
        yield return null;
        _working = false;
        autoRespawn.Kill();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        character.FlipModelOnDirectionChange = true;
        characterHorizontalMovement.MovementSpeed = patrolMoveSpeed;
        characterAnimator.SetBool(AnimatorDeath, false);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, minDistancePunches);
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, minDistanceProjectiles);
    }
}
