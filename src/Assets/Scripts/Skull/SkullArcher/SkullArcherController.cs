/*
 * Drives a skull archer enemy through a search, decide, then jump-or-shoot cycle. An outside
 * caller invokes action() repeatedly; it starts Search only when no search, shot or jump is
 * running, and Search nudges the archer toward the king before calling Decide. Decide jumps away
 * when the king is within minDistance (up to maxJumps in a row) or after a cancelled shot, and
 * otherwise starts Shoot, whose handle is kept so RotateBodyToKing can stop it. Update treats a
 * fresh landing, or the activeMovement flag raised when a shot ends or is cancelled, as the end of
 * an action and restores idle.
 */
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections;
using MoreMountains.Feedbacks;

public class SkullArcherController : MonoBehaviour
{
    /// <summary>
    /// When false, Decide never jumps and always shoots.
    /// </summary>
    public bool canJump = true;

    #region fields
    public SkullArcherArrowController arrowPrefab;

    public CharacterJump _characterJump;
    public Character _character;
    public Animator _animator;
    public CharacterHorizontalMovement _characterHorizontalMovement;
    public CorgiController _corgiController;

    /// <summary>
    /// Distance to the king under which Decide prefers jumping to shooting.
    /// </summary>
    public float minDistance;
    /// <summary>
    /// Horizontal input for a jump; Jump picks its sign so the archer moves away from the king.
    /// </summary>
    public float hMove;

    public Transform _shootPos;

    /// <summary>
    /// Cap on consecutive proximity jumps; jumpCounter counts them and is reset whenever Decide
    /// shoots.
    /// </summary>
    public int maxJumps;

    /// <summary>
    /// Largest angle in degrees above or below the horizontal that a shot may aim at; beyond it the
    /// shot is cancelled.
    /// </summary>
    [SerializeField] private float maxShootAngle;
    [SerializeField] private Transform superBody;
    [SerializeField] private Transform body;
    private CharacterSoulContainer _characterSoulContainer;

    [Header("Feedbacks")]
    [SerializeField] MMFeedbacks bowstringFeedbacks;
    [SerializeField] MMFeedbacks shotFeedbacks;
    [SerializeField] MMFeedbacks jumpFeedbacks;
    [SerializeField] MMFeedbacks stepFeedbacks;

    private int jumpCounter;

    [HideInInspector] public bool shooting;
    [HideInInspector] public bool jumping;
    private bool moveBody;

    /// <summary>
    /// Set by checkInclination when the king is too steep to hit; Decide consumes and clears it,
    /// and while canJump is true it forces a jump.
    /// </summary>
    private bool cancelShoot;

    [HideInInspector] public bool searching;
    [HideInInspector] public bool detecting;
    /// <summary>
    /// Raised when a shot finishes or is cancelled so that the next Update returns the archer to
    /// idle.
    /// </summary>
    private bool activeMovement;
    private Health _health;

    private Vector2 position;
    private Vector2 playerPosition;

    private Coroutine _shootCoroutine;

    #endregion fields

    #region unityMethods

