/*
 * Drives a ground enemy that, while the player is in range, stops patrolling, switches to a
 * composed stance and opens a portal placed around the King. Action and NoAction keep
 * playerInRange up to date, and Action starts the Attack coroutine only when none is running
 * (_working). Each Attack cycle faces the King, plays a warning, searches for a free portal spot
 * by box-casting outward from the King, and opens the portal. It may then run away if the King is
 * close and may return to patrol before the next cycle. Whenever the enemy leaves the composed
 * stance, movement speed and model flipping are restored from the saved patrol speed.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using NaughtyAttributes;
using UnityEngine;

public class AbyssLurkerEnemyController : IController
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    [Header("Settings")] [SerializeField] private float timePatrollingBetweenAttacks;
    [SerializeField] private float timeAfterAttack;
    /// <summary>
    /// Minimum (x) and maximum (y) distance from the King at which the portal may be placed.
    /// </summary>
    [SerializeField, MinMaxSlider(0, 20)] private Vector2 portalDistanceRange;
    [SerializeField] private LayerMask portalAvoidLayers;

    [Header("RunAway Settings")] [SerializeField]
    private float runAwayMinDistance;

    [SerializeField] private float runAwayDuration;

    [Header("References")] [SerializeField]
    private Transform portal;

    [SerializeField] private Transform portalDefaultPosition;
    private BoxCollider2D _portalCollider;
    private bool _working;

    /// <summary>
    /// The portal's Y scale is mirrored whenever its right axis points leftward; _portalHits holds
    /// the single hit that BoxCastNonAlloc fills.
    /// </summary>
    private readonly Vector3 _portalToRightScale = new Vector3(1, 1, 1);
    private readonly Vector3 _portalToLeftScale = new Vector3(1, -1, 1);
    private readonly RaycastHit2D[] _portalHits = new RaycastHit2D[1];
    private float _defaultPatrolSpeed;
    private bool _isComposed;

    [Header("Feedbacks")] [SerializeField] private MMFeedbacks preventAttackFeedbacks;
    [SerializeField] private MMFeedbacks startAttackFeedbacks;
    [SerializeField] private MMFeedbacks patrolFeedbacks;
    [SerializeField] private MMFeedbacks startComposeFeedbacks;
    [SerializeField] private MMFeedbacks startDecomposeFeedbacks;
    [SerializeField] private MMFeedbacks openPortalFeedbacks;
    [SerializeField] private MMFeedbacks closePortalFeedbacks;

    public List<MMFeedbacks> AbyssLurkerControlFeedbacks
    {
        get
        {
            List<MMFeedbacks> feedbacks = new List<MMFeedbacks>();
            feedbacks.Add(preventAttackFeedbacks);
            feedbacks.Add(startAttackFeedbacks);
            feedbacks.Add(patrolFeedbacks);
            feedbacks.Add(startComposeFeedbacks);
            feedbacks.Add(startDecomposeFeedbacks);
            feedbacks.Add(openPortalFeedbacks);
            feedbacks.Add(closePortalFeedbacks);
            return feedbacks;
        }
    }

    /// <summary>
    /// Unity runs this Start as a coroutine; the patrol speed is read one frame later, after
    /// base.Start and the portal collider lookup.
    /// </summary>
    protected IEnumerator Start()
    {
        base.Start();
        patrolFeedbacks?.PlayFeedbacks();
        _portalCollider = portal.GetComponentInChildren<BoxCollider2D>();
        yield return null;
        _defaultPatrolSpeed = characterHorizontalMovement.MovementSpeed;
    }

    /// <summary>
    /// Disabling the object stops a running attack, leaves the composed state and restores patrol
    /// speed and flipping.
    /// </summary>
    private void OnDisable()
    {
        playerInRange = false;
        if (_working)
        {
            StopAllCoroutines();
            _working = false;
            _isComposed = false;
            characterHorizontalMovement.MovementSpeed = _defaultPatrolSpeed;
            character.FlipModelOnDirectionChange = true;
        }
    }

    public override void Action()
    {
        base.Action();
        playerInRange = true;

        if (!_working)
        {
            StartCoroutine(Attack());
        }
    }

    public override void NoAction()
    {
        base.NoAction();
        playerInRange = false;
    }

    private IEnumerator Attack()
    {
        _working = true;
        do
        {
            // Composing saves the current speed, freezes horizontal movement, stops flipping and
            // swaps patrol feedbacks for compose ones, then waits for animator status 1.
            if (!_isComposed)
            {
                _defaultPatrolSpeed = characterHorizontalMovement.MovementSpeed;
                characterHorizontalMovement.MovementSpeed = 0f;
                character.FlipModelOnDirectionChange = false;
                patrolFeedbacks?.StopFeedbacks();
                startComposeFeedbacks?.PlayFeedbacks();
                yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 1);
                _isComposed = true;
            }

            FindPlayer();

            // Status 2 with the warning feedback is held for 0.33 seconds before the attack starts
            // at status 1.
            preventAttackFeedbacks?.PlayFeedbacks();
            characterAnimator.SetInteger(AnimatorStatus, 2);
            yield return new WaitForSeconds(0.33f);
            startAttackFeedbacks?.PlayFeedbacks();
            characterAnimator.SetInteger(AnimatorStatus, 1);

            var find = false;
            // Tries 36 angles 10 degrees apart, starting from a random angle. Each cast direction
            // is the angle plus 180 degrees. A box the size of the portal collider is cast from
            // the point x units out along that direction toward the point y units out.
            var start = Random.Range(0f, 360f);
            var end = start + 360;
            for (var i = start; i < end; i += 10)
            {
                var angle = Quaternion.AngleAxis(i, Vector3.forward);
                var direction = Quaternion.AngleAxis(i + 180, Vector3.forward) * (Vector3)Vector2.right;
                var max = KingVariables._theKing.transform.position + direction * portalDistanceRange.x;
                var min = KingVariables._theKing.transform.position + direction * portalDistanceRange.y;
                var results = Physics2D.BoxCastNonAlloc(max, _portalCollider.size, i, direction,
                    _portalHits, Vector2.Distance(max, min), portalAvoidLayers);
                // If nothing is hit, the portal goes at the far distance: with a range of (3, 8)
                // it sits 8 units from the King. Its rotation uses the angle without the 180
                // degrees, so its right axis points back toward the King.
                if (results <= 0)
                {
                    portal.position = KingVariables._theKing.transform.position + direction * portalDistanceRange.y;
                    portal.rotation = angle;
                    portal.localScale = Vector2.Dot(portal.right, Vector2.right) >= 0
                        ? _portalToRightScale
                        : _portalToLeftScale;
                    find = true;
                    break;
                }

                // If the cast hits something farther than x, the portal is placed that far from
                // the King along the direction. With a range of (3, 8), a hit at 5 places it 5
                // units away, while a hit at 2 moves on to the next angle.
                if (_portalHits[0].distance > portalDistanceRange.x)
                {
                    portal.position = KingVariables._theKing.transform.position +
                                      direction * _portalHits[0].distance;
                    portal.rotation = angle;
                    portal.localScale = Vector2.Dot(portal.right, Vector2.right) >= 0
                        ? _portalToRightScale
                        : _portalToLeftScale;
                    find = true;
                    break;
                }
            }

            // When all 36 angles fail, the portal falls back to its default position, facing the
            // way the enemy faces.
            if (!find)
            {
                portal.position = portalDefaultPosition.position;
                portal.rotation = Quaternion.AngleAxis(character.IsFacingRight ? 0 : 180, Vector3.forward);
                portal.localScale = Vector2.Dot(portal.right, Vector2.right) >= 0
                    ? _portalToRightScale
                    : _portalToLeftScale;
            }

            // Both portal feedbacks start together; after 1.1 seconds only the open feedback is
            // stopped.
            openPortalFeedbacks?.PlayFeedbacks();
            closePortalFeedbacks?.PlayFeedbacks();
            yield return new WaitForSeconds(1.1f);

            openPortalFeedbacks?.StopFeedbacks();

            yield return new WaitForSeconds(timeAfterAttack);

            // If the King is within runAwayMinDistance after timeAfterAttack, RunAway finishes
            // before the next cycle.
            if (Vector2.Distance(transform.position, KingVariables._theKing.transform.position) < runAwayMinDistance)
            {
                yield return RunAway();
            }
            
            yield return new WaitForSeconds(0.08f);
            // With a positive patrol time, the enemy decomposes and patrols between attacks; with
            // zero, it stays composed and the next cycle follows right after the 0.08 second
            // pause.
            if (timePatrollingBetweenAttacks > 0)
            {
                if (_isComposed)
                {
                    startDecomposeFeedbacks?.PlayFeedbacks();
                    patrolFeedbacks?.PlayFeedbacks();
                    yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 0);
                    _isComposed = false;
                    characterHorizontalMovement.MovementSpeed = _defaultPatrolSpeed;
                    character.FlipModelOnDirectionChange = true;
                }

                yield return new WaitForSeconds(timePatrollingBetweenAttacks);
            }
        } while (playerInRange);

        // After the player leaves range, the enemy returns to patrol if still composed, then
        // clears _working so the next Action can start a new Attack.
        if (_isComposed)
        {
            startDecomposeFeedbacks?.PlayFeedbacks();
            patrolFeedbacks?.PlayFeedbacks();
            yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 0);
            _isComposed = false;
            characterHorizontalMovement.MovementSpeed = _defaultPatrolSpeed;
            character.FlipModelOnDirectionChange = true;
        }

        _working = false;
    }

    /// <summary>
    /// Decomposes and patrols for runAwayDuration, then composes again only if the player is still
    /// in range; otherwise the next Attack cycle recomposes if it runs.
    /// </summary>
    private IEnumerator RunAway()
    {
        startDecomposeFeedbacks?.PlayFeedbacks();
        patrolFeedbacks?.PlayFeedbacks();
        yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 0);
        _isComposed = false;
        characterHorizontalMovement.MovementSpeed = _defaultPatrolSpeed;
        character.FlipModelOnDirectionChange = true;
        yield return new WaitForSeconds(runAwayDuration);
        if (playerInRange)
        {
            _defaultPatrolSpeed = characterHorizontalMovement.MovementSpeed;
            characterHorizontalMovement.MovementSpeed = 0f;
            character.FlipModelOnDirectionChange = false;
            patrolFeedbacks?.StopFeedbacks();
            startComposeFeedbacks?.PlayFeedbacks();
            yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 1);
            _isComposed = true;
        }
    }

    /// <summary>
    /// Stops the listed feedbacks and every coroutine and hides the portal; OnEnemyRevive shows the
    /// portal again and resets the animator status, speed, flipping and flags.
    /// </summary>
    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        AbyssLurkerControlFeedbacks.ForEach(feedbacks => { feedbacks?.StopFeedbacks(); });
        portal.gameObject.SetActive(false);
        StopAllCoroutines();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        patrolFeedbacks?.PlayFeedbacks();
        portal.gameObject.SetActive(true);
        characterHorizontalMovement.MovementSpeed = _defaultPatrolSpeed;
        characterAnimator.SetInteger("status", 0);
        _working = false;
        _isComposed = false;
        character.FlipModelOnDirectionChange = true;
    }

    /// <summary>
    /// Faces the King by comparing x positions; equal x faces right.
    /// </summary>
    private void FindPlayer()
    {
        if (transform.position.x > KingVariables._theKing.transform.position.x)
        {
            character.Face(Character.FacingDirections.Left);
        }
        else
        {
            character.Face(Character.FacingDirections.Right);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, runAwayMinDistance);
    }
}
