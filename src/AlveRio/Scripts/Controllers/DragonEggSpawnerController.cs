/*
 * Spawns enemies from an egg while its controller is active. It limits how many spawned enemies
 * count as alive near the spawn point, and clears them all when the character in
 * KingVariables._Character is totally dead. Action starts the Spawn loop once, and the exit,
 * optimizer and death hooks stop it and clear _spawnCoroutine, so a later Action can restart it.
 * Spawn registers each new enemy in _enemiesTracking and enemyList. Update then moves each enemy
 * in or out of the alive count by its distance to spawnPoint, and ResetEgg destroys everything in
 * enemyList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;
using Random = System.Random;

public class DragonEggSpawnerController : IController
{
    private static readonly int AnimatorSpawn = Animator.StringToHash("Spawn");
    private static readonly int AnimatorRespawn = Animator.StringToHash("Respawn");
    private static readonly int AnimatorDead = Animator.StringToHash("Dead");

    /// <summary>
    /// Spawn waits while _enemiesAlive is at or above this value.
    /// </summary>
    [SerializeField] private float maxEnemiesAlive;

    [SerializeField] private float spawnCoolDown;
    [SerializeField] private float trackingRadius;
    [SerializeField] private Transform spawnPoint;

    [SerializeField] private bool addForce;
    [SerializeField, ShowIf("addForce")] private float force;

    [SerializeField, MinMaxSlider(-360, 360), ShowIf("addForce")]
    private Vector2 forceAngleRange;

    [SerializeField] private float spotAvoidFallingTime = 3f;


    [SerializeField] private EnemyConfig[] enemies;

    [Header("Feedbacks")] [SerializeField] private MMFeedbacks growEnemyFeedbacks;
    [SerializeField] private MMFeedbacks spawnEnemyFeedbacks;

    private int _enemiesAlive;

    /// <summary>
    /// Maps each spawned enemy's Health to whether it is counted in _enemiesAlive. The count equals
    /// the number of true entries.
    /// </summary>
    private readonly Dictionary<Health, bool> _enemiesTracking = new Dictionary<Health, bool>();
    private Coroutine _spawnCoroutine;
    private EnemyConfig _lastEnemy;

    /// <summary>
    /// Every spawned enemy object, kept so ResetEgg can destroy them.
    /// </summary>
    List<GameObject> enemyList = new List<GameObject>();
    
    protected override void Update()
    {
        base.Update();

        // Iterates a copy, so entries can be removed or changed inside the loop.
        foreach (var kvp in _enemiesTracking.ToList())
        {
            var inside = kvp.Value;

            if (inside)
            {
                // A destroyed or dead counted enemy gives back its slot and leaves the map.
                if (!kvp.Key || !kvp.Key.IsAlive)
                {
                    _enemiesAlive--;
                    _enemiesTracking.Remove(kvp.Key);
                    continue;
                }

                var distance = Vector2.Distance(spawnPoint.position, kvp.Key.transform.position);
                // An enemy farther than trackingRadius frees its slot but stays tracked, e.g. with
                // radius 5, an enemy 6 units away no longer counts. At exactly the radius, neither
                // branch changes its state.
                if (!(distance > trackingRadius)) continue;

                _enemiesAlive--;
                _enemiesTracking[kvp.Key] = false;
            }
            else
            {
                // A destroyed uncounted enemy is dropped without touching the count, because it
                // was never counted.
                if (!kvp.Key)
                {
                    _enemiesTracking.Remove(kvp.Key);
                    continue;
                }

                var distance = Vector2.Distance(spawnPoint.position, kvp.Key.transform.position);
                // An uncounted enemy that walks back inside the radius takes a slot again.
                if (!(distance < trackingRadius)) continue;

                _enemiesAlive++;
                _enemiesTracking[kvp.Key] = true;
            }
        }

        if (CharacterStates.CharacterConditions.Dead == KingVariables._Character.ConditionState.CurrentState
            && KingVariables._Character.TotalDie)
        {
            // Starts a new ResetEgg on every frame while this condition holds.
            StartCoroutine(ResetEgg());
        }
    }

    IEnumerator ResetEgg()
    {
        // Destroyed enemies are removed from _enemiesTracking on a later Update pass, which also
        // decrements the count for those still counted.
        foreach (var VARIABLE in enemyList)
        {
            Destroy(VARIABLE);
        }

        enemyList = new List<GameObject>();


        // Disables the AI brain for 3 seconds after the spawn loop is stopped, then enables it
        // again.
        aiBrain.enabled = false;

        if (_spawnCoroutine != null)
        {
            StopCoroutine(_spawnCoroutine);
            _spawnCoroutine = null;
        }


        yield return new WaitForSeconds(3f);

        aiBrain.enabled = true;
    }

    public override void Action()
    {
        base.Action();

        if (_spawnCoroutine == null)
        {
            // Keeps the handle, so repeated Action calls do not start a second loop.
            _spawnCoroutine = StartCoroutine(Spawn());
        }
    }

    public override void OnControllerExit()
    {
        base.OnControllerExit();

        if (_spawnCoroutine != null)
        {
            StopCoroutine(_spawnCoroutine);
            _spawnCoroutine = null;
        }
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();

        // Also stops StopAvoidFalling and CancelKnockBack, so enemies mid-timer keep AvoidFalling
        // off or knockback immunity on.
        StopAllCoroutines();
        _spawnCoroutine = null;
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        characterAnimator.SetTrigger(AnimatorRespawn);
    }

    protected override void OnEnemyReset()
    {
        base.OnEnemyReset();
        characterAnimator.SetTrigger(AnimatorRespawn);
    }

    public override void OnOptimizerTurnOff()
    {
        base.OnOptimizerTurnOff();

        if (_spawnCoroutine != null)
        {
            StopCoroutine(_spawnCoroutine);
            _spawnCoroutine = null;
        }
    }

    private IEnumerator Spawn()
    {
        do
        {
            yield return new WaitWhile(() => _enemiesAlive >= maxEnemiesAlive);

            yield return new WaitForSeconds(spawnCoolDown);

            // Shuffles the configs by random Guid keys and takes one that differs from the last
            // pick. With a single config, the filter leaves nothing and the last one is reused. On
            // the first pass _lastEnemy is null, so every config qualifies.
            var enemy = enemies.Where(e => e != _lastEnemy).OrderBy(e => Guid.NewGuid()).FirstOrDefault() ?? _lastEnemy;

            _lastEnemy = enemy;

            growEnemyFeedbacks?.PlayFeedbacks();
            characterAnimator.SetBool(AnimatorSpawn, true);

            yield return new WaitForSeconds(1.2f);

            var enemyHealth = Instantiate(enemy.enemy, spawnPoint.position, Quaternion.identity);

            enemy.spawnFeedbacks?.PlayFeedbacks();

            if (addForce)
            {
                var corgi = enemyHealth.GetComponentInChildren<CorgiController>();
                if (corgi != null)
                {
                    // Uses one of the two range endpoints with equal chance, not a value in
                    // between.
                    var forceAngle = UnityEngine.Random.Range(0, 2) == 0 ? forceAngleRange.x : forceAngleRange.y;
                    // Rotates (force, 0) about Z, e.g. force 10 at 135 degrees gives about (-7.07,
                    // 7.07), up and to the left.
                    var vectorForce = Quaternion.AngleAxis(forceAngle, Vector3.forward) * (Vector3) new Vector2(force, 0);

                    corgi.SetForce(vectorForce);

                    // Only angles strictly between 90 and 180 turn the enemy left. It waits one
                    // frame before flipping the model.
                    if (forceAngle > 90f && forceAngle < 180f)
                    {
                        enemyHealth.GetComponent<Character>().Face(Character.FacingDirections.Left);

                        yield return null;

                        enemyHealth.GetComponent<Character>().FlipModel();
                    }
                }
            }

            var autoRespawn = enemyHealth.GetComponentInChildren<AutoRespawn>();
            if (autoRespawn != null)
            {
                // Removes AutoRespawn from the spawned enemy.
                Destroy(autoRespawn);
            }

            // Turns AvoidFalling off on the spawned enemy for spotAvoidFallingTime seconds.
            StartCoroutine(
                StopAvoidFalling(enemyHealth.GetComponent<AIActionPatrolAeternum>()));

            StartCoroutine(
                CancelKnockBack(enemyHealth));

            // New enemies start counted as inside.
            _enemiesTracking[enemyHealth] = true;
            _enemiesAlive++;

            enemyList.Add(enemyHealth.gameObject);

            spawnEnemyFeedbacks?.PlayFeedbacks();

            yield return new WaitForSeconds(0.5f);
            characterAnimator.SetBool(AnimatorSpawn, false);
        } while (isActiveAndEnabled);
    }

    IEnumerator StopAvoidFalling(AIActionPatrolAeternum patrolComponent)
    {
        patrolComponent.AvoidFalling = false;

        yield return new WaitForSeconds(spotAvoidFallingTime);
        patrolComponent.AvoidFalling = true;
    }

    IEnumerator CancelKnockBack(Health enemyHealth)
    {
        enemyHealth.ImmuneToKnockback = true;
        yield return new WaitForSeconds(2);
        enemyHealth.ImmuneToKnockback = false;
    }

    /// <summary>
    /// Draws a green dot at spawnPoint and the tracking radius. When addForce is set, it also draws
    /// 10-unit magenta lines along the two angles Spawn can use.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        var pos = spawnPoint.position;

        Gizmos.color = Color.green;
        Gizmos.DrawSphere(pos, 0.2f);
        Gizmos.DrawWireSphere(pos, trackingRadius);

        if (addForce)
        {
            Gizmos.color = Color.magenta;

            Gizmos.DrawLine(pos, pos + Quaternion.AngleAxis(forceAngleRange.x, Vector3.forward) * new Vector3(10, 0));
            Gizmos.DrawLine(pos, pos + Quaternion.AngleAxis(forceAngleRange.y, Vector3.forward) * new Vector3(10, 0));
        }
    }

    /// <summary>
    /// Inspector entry pairing an enemy prefab with the feedbacks played when it is spawned.
    /// </summary>
    [Serializable]
    private class EnemyConfig
    {
        public Health enemy;

        public MMFeedbacks spawnFeedbacks;
    }
}
