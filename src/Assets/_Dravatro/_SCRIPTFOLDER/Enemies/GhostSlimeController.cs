/*
 * Drives a slime enemy that walks on the floor or the ceiling, leaves a crystal trail, and fires
 * missiles targeted at the King. Once its health falls to a threshold, it stops, explodes and
 * fires a final three-missile volley. Start sets up orientation and starts the Attack coroutine,
 * which loops while the component is active and enabled. Update polls every frame to keep one
 * DropCrystal wait pending, to derive the death threshold and to switch from ceiling to floor when
 * ceiling contact is lost. The death flow is split between OnSlimeDeadCoroutine and the Health
 * OnDeath event, which share alreadyExploded so the explosion feedback plays once per life;
 * OnRevive resets these per-life flags.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

public class GhostSlimeController : MonoBehaviour
{
    /// <summary>
    /// Replaces the patrol's hole detection offset while walking on the ceiling; WalkOnFloor sets
    /// it back to zero.
    /// </summary>
    public Vector3 HoleDetectionOffsetIfCeilingWalking = new Vector3(0, 0, 0);

    [SerializeField] private bool ceilingWalking;
    [SerializeField] private Transform model;
    /// <summary>
    /// Health to lose before the explode sequence starts, added to a zone-level term in Update to
    /// form _minHealth.
    /// </summary>
    [SerializeField] private float healthPointsToDie;
    /// <summary>
    /// Seconds from the start of the death sequence to the forced Kill, unless the slime or the
    /// King dies first.
    /// </summary>
    [SerializeField] private float timeToExplode = 2f;
    
    [Header("Attack")]
    
    [SerializeField] private float distanceToAttack;
    /// <summary>
    /// Time from the King entering range to each shot, including the fixed 0.6 s charge feedback
    /// just before firing.
    /// </summary>
    [SerializeField] private float shotCooldown;
    /// <summary>
    /// Window after the first shot in which a second shot is still tried, and also the pause after
    /// that second shot.
    /// </summary>
    [SerializeField] private float reloadDuration;

    [SerializeField] private Transform projectile1Spawn;
    [SerializeField] private Transform projectile2Spawn;

    [SerializeField] private MMFeedbacks projectile1ChargeShootFeedbacks;
    [SerializeField] private MMFeedbacks projectile2ChargeShootFeedbacks;
    [SerializeField] private MissileController projectilePrefab;
    [SerializeField] private Transform _crystalInstantiationPos;
    [SerializeField] private GameObject _crystalTrail;
    [SerializeField] private GameObject _crystalTrailCeiling;
    [SerializeField] private GameObject _smokeSlime;
    /// <summary>
    /// Delay before each crystal spawns; only one drop is waiting at any time.
    /// </summary>
    [SerializeField] private float timeBetweenDropCrystal;

    [Header("Crystal Trail")] 
    
    [SerializeField] private bool haveTrail = true;

    [Header("Feedbacks")]
    
    [SerializeField] MMFeedbacks stepsFeedbacks;
    [SerializeField] private MMFeedbacks deathFeedbacks;
    [SerializeField] private MMFeedbacks explosionFeedbacks;
    [SerializeField] private MMFeedbacks patrolFeedbacks;
    /// <summary>
    /// True when no DropCrystal is waiting; DropCrystal sets it back after spawning and Update
    /// clears it at the end of every frame.
    /// </summary>
    private bool _canDrop = true;
    private CorgiController _corgiController;
    private AIActionPatrolAeternum _aiActionPatrolAeternum;
    private Character _character;
    private Health _health;
    /// <summary>
    /// Set once the explosion feedback has played in this life; shared by OnDeath and
    /// OnSlimeDeadCoroutine and cleared by OnRevive.
    /// </summary>
    private bool alreadyExploded;
    private static readonly int AnimatorProjectile1 = Animator.StringToHash("Projectile1");
    private static readonly int AnimatorProjectile2 = Animator.StringToHash("Projectile2");
    /// <summary>
    /// Becomes true on the first frame of ceiling contact, so a fall is detected only after the
    /// slime has actually touched the ceiling.
    /// </summary>
    private bool _canCheckFalling;
    /// <summary>
    /// Guards OnSlimeDeadCoroutine, which Update starts again every frame while health is at or
    /// below the threshold.
    /// </summary>
    private bool exploding;
    private float _randomFlip;
    private Animator _animator;
    private float _startSpeed;
    private Coroutine _attackCoroutine;
    /// <summary>
    /// Health at or below which the explode sequence starts; a value of zero or below means it is
    /// not computed yet.
    /// </summary>
    private float _minHealth;

    private void Awake()
    {
        _corgiController = GetComponent<CorgiController>();
        _aiActionPatrolAeternum = GetComponent<AIActionPatrolAeternum>();
        _character = GetComponent<Character>();
        _health = GetComponent<Health>();
        _animator = GetComponent<Animator>();
    }

    private void Start()
    {
        // SlimeDeath is set here and on revive, and cleared just before the forced Kill in
        // OnSlimeDeadCoroutine.
        _health.SlimeDeath = true;
        _animator.SetBool(AnimatorProjectile1, true);
        _animator.SetBool(AnimatorProjectile2, true);
        if (model && _corgiController)
        {
            if (ceilingWalking)
                WalkOnCeil();
        }

        if (_character)
        {
            // Flips the model horizontally when the spawn direction differs from the initial
            // facing; the two values are compared by their names as strings.
            if (!_character.InitialFacingDirection.ToString().Equals(_character.DirectionOnSpawn.ToString()))
            {
                var localScale = model.localScale;
                localScale.x *= -1;
                model.localScale = localScale;
            }
            
        }
        
        // Stored so OnRevive can restore the speed that OnSlimeDeadCoroutine sets to zero.
        _startSpeed = GetComponent<CharacterHorizontalMovement>().MovementSpeed;
        _health.OnRevive += OnRevive;
        _health.OnDeath += OnDeath;
        if (_attackCoroutine == null)
            _attackCoroutine = StartCoroutine(Attack());
    }

    private void OnRevive()
    {
        // This also ends any waiting DropCrystal or death coroutine; the flags reset below let
        // Update start them again.
        StopAllCoroutines();
        GetComponent<AIBrain>().BrainActive = true;
        _health.SlimeDeath = true;
        _animator.enabled = true;
        _animator.SetBool(AnimatorProjectile1, true);
        _animator.SetBool(AnimatorProjectile2, true);
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = _startSpeed;
        alreadyExploded = false;
        exploding = false;
        _canDrop = true;
        // A new Attack loop starts only when the handle is null, which OnDeath ensures by clearing
        // it.
        if (_attackCoroutine == null)
            _attackCoroutine = StartCoroutine(Attack());
    }

    private void OnDeath()
    {
        // Stops shooting, then plays the explosion unless OnSlimeDeadCoroutine already did, for
        // example when the slime is killed before its timer ran out.
        if (_attackCoroutine != null)
        {
            StopCoroutine(_attackCoroutine);
            _attackCoroutine = null;
        }
        
        patrolFeedbacks?.StopFeedbacks();
        
        if (!alreadyExploded)
        {
            alreadyExploded = true;
            deathFeedbacks.StopFeedbacks();
            explosionFeedbacks.PlayFeedbacks();
        }
    }

    private void WalkOnCeil()
    {
        _aiActionPatrolAeternum.HoleDetectionOffset = HoleDetectionOffsetIfCeilingWalking;
        // Positive gravity pulls the controller up onto the ceiling, and the model is mirrored
        // vertically to match.
        _corgiController.Parameters.Gravity = Mathf.Abs(_corgiController.Parameters.Gravity);
        var localScale = model.localScale;
        localScale.y = -Mathf.Abs(localScale.y);
        model.localScale = localScale;
        // Moves the crystal spawn point above the body, so a local y of -0.5 becomes 2.5; the
        // smoke object is moved the same way, by 1.
        var position = _crystalInstantiationPos.localPosition;
        position.y = Mathf.Abs(position.y);
        position.y += 2;
        _crystalInstantiationPos.localPosition = position;
        var localPosition = _smokeSlime.transform.localPosition;
        localPosition.y = Mathf.Abs(localPosition.y);
        localPosition.y+=1;
        _smokeSlime.transform.localPosition = localPosition;
    }
    
    private void WalkOnFloor()
    {
        _aiActionPatrolAeternum.HoleDetectionOffset = Vector3.zero;
        // Reverses WalkOnCeil: gravity points down again and the spawn points go below the body,
        // so a crystal y of 2.5 becomes -4.5.
        _corgiController.Parameters.Gravity = -Mathf.Abs(_corgiController.Parameters.Gravity);
        var localScale = model.localScale;
        localScale.y = Mathf.Abs(localScale.y);
        model.localScale = localScale;
        var position = _crystalInstantiationPos.localPosition;
        position.y = -Mathf.Abs(position.y);
        position.y -= 2;
        _crystalInstantiationPos.localPosition = position;
        var localPosition = _smokeSlime.transform.localPosition;
        localPosition.y = -Mathf.Abs(localPosition.y);
        localPosition.y-=1;
        _smokeSlime.transform.localPosition = localPosition;
    }

    private void Update()
    {
        // Because _canDrop is cleared at the end of every frame, a new DropCrystal starts only
        // after the previous one has set it back to true.
        if (_canDrop)
            StartCoroutine(DropCrystal());
        if (_minHealth <= 0)
        {
            // Threshold = MaximumHealth - (healthPointsToDie + zoneLevel^(2 + mobsLifeModifier));
            // for example 100 - (10 + 3^2) = 81. While the result is zero or below, it is
            // recomputed every frame.
            _minHealth = _health.MaximumHealth - (healthPointsToDie + Mathf.Pow(PersistentSingleton<GameManager>.Instance.CurrentSceneConfig.zoneLevel, 2 + PersistentSingleton<GameManager>.Instance.mobsLifeModifier));
        }
        // Runs every frame while health is at or below the threshold; the exploding flag makes
        // each later start exit at once.
        if (_health && _health.CurrentHealth <= _minHealth)
        {
            _canDrop = false;
            StartCoroutine(OnSlimeDeadCoroutine());
        }

        if (!_health)
        {
            StopAllCoroutines();
        }
        
        _canDrop = false;
        CheckFalling();
    }

    private void CheckFalling()
    {
        // Once a ceiling walker has touched the ceiling, the first frame without ceiling contact
        // switches it to floor walking; ceilingWalking is not set back to true anywhere.
        if (!ceilingWalking) return;

        if (!_canCheckFalling && _corgiController.State.IsCollidingAbove)
            _canCheckFalling = true;

        if (_canCheckFalling && !_corgiController.State.IsCollidingAbove)
        {
            ceilingWalking = false;
            WalkOnFloor();
        }
    }

    private IEnumerator Attack()
    {
        do
        {
            // Each cycle starts only once the King is within distanceToAttack.
            yield return new WaitUntil(() => Vector2.Distance(transform.position, KingVariables._theKing.transform.position) < distanceToAttack);
            // The 0.6 s charge is subtracted from this wait, so the shot fires shotCooldown after
            // the King came in range.
            yield return new WaitForSeconds(shotCooldown - 0.6f);
            projectile1ChargeShootFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(0.6f);
            var direction = (Vector2)(KingVariables._theKing.transform.position - projectile1Spawn.position);
            // Rotation about Z that turns the right axis toward the King.
            var rotation2 = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, direction), Vector3.forward);
            
            var missile = Instantiate(projectilePrefab, projectile1Spawn.position, rotation2);
            missile.Target = KingVariables._theKing.transform;
            _animator.SetBool(AnimatorProjectile1, false);
            
            #region Projectile 2 Try

            // Polls once per frame, for up to reloadDuration, for the King to be in range again.
            bool playerInRange = false;
            var endTime = Time.time + reloadDuration;
            while (!playerInRange && Time.time < endTime)
            {
                playerInRange = Vector2.Distance(transform.position, KingVariables._theKing.transform.position) < distanceToAttack;
                yield return null;
            }

            #endregion

            #region Projectile 2 Shot

            if (playerInRange)
            {
                // Subtracts the time already spent polling, so the second shot still fires
                // shotCooldown after the first; for example, with a cooldown of 2 and the King
                // found after 0.5 s, it waits 0.9 s and then charges for 0.6 s.
                yield return new WaitForSeconds(shotCooldown - 0.6f - (reloadDuration - (endTime - Time.time)));
                projectile2ChargeShootFeedbacks?.PlayFeedbacks();
                yield return new WaitForSeconds(0.6f);
                direction = (Vector2)(KingVariables._theKing.transform.position - projectile2Spawn.position);
                rotation2 = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, direction), Vector3.forward);
            
                missile = Instantiate(projectilePrefab, projectile2Spawn.position, rotation2);
                missile.Target = KingVariables._theKing.transform;
                _animator.SetBool(AnimatorProjectile2, false);
                
                #endregion
                
                // Pause after the second shot before the cycle repeats.
                yield return new WaitForSeconds(reloadDuration);
            }
            
            // Both projectile flags are reset whether or not the second shot fired.
            _animator.SetBool(AnimatorProjectile1, true);
            _animator.SetBool(AnimatorProjectile2, true);
        } while (isActiveAndEnabled);
    }
    
    private IEnumerator OnSlimeDeadCoroutine()
    {
        // Update starts this every frame below the threshold, so only the first run continues past
        // this point.
        if (exploding) yield break;
        exploding = true;
        GetComponent<AIBrain>().BrainActive = false;
        GetComponent<CharacterHorizontalMovement>().MovementSpeed = 0;
        deathFeedbacks?.PlayFeedbacks();
        var startTime = Time.time;
        // Ends after timeToExplode seconds, when the slime dies by other means, or when the King
        // is dead with TotalDie set.
        yield return new WaitUntil(() =>
            Time.time-startTime > timeToExplode ||
            !_health.IsAlive ||
            (KingVariables._Character.ConditionState.CurrentState == CharacterStates.CharacterConditions.Dead && KingVariables._Character.TotalDie));
        // Forces the kill only if the slime is still alive; alreadyExploded is set first so a
        // following OnDeath skips the explosion.
        if (_health.IsAlive && !alreadyExploded)
        {
            alreadyExploded = true;
            explosionFeedbacks.PlayFeedbacks();
            _health.SlimeDeath = false;
            _health.Kill();
        }
        _animator.enabled = false;

        // The volley below fires whichever condition ended the wait.
        yield return new WaitForSeconds(0.1f);
        // The first missile aims straight at the King.
        var direction = (Vector2)(KingVariables._theKing.transform.position - transform.position);
        var rotation2 = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, direction), Vector3.forward);
            
        var missile = Instantiate(projectilePrefab, transform.position, rotation2);
        missile.Target = KingVariables._theKing.transform;
        
        
        // The next two missiles aim above the King by one and two times the current distance, so
        // at a distance of 5 they aim 5 and 10 units up.
        direction = KingVariables._theKing.transform.position + new Vector3(0, 1*Vector2.Distance(KingVariables._theKing.transform.position, transform.position), 0) - transform.position;
        rotation2 = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, direction), Vector3.forward);
            
        missile = Instantiate(projectilePrefab, transform.position, rotation2);
        missile.Target = KingVariables._theKing.transform;
        
        direction = KingVariables._theKing.transform.position + new Vector3(0, 2*Vector2.Distance(KingVariables._theKing.transform.position, transform.position), 0) - transform.position;
        rotation2 = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, direction), Vector3.forward);
            
        missile = Instantiate(projectilePrefab, transform.position, rotation2);
        missile.Target = KingVariables._theKing.transform;
    }

    private IEnumerator DropCrystal()
    {
        // With haveTrail off, nothing sets _canDrop back, so after the first frame no further
        // drops start.
        if (haveTrail)
        {
            // The prefab is chosen when the coroutine starts, before the wait, so a switch to
            // floor walking during the wait still spawns the ceiling crystal.
            if (!ceilingWalking)
            {   
                yield return new WaitForSeconds(timeBetweenDropCrystal);
                Instantiate(_crystalTrail, _crystalInstantiationPos.position, Quaternion.identity);
                _canDrop = true;
            }
            else
            {
                yield return new WaitForSeconds(timeBetweenDropCrystal);
                Instantiate(_crystalTrailCeiling, _crystalInstantiationPos.position, Quaternion.identity);
                _canDrop = true;
            }
        }
    }
    
    private void PlayStepFeedback()
    {
        stepsFeedbacks?.PlayFeedbacks();
    }

    private void OnDrawGizmos()
    {
        // Draws the attack radius in the editor.
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, distanceToAttack);
    }
}
