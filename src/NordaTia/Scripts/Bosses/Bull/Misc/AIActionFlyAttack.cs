/*
 * Runs one diving attack at the player each time the state is entered. Attack records both
 * positions, picks a side by x, waits on AttackFromLeft or AttackFromRight, then clears
 * ActionInProgress. Each side first probes its approach with box casts against platforms and does
 * nothing if that is blocked. Otherwise it tweens the boss along a curve through the player while
 * rotating body, stops early when the fly safe zone reports collisions, then coasts to a halt.
 * OnExitState stops both coroutines and all tweens and resets the rotation, the Levitate flag and
 * model flipping.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

[RequireComponent(typeof(CorgiController), typeof(CharacterFly))]
public class AIActionFlyAttack : AIActionBrarolio
{
    [SerializeField] private float attackSpeed;
    [SerializeField] private float preAttackWithWingsTime;
    [SerializeField] private float recoverAttackWithoutWingsTime;
    [SerializeField] private float rotationDuration;
    [SerializeField] private float inertiaDuration;
    [SerializeField] private MMFeedbacks attackFeedBacksRight;
    [SerializeField] private MMFeedbacks attackFeedBacksLeft;

    [Header("References")]
    [SerializeField] private GameObject body;
    [SerializeField] private BoxCollider2D attackCollider;

    /// <summary>
    /// Both dives call HasCollisions on this without a null check, so an AIActionFlySafeZone must
    /// be on this object.
    /// </summary>
    private AIActionFlySafeZone _flySafeZone;
    private Coroutine _attackCoroutine;
    private Coroutine _nestedAttackCoroutine;
    private static readonly int Status = Animator.StringToHash("status");
    private static readonly int Levitate = Animator.StringToHash("levitate");

    protected override void Initialization()
    {
        base.Initialization();
        _flySafeZone = GetComponent<AIActionFlySafeZone>();
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        character.FlipModelOnDirectionChange = false;
        _attackCoroutine = StartCoroutine(Attack());
    }

    public override void OnExitState()
    {
        base.OnExitState();
        if (_attackCoroutine != null)
        {
            StopCoroutine(_attackCoroutine);
        }

        if (_nestedAttackCoroutine != null)
        {
            StopCoroutine(_nestedAttackCoroutine);
        }

        // Killing the tweens stops a dive that is cut short by leaving the state from moving or
        // turning the boss afterwards.
        transform.DOKill();
        body.transform.DOKill();
        body.transform.rotation = Quaternion.identity;
        animator.SetBool(Levitate, true);

        character.FlipModelOnDirectionChange = true;
    }

    private IEnumerator Attack()
    {
        var initialTransform = (Vector2)transform.position;
        var playerPosition = (Vector2)KingVariables._theKing.transform.position;
        // The end point mirrors the start's x across the player and sits half a unit above the
        // player. Example: start (0,3) and player (6,0) give (12,0.5).
        Vector2 finalPos = playerPosition + new Vector2(playerPosition.x - initialTransform.x, .5f);

        if (initialTransform.x < playerPosition.x)
        {
            // Yielding the nested coroutine waits for it to finish; the handle is kept so
            // OnExitState can stop it too.
            yield return _nestedAttackCoroutine = StartCoroutine(AttackFromLeft(initialTransform, playerPosition, finalPos));
        }
        else
        {
            yield return _nestedAttackCoroutine = StartCoroutine(AttackFromRight(initialTransform, playerPosition, finalPos));
        }

        // Reached only when the dive ends on its own, including at once when the probe hits a
        // platform.
        ActionInProgress = false;
    }

    private IEnumerator AttackFromLeft(Vector2 initPos, Vector2 midPos, Vector2 finalPos)
    {
        attackFeedBacksLeft?.PlayFeedbacks();

        // In degrees: the probe starts heading 65 degrees below horizontal at the start height and
        // levels out by the player's height; the coast afterwards goes 10 degrees upward.
        const float initAngle = -65;
        var middleAngle = 0f;
        const float finalAngle = 10f;
        Vector3 currentPos = initPos;
        var hitSomething = false;
        // The probe has no yield, so it runs inside one frame. It steps until a platform is hit or
        // the point comes within half the controller width of the player's x.
        do
        {
            // Remap maps the current height from the range start y to player y onto initAngle to
            // 0. Example: start y 3, player y 0 and current y 1.5 give -32.5 degrees.
            var angle = Quaternion.AngleAxis(MMMaths.Remap(currentPos.y, initPos.y, midPos.y, initAngle, middleAngle), Vector3.forward);
            var step = angle * Vector3.right * (attackSpeed * Time.deltaTime);

            // The box uses the attack collider's size, turned by that collider's local rotation
            // plus the step angle, and only PlatformMask layers count as hits.
            var hit = Physics2D.BoxCast(currentPos, attackCollider.bounds.size,
                (attackCollider.transform.localRotation * angle).eulerAngles.z, step, attackSpeed * Time.deltaTime,
                corgiController.PlatformMask);

            hitSomething = hit.transform;
            Debug.DrawLine(currentPos, currentPos + step, Color.cyan, 1f);
            currentPos += step;
        } while (!hitSomething && currentPos.x < midPos.x - (corgiController.Width() / 2));

        if (!hitSomething)
        {
            animator.SetInteger(Status, 1);
            yield return new WaitForSeconds(preAttackWithWingsTime);
            animator.SetBool(Levitate, false);

            // Move
            Vector3[] path = new Vector3[]
            {
                initPos + new Vector2((midPos.x - initPos.x) / 3, (midPos.y - initPos.y) / 1.5f),
                midPos,
                finalPos + new Vector2((midPos.x - finalPos.x) / 3, (midPos.y - finalPos.y) / 1.5f),
                finalPos
            };
            // After the start, the path goes to a point a third of the way across and two thirds
            // of the way down, then the player, a matching point before the end, and the end.
            // Example: start (0,3), player (6,0) and end (12,0.5) give (2,1), (6,0), (10,0.17) and
            // (12,0.5). Because the tween is speed based, attackSpeed is in units per second.
            var pathTweener = transform.DOPath(path, attackSpeed, PathType.CatmullRom).SetSpeedBased(true).SetEase(Ease.Linear);

            // Rotate
            body.transform.rotation = Quaternion.AngleAxis(initAngle + 35, Vector3.forward);
            // The body was set to -30 degrees and turns to 45 degrees over rotationDuration, a
            // timing separate from how long the path takes.
            var rotateTweener = body.transform.DORotateQuaternion(Quaternion.AngleAxis(finalAngle + 35, Vector3.forward), rotationDuration)
                .SetEase(Ease.Linear);

            // Resumes when the path tween finishes or is killed, or when the safe zone reports
            // collisions.
            yield return new WaitWhile(() => pathTweener.IsActive() && !pathTweener.IsComplete() && !_flySafeZone.HasCollisions());

            // The tweens are killed only when a collision stopped the dive early.
            if (_flySafeZone.HasCollisions() && pathTweener.IsActive() && !pathTweener.IsComplete())
            {
                pathTweener.Kill();
                rotateTweener.Kill();
            }

            // Coasts along the final angle: 10 degrees up from right gives about (0.98, 0.17).
            Vector3 direction = (Quaternion.AngleAxis(finalAngle, Vector3.forward) * Vector3.right).normalized;
            characterFly.SetHorizontalMove(direction.x);
            characterFly.SetVerticalMove(direction.y);

            characterFly.FlySpeed = attackSpeed;
            var attackSpeedbrake = attackSpeed;

            // Stop levitation & attach
            animator.SetInteger(Status, 2);
            body.transform.rotation = Quaternion.identity;
            animator.SetBool(Levitate, true);
            character.Face(Character.FacingDirections.Left);

            // Speed drops by inertiaDuration per second, once per frame, until it reaches zero or
            // below. Example: attackSpeed 20 with inertiaDuration 10 takes about two seconds.
            do
            {
                attackSpeedbrake -= inertiaDuration * Time.deltaTime;
                characterFly.FlySpeed = attackSpeedbrake;
                yield return null;
            } while (attackSpeedbrake > 0);

            yield return new WaitForSeconds(recoverAttackWithoutWingsTime);
            animator.SetInteger(Status, 3);
        }
    }

    private IEnumerator AttackFromRight(Vector2 initPos, Vector2 midPos, Vector2 finalPos)
    {
        attackFeedBacksRight?.PlayFeedbacks();

        const float initAngle = 65;
        var middleAngle = 0f;
        const float finalAngle = -10f;
        Vector3 currentPos = initPos;
        var hitSomething = false;
        do
        {
            var angle = Quaternion.AngleAxis(MMMaths.Remap(currentPos.y, initPos.y, midPos.y, initAngle, middleAngle), Vector3.forward);
            // Unlike the left dive, the probe steps at half of attackSpeed.
            var step = angle * Vector3.left * (attackSpeed / 2 * Time.deltaTime);

            // Here the box size is the controller's collider size, not the attack collider's
            // bounds.
            var hit = Physics2D.BoxCast(currentPos, corgiController.ColliderSize,
                (attackCollider.transform.localRotation * angle).eulerAngles.z, step, attackSpeed / 2 * Time.deltaTime,
                corgiController.PlatformMask);

            hitSomething = hit.transform;
            Debug.DrawLine(currentPos, currentPos + step, Color.cyan, 1f);
            currentPos += step;
        } while (!hitSomething && currentPos.x > midPos.x + (corgiController.Width() / 2));

        if (!hitSomething)
        {
            animator.SetInteger(Status, 1);
            yield return new WaitForSeconds(preAttackWithWingsTime);
            animator.SetBool(Levitate, false);

            // Move
            Vector3[] path = new Vector3[]
            {
                initPos + new Vector2((midPos.x - initPos.x) / 3, (midPos.y - initPos.y) / 1.5f),
                midPos,
                finalPos + new Vector2((midPos.x - finalPos.x) / 3, (midPos.y - finalPos.y) / 1.5f),
                finalPos
            };
            var pathTweener = transform.DOPath(path, attackSpeed, PathType.CatmullRom).SetSpeedBased(true).SetEase(Ease.Linear);

            // Rotate
            body.transform.rotation = Quaternion.AngleAxis(initAngle - 35, Vector3.forward);
            // Mirrors the left dive: the body was set to 30 degrees and turns to -45 degrees.
            var rotateTweener = body.transform.DORotateQuaternion(Quaternion.AngleAxis(finalAngle - 35, Vector3.forward), rotationDuration)
                .SetEase(Ease.Linear);

            yield return new WaitWhile(() => pathTweener.IsActive() && !pathTweener.IsComplete() && !_flySafeZone.HasCollisions());

            if (_flySafeZone.HasCollisions() && pathTweener.IsActive() && !pathTweener.IsComplete())
            {
                pathTweener.Kill();
                rotateTweener.Kill();
            }

            Vector3 direction = (Quaternion.AngleAxis(finalAngle, Vector3.forward) * Vector3.left).normalized;
            characterFly.SetHorizontalMove(direction.x);
            characterFly.SetVerticalMove(direction.y);

            characterFly.FlySpeed = attackSpeed;
            var attackSpeedbrake = attackSpeed;

            // Stop levitation & attach
            animator.SetInteger(Status, 2);
            animator.SetBool(Levitate, true);
            body.transform.rotation = Quaternion.identity;
            character.Face(Character.FacingDirections.Right);
            do
            {
                attackSpeedbrake -= inertiaDuration * Time.deltaTime;
                characterFly.FlySpeed = attackSpeedbrake;
                yield return null;
            } while (attackSpeedbrake > 0);

            yield return new WaitForSeconds(recoverAttackWithoutWingsTime);
            animator.SetInteger(Status, 3);
        }
    }
}
