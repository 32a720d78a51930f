/*
 * Drives a flying enemy that carries a ring of cannons. Action starts AttackCoroutine, which
 * leaves the patrol state, follows a FlySafeZone and, every timeToAttack seconds, fires every
 * cannon that is aiming. It repeats while the player stays in range, then waits 1 s and restores
 * patrol. While _attacking is set, Update picks the cannon whose rest direction is closest to the
 * king and makes it and its two neighbours in the array aim, wrapping at both ends. When the
 * attack ends, Update stops all cannons aiming once. The eye turns up to 25° toward the king while
 * the player is in range and eases back otherwise.
 */
using System.Collections;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class TongueBallEnemyController : IController {
    #region Variables
    
    [SerializeField, BoxGroup("Patrol"), Header("Settings")] private float patrolSpeed;
    [SerializeField, BoxGroup("Patrol"), Header("Feedbacks")] private MMFeedbacks patrolFeedbacks;
    [SerializeField, BoxGroup("Search"), Header("Settings")] private float searchSpeed;
    [SerializeField, BoxGroup("Search")] private FlySafeZoneConfig safeZoneConfig;
    [SerializeField, BoxGroup("Search"), Header("References")] private Transform eye;
    [SerializeField, BoxGroup("Search"), Header("Feedbacks")] private MMFeedbacks searchFeedbacks;
    [SerializeField, BoxGroup("Attack"), Header("References")] private TongueBallCannonController[] cannons;
    [SerializeField, BoxGroup("Attack"), Header("Settings")] private float timeToAttack;

    private FlySafeZone _flySafeZone;
    
    /// <summary>
    /// Set by AttackCoroutine. Update reads it to choose the aiming cannons.
    /// </summary>
    private bool _attacking;
    /// <summary>
    /// Records that cannons were told to aim, so StopAim is sent to all of them only once after an
    /// attack.
    /// </summary>
    private bool _aiming;
    private Vector2 _currentEyeRotation;

    protected IEnumerator Start() {
        base.Start();
        yield return null;
        
        _flySafeZone = new FlySafeZone(this, safeZoneConfig, KingVariables._theKing.transform);
        
        aiBrain.TransitionToState("Patrol");
        characterFly.FlySpeed = patrolSpeed;
        patrolFeedbacks.Play(true);
    }
    
    #endregion

    #region Controller Functions

    public string AnimatorStatus { get; set; }

    protected override void Update() {
        base.Update();

        if (_attacking) {
            _aiming = true;
            
            var playerPosition = KingVariables._theKing.transform.position - transform.position;
            // Larger than any Vector2.Angle, which is at most 180, so the first cannon always
            // becomes the minimum. An empty array leaves -1 and skips aiming.
            var minAngle = 10000f;
            var minIndex = -1;
            for (var i = 0; i < cannons.Length; i++) {
                var angle = Vector2.Angle(Quaternion.AngleAxis(cannons[i].InitialAngle, Vector3.forward) * Vector2.right, playerPosition);
                if (angle < minAngle) {
                    minAngle = angle;
                    minIndex = i;
                }
                // Every cannon is told to stop, then the chosen ones are told to start again in
                // the same frame, so only those end the frame aiming.
                cannons[i].StopAim();
            }

            if (minIndex >= 0) {
                cannons[minIndex].StartAim();
                // Neighbours wrap around the array. With 6 cannons, index 5 aims 5, 0 and 4, and
                // index 0 aims 0, 1 and 5. With a single cannon, all three calls hit index 0.
                if (minIndex + 1 >= cannons.Length) {
                    cannons[0].StartAim();
                } else {
                    cannons[minIndex+1].StartAim();
                }
                if (minIndex - 1 < 0) {
                    cannons[^1].StartAim();
                } else {
                    cannons[minIndex-1].StartAim();
                }
            }
        } else if (_aiming) {
            _aiming = false;
            foreach (var cannon in cannons) {
                cannon.StopAim();
            }
        }
        
        if (playerInRange) {
            // A unit direction scaled by 25, which becomes the eye's tilt in degrees.
            Vector2 newEyeRotation = ((KingVariables._theKing.transform.position - transform.position).normalized) * 25;
            _currentEyeRotation = Vector2.Lerp(_currentEyeRotation, newEyeRotation, 5.0f * Time.deltaTime);
        } else {
            _currentEyeRotation = Vector2.Lerp(_currentEyeRotation, Vector2.zero, 5.0f * Time.deltaTime);
        }

        // Rotating the offset by -90° about z turns it into Euler angles. A king to the right,
        // (25,0), gives y = -25, and a king above, (0,25), gives x = 25.
        eye.eulerAngles = Quaternion.AngleAxis(-90f, Vector3.forward) * _currentEyeRotation;
    }

    public override void Action() {
        base.Action();
        
        if (_attacking) {
            return;
        }
        
        StartCoroutine(AttackCoroutine());
    }

    private IEnumerator AttackCoroutine() {
        _attacking = true;
        
        aiBrain.TransitionToState("NoPatrol");
        characterFly.FlySpeed = searchSpeed;
        patrolFeedbacks.Stop(true);
        searchFeedbacks.Play(true);
        _flySafeZone.Start();

        // The do-while fires at least one volley after timeToAttack, even if the player leaves
        // during the first wait. Range is checked after each volley.
        do {
            yield return new WaitForSeconds(timeToAttack);

            foreach (var cannon in cannons) {
                if (cannon.Aiming) {
                    cannon.Shoot();
                }
            }
        } while (PlayerInRange);

        // Only after this 1 s pause does _attacking clear, so the cannons stop aiming at the same
        // moment patrol resumes.
        yield return new WaitForSeconds(1f);
        
        aiBrain.TransitionToState("Patrol");
        _flySafeZone.Stop();
        characterFly.FlySpeed = patrolSpeed;
        searchFeedbacks.Stop(true);
        patrolFeedbacks.Play(true);
        
        _attacking = false;
    }

    protected override void OnEnemyDeath() {
        base.OnEnemyDeath();

        StopAllCoroutines();
        
        // The flags are cleared so Update stops selecting cannons. _aiming is cleared as well, so
        // no final StopAim pass runs.
        _attacking = false;
        _aiming = false;
        
        _flySafeZone.Stop();
        characterFly.FlySpeed = 0.0f;
        
        corgiController.GravityActive(false);
        corgiController.SetForce(Vector2.zero);
        
        characterAnimator.SetInteger(AnimatorStatus, -1);
        
        patrolFeedbacks.Stop();
        searchFeedbacks.Stop();
        
        StartCoroutine(DelayedDeath());
    }
    
    private IEnumerator DelayedDeath() {
        yield return null;
        corgiController.GravityActive(false);
        corgiController.SetForce(Vector2.zero);
        characterFly.FlySpeed = 0.0f;
        yield return new WaitForSeconds(1.8f);
        autoRespawn.Kill();
    }

    protected override void OnEnemyRevive() {
        base.OnEnemyRevive();
        corgiController.GravityActive(true);
        characterFly.FlySpeed = patrolSpeed;
        characterAnimator.SetInteger(AnimatorStatus, 1);
        aiBrain.TransitionToState("Patrol");
        patrolFeedbacks.Play(true);
    }
    
    #endregion
}
