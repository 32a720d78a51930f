/*
 * Runs a timed boss sequence and a separate death sequence, and removes the parent object at the
 * end of either. On start it subscribes to its Health's death event and plays a casting animation.
 * After a delay it plays a warning feedback, becomes invulnerable, spawns an explosion, enables
 * the explosion collider and removes the parent. If the boss dies first, the timed sequence is
 * stopped, and a ring of bouncing missiles is fired before the parent is removed.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class FakeGeneralBossController : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private Health health;
    [SerializeField] private BouncingMissileController projectilePrefab;
    [SerializeField] private MMFeedbacks warning;
    [SerializeField] private GameObject explosionPrefab;
    [SerializeField] private CircleCollider2D explosionCollider;
    [SerializeField] private int numberOfProjectiles = 20;
    public float timeCastingBeforeWarning = 3f;
    public float timeWarning = 1f;

    private static readonly int Status = Animator.StringToHash("status");
    /// <summary>
    /// Kept so the death sequence can stop this exact coroutine.
    /// </summary>
    private Coroutine _initCoroutine;
    
    
    
    private void Start()
    {
        health.OnDeath += OnDeath;

        _initCoroutine = StartCoroutine(InitCoroutine());
    }

    private IEnumerator InitCoroutine()
    {
        animator.SetInteger(Status, 1);
        yield return new WaitForSeconds(timeCastingBeforeWarning);
        warning.Play(true);
        yield return new WaitForSeconds(timeWarning);
        health.Invulnerable = true;
        Instantiate(explosionPrefab, transform.position, Quaternion.identity);
        explosionCollider.enabled = true;
        animator.SetInteger(Status, 0);
        yield return new WaitForSeconds(0.5f);
        // Destroying the parent also destroys this component, which ends the coroutine and
        // triggers OnDestroy.
        Destroy(transform.parent.gameObject);
    }

    public void OnDeath()
    {
        StartCoroutine(OnDeathCoroutine());
    }
    
    private IEnumerator OnDeathCoroutine()
    {
        // Stops the timed sequence so it cannot set invulnerability or remove the parent while the
        // death animation plays.
        StopCoroutine(_initCoroutine);
        animator.SetInteger(Status, 2);
        yield return new WaitForSeconds(1f);
        // The missiles are spaced evenly around a full circle, so with 20 missiles each is 18
        // degrees from the next.
        var angle = 360f / numberOfProjectiles;
        var angleHorizontal = 0f;
        for (var i = 0; i < numberOfProjectiles; i++)
        {
            // Rotates the right vector about the Z axis, so 0 degrees points right and 90 degrees
            // points up.
            var dir = Quaternion.AngleAxis(angleHorizontal, Vector3.forward) * Vector2.right;
            // Each missile spawns 2 units out along its own direction.
            var projectile = Instantiate(projectilePrefab, transform.position + dir * 2, Quaternion.identity);
            projectile.MoveDirection = dir;
            projectile.Speed = 13;
            angleHorizontal += angle;
        }
        Destroy(transform.parent.gameObject);
    }
    
    private void OnDestroy()
    {
        health.OnDeath -= OnDeath;
    }
}
