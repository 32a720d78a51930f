/*
 * Drives a slingshot enemy that patrols, turns toward the king while Action reports him in range,
 * aims its body and fires a straight or parabolic projectile, then repeats. Action starts
 * CheckDistanceToPlayer, which hands over to PrepareShot. While _shooting is set, Update faces the
 * king every frame and, during the aim window, rotates enemyBody toward him; otherwise it eases
 * the body back to level. A separate CheckFalling loop started from Update, the death handler, the
 * two-second exit timer and the out-of-angle branch all clear the shared flags and return pose and
 * speed to patrol. The Status animator integer selects the pose throughout.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Serialization;

public class SlingshotShooterController : IController
{
    #region animation strings

    /// <summary>
    /// Cached hash of the animator integer that every pose change writes. 0 and 4 are the resting
    /// values for moving and stayStill enemies, and 5 is shared by the falling and hit reactions.
    /// </summary>
    private static readonly int Status = Animator.StringToHash("status");

    #endregion

    #region Serialized fields

    [Header("Patrol Settings")] [SerializeField]
    private float patrolSpeed;

    [Header("Run Away Settings")] [SerializeField]
    private float runAwaySpeed;

    [SerializeField] private float runAwayMaxDuration;

    [Header("Aim Settings")] [SerializeField]
    private float aimSpeed;

    /// <summary>
    /// Both bounds clamp the body angle in Update. maxAngle also caps the unsigned angle to the
    /// king that CheckDistanceToPlayer and PrepareShot accept before firing.
    /// </summary>
    [SerializeField] private float minAngle;
    [SerializeField] private float maxAngle;
    /// <summary>
    /// Seconds that _aiming stays true in PrepareShot, which is how long Update keeps rotating the
    /// body before the shot is released.
    /// </summary>
    [SerializeField] private float aimDuration;

    [Header("Shoot Settings")] [SerializeField]
    private float minDistance;

    [SerializeField] private float timeBetweenShoots;
    [SerializeField] private Transform projectilePosition;
    /// <summary>
    /// Picks the parabolic prefab and switches Update to distance-based elevation instead of
    /// pointing straight at the king.
    /// </summary>
    [SerializeField] private bool parabolic;
    /// <summary>
    /// Chooses status 4 instead of 0 as the resting pose wherever the controller resets.
    /// </summary>
    [SerializeField] private bool stayStill;

    [Header("References")] [SerializeField]
    private SlingshotShooterParabolicProjectile projectileParabolicPrefab;

    [SerializeField] private SlingshotShooterProjectile projectilePrefab;

    [Header("Feedbacks")] [SerializeField] private MMFeedbacks stepsFeedbacks;
    [SerializeField] private MMFeedbacks aimFeedbacks;
    [SerializeField] private MMFeedbacks shotFeedbacks;

    #endregion

    #region Private variables

    /// <summary>
    /// While false, CheckFalling cannot register a new fall; DamageSprite clears it for a moment
    /// during the hit pose.
    /// </summary>
    private bool _canCheckFalling = true;
    
    /// <summary>
    /// Looked up in children (inactive ones included), then in parents. When found, it is attached
    /// to every fired projectile through CharacterSoulContainerExtension.
    /// </summary>
    private CharacterSoulContainer _characterSoulContainer;

    private bool _falling;

    private bool _prepareShot;
    private bool _inRange;
    private bool _shooting;
    private bool _shootingTheGun;
    private bool _aiming;
    /// <summary>
    /// Set after the first aim wind-up, so later shots in the same engagement go straight to status
    /// 2. Every reset path clears it.
    /// </summary>
    private bool _skipAiming;
    private bool _checkingFalling;
    /// <summary>
    /// Raised by OnHitDamage. After landing, CheckFalling keeps the enemy down in 0.25 s steps
    /// until a step passes with no new hit.
    /// </summary>
    private bool _damaged;
    private bool _runningAway;

    private float _runAwayDuration;
    /// <summary>
    /// Unsigned angle, 0 to 180 degrees, between the facing axis and the vector to the king. It is
    /// refreshed every Update.
    /// </summary>
    private float _targetAngle;

    /// <summary>
    /// Holds Vector3.right or Vector3.left depending on which side of the king the enemy stands;
    /// FindPlayer and FindKingDirection set it.
    /// </summary>
    private Vector3 _right;
    private Vector3 _aimDirection;

    /// <summary>
    /// Rotation given to spawned projectiles: the body rotation, turned 180 degrees when facing
    /// left so the projectile's local right points toward the king.
    /// </summary>
    private Quaternion _projectileRotation;

    /// <summary>
    /// The pending delayed reset from NoAction. While it is non-null, NoAction does not schedule
    /// another.
    /// </summary>
    private Coroutine _exitCoroutine;
    
    private LayerMask _noHurtLayerMask;

    #endregion

    private Animator _animator;

    protected override void Awake()
    {
        base.Awake();
        // OnHitDamage ignores hits whose instigator matches this mask.
        _noHurtLayerMask = LayerMask.GetMask("PlayerProjectiles");
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
    }

    protected override void Start()
    {
        base.Start();
        _animator = GetComponent<Animator>();
        if (!stayStill)
        {
            _animator.SetInteger(Status, 0);
        }
        else
        {
            _animator.SetInteger(Status, 4);
        }

        characterHorizontalMovement.MovementSpeed = patrolSpeed;

        // These subscriptions drive the reset on death, the restore on revive and the hit
        // reaction.
        health.OnDeath += OnDeath;
        health.OnRevive += OnRevive;
        health.OnHitDamage += OnHitDamage;
    }

    private void OnRevive()
    {
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        character.FlipModelOnDirectionChange = true;
        _animator.enabled = true;
        
    }

    private void OnDeath()
    {
        StopAllCoroutines();
        if (stepsFeedbacks != null)
        {
            stepsFeedbacks.StopFeedbacks();
        }

        if (aimFeedbacks != null)
        {
            aimFeedbacks.StopFeedbacks();
        }

        if (shotFeedbacks != null)
        {
            shotFeedbacks.StopFeedbacks();
        }
        _canCheckFalling = true;
        _prepareShot = false;
        _inRange = false;
        _shooting = false;
        _shootingTheGun = false;
        _aiming = false;
        _skipAiming = false;
        _checkingFalling = false;
        _runningAway = false;
        _damaged = false;
        if (!stayStill)
        {
            _animator.SetInteger(Status, 0);
        }
        else
        {
            _animator.SetInteger(Status, 4);
        }
        // Disabling the animator freezes the pose until OnRevive enables it again.
        _animator.enabled = false;
        
    }

    #region Ai methods

    public override void Action()
    {
        // Set on every call so Update keeps copying the king's offset into _aimDirection.
        _inRange = true;

        // A new Action cancels the exit scheduled by NoAction, so a short gap out of range does
        // not reset an engagement.
        if (_exitCoroutine != null)
        {
            StopCoroutine(_exitCoroutine);
            _exitCoroutine = null;
        }

        // A new cycle starts only when no stage is running; otherwise the call just refreshes
        // _inRange.
        if (!_falling && !_shooting && !_aiming && !_prepareShot)
        {
            StartCoroutine(CheckDistanceToPlayer());
        }
    }

    public override void NoAction()
    {
        // No exit is scheduled while the king is temporarily invulnerable or while one is already
        // pending.
        if (KingVariables._health.TemporaryInvulnerable || _exitCoroutine != null) return;
        _inRange = false;
        _exitCoroutine = StartCoroutine(ExitCoroutine());
    }

    private IEnumerator ExitCoroutine()
    {
        // The enemy must stay two seconds out of range before everything resets; an Action inside
        // that window stops this coroutine.
        yield return new WaitForSeconds(2);
        // This also stops the falling loop; _checkingFalling is cleared below, so Update starts a
        // fresh loop next frame. The rest of this method still runs because it has no further
        // yield.
        StopAllCoroutines();
        _canCheckFalling = true;
        _falling = false;
        _prepareShot = false;
        _inRange = false;
        _shooting = false;
        _shootingTheGun = false;
        _aiming = false;
        _skipAiming = false;
        _checkingFalling = false;
        _runningAway = false;
        _damaged = false;
        // Uses Unity's object-to-bool conversion, so this is true only when the animator exists
        // and has not been destroyed.
        if (!!_animator)
        {
            if (!stayStill)
            {
                _animator.SetInteger(Status, 0);
            }
            else
            {
                _animator.SetInteger(Status, 4);
            }
        }
        characterHorizontalMovement.MovementSpeed = patrolSpeed;
        character.FlipModelOnDirectionChange = true;
    }

    #endregion

    protected override void Update()
    {
        base.Update();

        // Restarts the falling loop whenever it has ended or been stopped by a reset.
        if (!_checkingFalling)
        {
            _checkingFalling = true;
            StartCoroutine(CheckFalling());
        }

        // Out of range, _aimDirection keeps its last value.
        if (_inRange)
        {
            _aimDirection = KingVariables._theKing.transform.position - enemyBody.transform.position;
        }

        // Computed every frame whether or not a shot is running, so the coroutines can simply poll
        // it.
        _targetAngle = Vector3.Angle(_right, _aimDirection);

        if (_shooting)
        {
            // Keeps the facing, _right and _projectileRotation current for the whole shot, not
            // just the aim window.
            FindPlayer();

            if (_aiming)
            {
                Quaternion initialRotation = enemyBody.transform.rotation;

                float angle = 0;

                // Parabolic elevation grows with distance and reaches maxAngle at 5 units. With
                // maxAngle 60 and the king 2.5 units away the angle is 30, or -30 when facing
                // left. Lerp clamps its factor, so any distance beyond 5 gives the full value.
                if (parabolic)
                {
                    if (_right == Vector3.right)
                    {
                        angle = Mathf.Lerp(0, maxAngle, _aimDirection.magnitude / 5);
                    }
                    else
                    {
                        angle = Mathf.Lerp(0, -maxAngle, _aimDirection.magnitude / 5);
                    }
                }
                else
                {
                    // Straight shots use the signed angle from the facing axis to the king.
                    angle = Vector3.SignedAngle(_right, _aimDirection, Vector3.forward);
                }

                // The minAngle to maxAngle clamp applies to both modes, so a negative parabolic
                // value below minAngle is raised to minAngle.
                Quaternion targetRotation =
                    Quaternion.AngleAxis(Mathf.Clamp(angle, minAngle, maxAngle), Vector3.forward);

                // RotateTowards limits the turn to aimSpeed degrees per second, so a short
                // aimDuration can end before the target rotation is reached.
                enemyBody.transform.rotation =
                    Quaternion.RotateTowards(initialRotation, targetRotation, aimSpeed * Time.deltaTime);
            }
        }
        else
        {
            // Outside a shot, the body levels out at the same rate.
            Quaternion initialRotation = enemyBody.transform.rotation;

            enemyBody.transform.rotation = Quaternion.RotateTowards(initialRotation, Quaternion.identity,
                aimSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Runs every frame while _checkingFalling is set. On the first falling frame it aborts any
    /// attack and shows status 5. Once grounded, it waits out further hits and a 0.3 s pause before
    /// restoring patrol.
    /// </summary>
    private IEnumerator CheckFalling()
    {
        do
        {
            if (_canCheckFalling && !_falling)
            {
                if (corgiController.State.IsFalling)
                {
                    _falling = true;
                    // Stops every coroutine, this one included once it reaches its next yield.
                    // Clearing _checkingFalling lets Update start a new loop next frame, and that
                    // loop sees _falling still set and waits for the ground.
                    StopAllCoroutines();
                    _prepareShot = false;
                    _inRange = false;
                    _shooting = false;
                    _shootingTheGun = false;
                    _aiming = false;
                    _skipAiming = false;
                    _checkingFalling = false;
                    _runningAway = false;
                    _damaged = false;
                    _animator.SetInteger(Status, 5);
                }
            }
            else if (_falling && corgiController.State.IsGrounded)
            {
                // Each pass clears _damaged and waits 0.25 s; a hit during the wait sets it again
                // and forces another pass.
                do
                {
                    _damaged = false;
                    yield return new WaitForSeconds(0.25f);
                } while (_damaged);

                if (!stayStill)
                {
                    _animator.SetInteger(Status, 0);
                }
                else
                {
                    _animator.SetInteger(Status, 4);
                }

                // _falling stays true through this pause, so Action cannot start a new cycle until
                // it ends.
                yield return new WaitForSeconds(0.3f);
                _falling = false;
                characterHorizontalMovement.MovementSpeed = patrolSpeed;
                character.FlipModelOnDirectionChange = true;
            }

            yield return null;
        } while (_checkingFalling);

        _checkingFalling = false;
    }

    /// <summary>
    /// Gives the king about one second to come within maxAngle of the facing axis. If he does, the
    /// shot begins; otherwise the whole controller resets to patrol.
    /// </summary>
    private IEnumerator CheckDistanceToPlayer()
    {
        _prepareShot = true;
        // Turning first makes _targetAngle measure against the side the king is on.
        FindKingDirection();
        
        // The counter adds frame time, so this polls for roughly one second (about 60 frames at 60
        // fps) and leaves early once the angle is acceptable.
        for (float i = 0; i <= 1; i += Time.deltaTime)
        {
            if (_targetAngle <= maxAngle)
            {
                break;
            }

            yield return null;
        }

        // If the angle is still too wide after the wait, every coroutine stops and flags, pose and
        // speed return to patrol, so the next Action starts over.
        if (_targetAngle > maxAngle)
        {
            StopAllCoroutines();
            _canCheckFalling = true;
            _falling = false;
            _prepareShot = false;
            _inRange = false;
            _shooting = false;
            _shootingTheGun = false;
            _aiming = false;
            _skipAiming = false;
            _checkingFalling = false;
            _runningAway = false;
            _damaged = false;
            if (!stayStill)
            {
                _animator.SetInteger(Status, 0);
            }
            else
            {
                _animator.SetInteger(Status, 4);
            }

            characterHorizontalMovement.MovementSpeed = patrolSpeed;
            character.FlipModelOnDirectionChange = true;
            yield break;
        }

        // _shooting is raised before PrepareShot runs, so Update begins facing the king at once.
        _prepareShot = false;
        _shooting = true;
        StartCoroutine(PrepareShot());
    }

    /// <summary>
    /// The first shot of an engagement shows status 1, stops movement and plays the aim feedback
    /// for 0.5 s; later shots use status 2. The aim window then runs for aimDuration. If the king
    /// is still within maxAngle, a projectile is spawned at projectilePosition under status 3.
    /// </summary>
    private IEnumerator PrepareShot()
    {
        // Prevents overlapping aim or fire stages.
        if (_aiming || _shootingTheGun)
        {
            yield break;
        }

        // Model flipping stays off until a reset path turns it back on.
        character.FlipModelOnDirectionChange = false;
        if (!_skipAiming)
        {
            _skipAiming = true;
            _animator.SetInteger(Status, 1);
            if (aimFeedbacks != null)
            {
                aimFeedbacks.PlayFeedbacks();
            }

            // Speed stays zero until a reset path restores patrolSpeed, so later shots in the
            // engagement also stand still.
            characterHorizontalMovement.MovementSpeed = 0;
            yield return new WaitForSeconds(0.5f);

            if (aimFeedbacks && aimFeedbacks.IsPlaying)
            {
                aimFeedbacks.StopFeedbacks();
            }
        }
        else
        {
            _animator.SetInteger(Status, 2);
        }

        _aiming = true;
        _shootingTheGun = true;
        yield return new WaitForSeconds(aimDuration);
        _aiming = false;
        // Re-checked after aiming. If the king moved past maxAngle, nothing is fired, but the
        // flags below still release the cycle.
        if (_targetAngle <= maxAngle)
        {
            _animator.SetInteger(Status, 3);
            yield return null;
            if (parabolic)
            {
                SlingshotShooterParabolicProjectile projectileParabolic = Instantiate(projectileParabolicPrefab,
                    projectilePosition.position, _projectileRotation);
                // Parabolic shots target the king's current position, and the projectile derives
                // its launch speed from it.
                projectileParabolic.Target = KingVariables._theKing.transform.position;
                if (_characterSoulContainer != null)
                {
                    var characterSoulContainerExtension = projectileParabolic.gameObject.AddComponent<CharacterSoulContainerExtension>();
                    characterSoulContainerExtension.SoulContainer = _characterSoulContainer;
                }
            }
            else
            {
                SlingshotShooterProjectile projectile = Instantiate(projectilePrefab, projectilePosition.position,
                    _projectileRotation);
                // Straight shots aim one unit above the king's position.
                projectile.Target = KingVariables._theKing.transform.position + Vector3.up;
                if (_characterSoulContainer != null)
                {
                    var characterSoulContainerExtension = projectile.gameObject.AddComponent<CharacterSoulContainerExtension>();
                    characterSoulContainerExtension.SoulContainer = _characterSoulContainer;
                }
            }

            if (shotFeedbacks != null)
            {
                shotFeedbacks.PlayFeedbacks();
            }

            // A half-second recovery passes before the flags clear and Action can start the next
            // cycle.
            yield return new WaitForSeconds(0.5f);
        }

        _shootingTheGun = false;
        _shooting = false;
    }

    /// <summary>
    /// Faces the character toward the king by x position; an exact tie counts as right.
    /// </summary>
    private void FindPlayer()
    {
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            character.Face(Character.FacingDirections.Left);
            _projectileRotation = Quaternion.AngleAxis(180, Vector3.forward) * enemyBody.transform.rotation;
            if (_right != Vector3.left)
            {
                _right = Vector3.left;
            }
        }
        else
        {
            character.Face(Character.FacingDirections.Right);
            _projectileRotation = enemyBody.transform.rotation;
            if (_right != Vector3.right)
            {
                _right = Vector3.right;
            }
        }
    }

    /// <summary>
    /// On a side change, mirrors the body's z rotation by negating it. A body at 20 becomes -20,
    /// and one at 340 (that is, -20) becomes -340, the same as 20.
    /// </summary>
    private void FindKingDirection()
    {
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            if (_right != Vector3.left)
            {
                enemyBody.transform.rotation =
                    Quaternion.AngleAxis(-enemyBody.transform.rotation.eulerAngles.z, Vector3.forward);
                _right = Vector3.left;
            }
        }
        else
        {
            if (_right != Vector3.right)
            {
                enemyBody.transform.rotation =
                    Quaternion.AngleAxis(-enemyBody.transform.rotation.eulerAngles.z, Vector3.forward);
                _right = Vector3.right;
            }
        }
    }

    #region damage from user

    private void OnHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
        float invincibilityDuration)
    {
        // Hits from objects matched by the PlayerProjectiles mask skip the hit reaction entirely.
        if(_noHurtLayerMask.Match(instigator)) return;
        _damaged = true;
        StartCoroutine(DamageSprite());
    }

    /// <summary>
    /// Shows status 5 briefly, then restores the previous pose unless a fall has taken over.
    /// </summary>
    private IEnumerator DamageSprite()
    {
        // During a fall, status 5 is already showing and stays.
        if (_falling)
        {
            yield break;
        }

        int currentAnimation = _animator.GetInteger(Status);
        _animator.SetInteger(Status, 5);
        yield return new WaitForEndOfFrame();
        // For 0.02 s after the end of the frame, no fall can be registered while the hit pose is
        // shown.
        _canCheckFalling = false;
        yield return new WaitForSeconds(0.02f);
        _canCheckFalling = true;
        // The saved status is restored only if nothing else changed the pose meanwhile and no fall
        // started.
        if (!_falling && _animator.GetInteger(Status) == 5)
        {
            _animator.SetInteger(Status, currentAnimation);
        }
    }

    #endregion

    private void PlayStepsFeedbacks()
    {
        if (stepsFeedbacks != null)
        {
            stepsFeedbacks.PlayFeedbacks();
        }
    }
}
