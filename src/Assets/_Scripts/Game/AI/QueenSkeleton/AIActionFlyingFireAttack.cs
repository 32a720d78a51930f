/*
 * Fires homing missiles from a rotating ring of spawn points. Each spawn point has its own
 * Animator whose "status" is 1 while loaded and 0 once fired. Update spins the ring every frame.
 * The Attack loop waits a cooldown, then picks the loaded point pointing most nearly at the king,
 * showing the Attack animation and firing from that point after half a second. The fourth shot
 * triggers Reload, which waits, resets the shot count and reloads every spent point. Exiting the
 * state swaps Attack for Reload, and entering cancels a pending Reload.
 */
using System.Collections;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionFlyingFireAttack : AIActionBrarolio
{
    private static readonly int SpawnAnimatorStatus = Animator.StringToHash("status");
    /// <summary>
    /// Shots allowed before a forced reload. This is compared with _shotCounts, not with the number
    /// of spawn points.
    /// </summary>
    private const int MissileSpawnsCount = 4;

    [SerializeField]
    private float shotCooldown;

    [SerializeField]
    private MissileController missilePrefab;

    [SerializeField]
    private float spawnsRotationSpeed;

    [SerializeField]
    private float spawnsReloadTime;

    [SerializeField]
    private Transform spawnsPivot;

    [SerializeField]
    private Animator[] spawnPoints;

    [Header("Feedbacks")]
    [SerializeField]
    private MMFeedbacks shotFeedbacks;
    [SerializeField]
    private MMFeedbacks reloadFeedbacks;
    [SerializeField]
    private MMFeedbacks fireFlyFeedbacks;

    private Animator _animator;
    private CharacterSoulContainer _characterSoulContainer;
    private Coroutine _attackCoroutine;
    private Coroutine _reloadCoroutine;
    private Coroutine _gotoIdleCoroutine;
    /// <summary>
    /// Shots fired since the last Reload reset.
    /// </summary>
    private int _shotCounts;

    protected override void Start()
    {
        base.Start();

        _animator = GetComponent<Animator>();
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);

        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }

        health.OnDeath += OnDeath;
        health.OnRevive += OnRevive;

        CircleCollider2D circleCollider = GetComponent<CircleCollider2D>();
        KatanaFeintPosition feintPosition = GetComponent<KatanaFeintPosition>();

        // Hands this object's circle collider to KatanaFeintPosition only when both components are
        // present.
        if (circleCollider != null && feintPosition != null)
        {
            feintPosition.Collider = circleCollider;
        }
    }

    private void Update()
    {
        // The ring turns at a frame-rate-independent rate. For example, a speed of 90 at 60 frames
        // per second turns it 1.5 degrees per frame and a full turn every 4 seconds.
        spawnsPivot.rotation *= Quaternion.AngleAxis(spawnsRotationSpeed * Time.deltaTime, Vector3.forward);
    }

    public override void OnEnterState()
    {
        base.OnEnterState();

        // Cancelling the pending Reload leaves spent points spent and keeps _shotCounts counting
        // from its current value.
        if (_reloadCoroutine != null)
        {
            StopCoroutine(_reloadCoroutine);
        }

        _attackCoroutine = StartCoroutine(Attack());
    }

    public override void OnExitState()
    {
        base.OnExitState();

        if (_attackCoroutine != null)
        {
            StopCoroutine(_attackCoroutine);
        }

        // Leaving the state starts a reload, so the ring refills while another state runs.
        _reloadCoroutine = StartCoroutine(Reload());
    }

    private void OnDeath()
    {
        // StopAllCoroutines also halts any Reload or gotoIdle still pending.
        StopAllCoroutines();
        fireFlyFeedbacks?.StopFeedbacks();
        reloadFeedbacks?.StopFeedbacks();
        fireFlyFeedbacks?.StopFeedbacks();
        
        foreach (var spawnPoint in spawnPoints)
        {
            // Spent points are set back to loaded before the ring is hidden, so a revived queen
            // starts with a full ring.
            if (spawnPoint.GetInteger(SpawnAnimatorStatus) == 0)
            {
                spawnPoint.SetInteger(SpawnAnimatorStatus, 1);
            }
        }

        spawnsPivot.gameObject.SetActive(false);
    }
    
    private void OnRevive()
    {
        spawnsPivot.gameObject.SetActive(true);
    }

    private IEnumerator Attack()
    {
        do
        {
            yield return new WaitForSeconds(shotCooldown);

            Animator spawn;

            do
            {
                // The loaded point whose direction from the body is closest in angle to the king
                // wins. For example, with the king to the right, a point at 10 degrees beats one
                // at 100.
                spawn = spawnPoints.Where(t => t.GetInteger(SpawnAnimatorStatus) == 1).OrderBy(t => Vector2.Angle(KingVariables._theKing.transform.position - transform.position, t.transform.position - transform.position)).FirstOrDefault();

                // Polls once per frame while no point is loaded, for example when all are spent
                // and no Reload is running.
                yield return null;
            } while (spawn == null);

            _animator.SetInteger("status", (int)BrarolioStatusAISkeleton.Attack);

            yield return new WaitForSeconds(0.5f);

            _shotCounts++;

            // On shots 1 to 3 the animator is sent back to Idle after half a second. On shot 4 it
            // switches to the heavy attack status instead until Reload resets it.
            if (_shotCounts != MissileSpawnsCount)
            {
                StartCoroutine(gotoIdle());
            }

            spawn.SetInteger(SpawnAnimatorStatus, 0);

            Quaternion rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, KingVariables._theKing.transform.position - spawn.transform.position), Vector3.forward);
            MissileController missile = Instantiate(missilePrefab, spawn.transform.position, rotation);
            missile.Target = KingVariables._theKing.transform;

            if (_characterSoulContainer != null)
            {
                missile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
            }

            shotFeedbacks?.PlayFeedbacks();

            if (_shotCounts == MissileSpawnsCount)
            {
                animator.SetInteger("status", (int)BrarolioStatusAISkeleton.GiantHeavyAttack);

                // The loop yields until Reload finishes, so the next cooldown starts only after
                // the ring refills and the count is back to zero.
                yield return _reloadCoroutine = StartCoroutine(Reload());
            }
        } while (isActiveAndEnabled);
    }

    private IEnumerator gotoIdle()
    {
        yield return new WaitForSeconds(0.5f);
        animator.SetInteger("status", (int)BrarolioStatusAISkeleton.Idle);
    }

    private IEnumerator Reload()
    {
        yield return new WaitForSeconds(spawnsReloadTime);
        animator.SetInteger("status", (int)BrarolioStatusAISkeleton.Idle);
        reloadFeedbacks?.PlayFeedbacks();
        _shotCounts = 0;

        foreach (Animator spawnPoint in spawnPoints)
        {
            if (spawnPoint.GetInteger(SpawnAnimatorStatus) == 0)
            {
                spawnPoint.SetInteger(SpawnAnimatorStatus, 1);
            }
        }
    }
}