    private void Start()
    {
        // Children are searched first, inactive ones included, then a parent; the result may stay
        // null, in which case arrows get no soul extension.
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);
        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }

        _animator = GetComponent<Animator>();
        _health = GetComponent<Health>();

        _health.OnDeath += OnDeath;
    }

    /// <summary>
    /// Clearing the flags and stopping every coroutine keeps a pending Shoot from spawning an arrow
    /// after death.
    /// </summary>
    private void OnDeath()
    {
        jumping = false;
        shooting = false;
        searching = false;
        StopAllCoroutines();

    }

    private void Update()
    {
       // A landing ends a jump and activeMovement ends a shot. Both reset animation status to 0,
       // stop movement and re-enable the model flipping that Jump turned off.
       if(_corgiController.State.JustGotGrounded || activeMovement)
        {
            _animator.SetInteger("status", 0);
            _characterHorizontalMovement.SetHorizontalMove(0);
            _character.FlipModelOnDirectionChange = true;
            jumping = false;
            activeMovement = false;
        }
    }
    #endregion unityMethods

    #region action

    public void action()
    {
        // Guard so repeated calls while an action runs start nothing new.
        if (!searching && !shooting && !jumping)
        {
            // Only the first call after NoAction resets the animator to idle.
            if (!detecting)
            {
                _animator.SetInteger("status", 0);
                detecting = true;
            }

            StartCoroutine(Search());
        }
    }
    public void NoAction()
    {
        detecting = false;
    }

    #endregion

    #region find player

    private void FindPlayer()
    {
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            _character.Face(Character.FacingDirections.Left);
        }
        else
        {
            _character.Face(Character.FacingDirections.Right);
        }
    }


    #endregion find player

    #region movement

    private IEnumerator Jump()
    {
        if (jumping)
        {
            yield break;
        }
        jumping = true;
        _character.FlipModelOnDirectionChange = false;

        float move;

        // An archer left of the king gets -hMove. With hMove 4 and the king to the right, the jump
        // goes left, away from him.
        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            move = -hMove;
        }
        else
        {
            move = hMove;
        }

        _animator.SetInteger("status", 2);

        // Only a grounded archer jumps; in the air, jumping stays true until Update sees the
        // landing.
        if (_corgiController.StandingOn != null)
        {
            shotFeedbacks?.StopFeedbacks();
            bowstringFeedbacks?.StopFeedbacks();
            // The delay lets the jump animation wind up before movement and the jump are applied.
            yield return new WaitForSeconds(.45f);

            _characterHorizontalMovement.SetHorizontalMove(move);
            _characterJump.JumpStart();
            jumpFeedbacks?.PlayFeedbacks();
        }
    }
    private IEnumerator Search()
    {
        if (searching)
        {
            yield break;
        }

        searching = true;
        _characterHorizontalMovement.SetHorizontalMove(0);

        // A one-unit move toward the king is set and then cleared after the zero-second wait,
        // before Decide runs.
        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            _characterHorizontalMovement.SetHorizontalMove(1);
        }
        else
        {
            _characterHorizontalMovement.SetHorizontalMove(-1);
        }

        yield return new WaitForSeconds(0f);

        _characterHorizontalMovement.SetHorizontalMove(0);

        searching = false;
        Decide();
    }

    #endregion movement

    #region action

    private void Decide()
    {
        if (canJump)
        {
            // Reads as (near and jumpCounter < maxJumps) or cancelShoot. With maxJumps 2 and the
            // king near, two calls jump and the third shoots, resetting the counter; a cancelled
            // shot jumps regardless of the counter.
            if (Vector2.Distance(KingVariables._theKing.transform.position, transform.position) < minDistance && jumpCounter < maxJumps || cancelShoot)
            {
                jumpCounter++;
                cancelShoot = false;
                StartCoroutine(Jump());
                return;
            }
        }
        // Falling through clears cancelShoot, so with canJump false a cancelled shot just leads to
        // another shot attempt.
        cancelShoot = false;
        jumpCounter = 0;
        _shootCoroutine = StartCoroutine(Shoot());
    }

    #endregion action

    #region Shoot

    private IEnumerator Shoot()
    {
        if (shooting)
        {
            yield break;
        }
        shooting = true;
        // Two-second pause before drawing; the king's position is read only after it.
        yield return new WaitForSeconds(2);

        FindPlayer();
        _animator.SetInteger("status", 1);
        bowstringFeedbacks?.PlayFeedbacks();
        yield return new WaitForSeconds(.3f);
        // The aim point is 1.5 units above the king's pivot, while the arrow below is targeted 1
        // unit above it.
        Vector3 target = KingVariables._theKing.transform.position + Vector3.up * 1.5f;

        FindPlayer();
        checkInclination(target);

        // A cancelled aim skips the shot and leaves cancelShoot set, so the next Decide makes the
        // archer jump.
        if (cancelShoot)
        {
            shooting = false;
            activeMovement = true;
            bowstringFeedbacks?.StopFeedbacks();
            yield break;
        }

        yield return new WaitForSeconds(.2f);

        // Runs alongside this coroutine; if the king leaves the allowed angle during aiming, it
        // stops Shoot through _shootCoroutine, so no arrow is spawned.
        StartCoroutine(RotateBodyToKing());

        yield return new WaitForSeconds(.45f);

        SkullArcherArrowController bullet = Instantiate(arrowPrefab, _shootPos.position, Quaternion.identity);
        bullet.TargetPosition(KingVariables._theKing.transform.position + Vector3.up);

        // Skipped when Start found no soul container.
        if (_characterSoulContainer != null)
        {
            // Add extension to manage soul drop
            CharacterSoulContainerExtension extension = bullet.gameObject.AddComponent<CharacterSoulContainerExtension>();
            extension.SoulContainer = _characterSoulContainer;
        }

        shotFeedbacks?.PlayFeedbacks();

        yield return new WaitForSeconds(.25f);
        shooting = false;
        activeMovement = true;
    }

    /// <summary>
    /// Only ever sets cancelShoot and never clears it. The angle is measured from the horizontal on
    /// the target's side: with maxShootAngle 45 and a target 1 right and 2 up, the angle is about
    /// 63.4 degrees, so the shot is cancelled.
    /// </summary>
    private void checkInclination(Vector3 targetPos)
    {
        Vector3 shootDist = targetPos - transform.position;

        if (shootDist.x >= 0)
        {

            if (Vector2.Angle(Vector3.right, shootDist) > maxShootAngle)
            {
                cancelShoot = true;
            }
        }
        else
        {

            if (Vector2.Angle(Vector3.left, shootDist) > maxShootAngle)
            {
                cancelShoot = true;
            }
        }
    }

    private IEnumerator RotateBody(Vector3 targetPosition)
    {
        Vector3 shootDist = targetPosition - _shootPos.position;

        float angle = Vector2.Angle(_shootPos.right, shootDist);

        if (transform.position.x > targetPosition.x)
        {
            angle += 180;
        }
        for (float i = 0; i <= 1; i += 3.8f * Time.deltaTime)
        {
            superBody.rotation = Quaternion.AngleAxis(Mathf.LerpAngle(0, angle, i), Vector3.forward);
            yield return null;
        }

        yield return new WaitForSeconds(.2f);

        for (float i = 1; i >= 0; i -= 3.8f * Time.deltaTime)
        {
            superBody.rotation = Quaternion.AngleAxis(Mathf.LerpAngle(0, angle, i), Vector3.forward);
            yield return null;
        }

    }

    /// <summary>
    /// Eases superBody toward the king over about 0.4 s (i grows by 2.5 per second), re-aiming and
    /// re-checking the inclination each frame, then brings the body back to rest.
    /// </summary>
    private IEnumerator RotateBodyToKing()
    {
        float angle = 0;

        for (float i = 0; i <= 1; i += 2.5f * Time.deltaTime)
        {
            Vector3 targetPos = KingVariables._theKing.transform.position + Vector3.up * 1.5f;

            checkInclination(targetPos);

            if (cancelShoot)
            {
                shooting = false;
                activeMovement = true;
                superBody.rotation = Quaternion.AngleAxis(0, Vector3.forward);
                StopCoroutine(_shootCoroutine);
                yield break;
            }

            Vector3 shootDist = targetPos - _shootPos.position;


            angle = Vector2.SignedAngle(_shootPos.right, shootDist);


            // With the king on the left the signed angle is near ±180. It is pushed out to at
            // least 180 - maxShootAngle in size and then shifted by 180. With max 45, 170 becomes
            // 350, -160 becomes 20, and 100 is raised to 135 and ends as 315.
            if (transform.position.x > KingVariables._theKing.transform.position.x)
            {
                if (angle > 0)
                {
                    angle = Mathf.Max(angle, 180 - maxShootAngle);
                }
                else
                {
                    angle = Mathf.Min(angle, -(180 - maxShootAngle));
                }

                angle += 180;
            }
            else
            {
                // With the king on the right the signed angle is clamped to ±maxShootAngle.
                angle = Mathf.Clamp(angle, -maxShootAngle, maxShootAngle);
            }


            // Lerping from the current z with a growing t makes each frame close part of the
            // remaining gap.
            superBody.rotation = Quaternion.AngleAxis(Mathf.LerpAngle(superBody.rotation.eulerAngles.z, angle, i), Vector3.forward);
            yield return null;
        }

        // A positive final angle returns to 0 after 0.18 s, over about 0.15 s. Otherwise the body
        // is reset at once when body leaves the hierarchy.
        if (angle > 0)
        {
            yield return new WaitForSeconds(.18f);

            for (float i = 1; i >= 0; i -= 6.8f * Time.deltaTime)
            {
                superBody.rotation = Quaternion.AngleAxis(Mathf.LerpAngle(0, superBody.rotation.eulerAngles.z, i), Vector3.forward);
                yield return null;
            }
        }
        else
        {
            yield return new WaitWhile(() => body.gameObject.activeInHierarchy);
            superBody.rotation = Quaternion.AngleAxis(0, Vector3.forward);
        }
    }


    #endregion Shoot

    #region animation events

    /// <summary>
    /// Called from an animation event; stays silent once the archer is dead.
    /// </summary>
    public void playSteps()
    {
        if (_health.IsAlive)
        {
            stepFeedbacks?.PlayFeedbacks();
        }
    }

    #endregion animation events
}
