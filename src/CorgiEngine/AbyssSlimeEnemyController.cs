/*
 * Drives a patrolling enemy that hides in a composed form when it detects the player or is hit.
 * While hidden it moves at a separate speed, and after a cooldown it returns to its normal patrol.
 * Awake can override the initial gravity angle so the enemy is set up with gravity pulling down,
 * up, left or right. The _hide flag stays set for the whole Hide cycle, including the cooldown,
 * and blocks turning and new hides until it clears.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class AbyssSlimeEnemyController : IController
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");

    private enum GravityDirection
    {
        Default,
        Down,
        Up,
        Left,
        Right
    }

    [SerializeField] private GravityDirection gravityDirection;
    [SerializeField, MinValue(0)] private float hideDelayOnEnterDetector = 0;
    [SerializeField, MinValue(0)] private float hideCooldown;
    [SerializeField, MinValue(0)] private float hideDuration;
    [SerializeField] private float _hidePatrolSpeed;


    [Header("FeedBacks")] [SerializeField] private MMFeedbacks invulnerablePatrolMmFeedbacks;
    [SerializeField] private MMFeedbacks composeMmFeedbacks;
    [SerializeField] private MMFeedbacks descomposeMmFeedbacks;
    private bool _hide;
    private float _defaultPatrolSpeed;

    protected override void Awake()
    {
        base.Awake();
        if (TryGetComponent<CharacterGravity>(out var characterGravity))
        {
            // Nothing changes without a CharacterGravity component, or with Default, which keeps
            // the component's own angle.
            switch (gravityDirection)
            {
                case GravityDirection.Default:
                    break;
                case GravityDirection.Down:
                    characterGravity.InitialGravityAngle = 0;
                    break;
                case GravityDirection.Up:
                    characterGravity.InitialGravityAngle = 180;
                    break;
                case GravityDirection.Left:
                    characterGravity.InitialGravityAngle = -90;
                    break;
                case GravityDirection.Right:
                    characterGravity.InitialGravityAngle = 90;
                    break;
            }
        }
    }

    /// <summary>
    /// Runs as a coroutine so the default patrol speed is read one frame after base.Start.
    /// </summary>
    protected IEnumerator Start()
    {
        base.Start();
        yield return null;
        _defaultPatrolSpeed = characterHorizontalMovement.MovementSpeed;
    }

    public override void OnControllerEnter()
    {
        base.OnControllerEnter();
        if (_hide)
        {
            return;
        }

        // Turns the patrol toward the King: an enemy left of or level with the King goes right,
        // otherwise left.
        if (transform.position.x <= KingVariables._theKing.transform.position.x)
        {
            aiActionPatrol.GoRight();
        }
        else
        {
            aiActionPatrol.GoLeft();
        }
    }

    public override void Action()
    {
        base.Action();

        if (_hide)
        {
            return;
        }

        // Detection starts a Hide after hideDelayOnEnterDetector; _hide is set at once, so
        // repeated calls during the delay do nothing.
        StartCoroutine(Hide(hideDelayOnEnterDetector));
    }

    protected override void OnEnemyHitDamage(Health receiver, GameObject instigator, int damage, float flickerDuration,
        float invincibilityDuration)
    {
        base.OnEnemyHitDamage(receiver, instigator, damage, flickerDuration, invincibilityDuration);

        if (_hide)
        {
            return;
        }

        // Same turn toward the King as on entering, followed by an immediate Hide with no delay.
        if (transform.position.x <= KingVariables._theKing.transform.position.x)
        {
            aiActionPatrol.GoRight();
        }
        else
        {
            aiActionPatrol.GoLeft();
        }

        StartCoroutine(Hide());
    }

    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        StopAllCoroutines();
    }

    /// <summary>
    /// Revive clears _hide and restores the last saved patrol speed, since death stopped any Hide
    /// in progress.
    /// </summary>
    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        _hide = false;
        characterHorizontalMovement.MovementSpeed = _defaultPatrolSpeed;
    }

    /// <summary>
    /// Saves the current speed and stops movement while the status 1 animation plays. The enemy
    /// then moves at _hidePatrolSpeed for hideDuration and stops again for the status 0 animation.
    /// Finally it regains the saved speed and waits hideCooldown before _hide clears.
    /// </summary>
    private IEnumerator Hide(float delay = 0)
    {
        _hide = true;
        yield return new WaitForSeconds(delay);
        _defaultPatrolSpeed = characterHorizontalMovement.MovementSpeed;
        characterHorizontalMovement.MovementSpeed = 0;
        composeMmFeedbacks?.PlayFeedbacks();
        invulnerablePatrolMmFeedbacks?.PlayFeedbacks();
        yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 1);
        characterHorizontalMovement.MovementSpeed = _hidePatrolSpeed;
        yield return new WaitForSeconds(hideDuration);

        characterHorizontalMovement.MovementSpeed = 0;
        invulnerablePatrolMmFeedbacks?.StopFeedbacks();
        descomposeMmFeedbacks?.PlayFeedbacks();
        yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 0);
        characterHorizontalMovement.MovementSpeed = _defaultPatrolSpeed;
        yield return new WaitForSeconds(hideCooldown);
        _hide = false;
    }
}
