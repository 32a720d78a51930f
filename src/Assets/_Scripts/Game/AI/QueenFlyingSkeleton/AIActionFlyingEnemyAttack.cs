/*
 * Overrides the base attack coroutine to fire one homing missile from a mouth spawn point at the
 * king. The animator shows Attack for 0.59 seconds, then the aim angle is clamped to within
 * maxMouthAngle of the facing direction. The missile is spawned with the king as its Target and
 * linked to any soul container found in Awake. The animator returns to Idle, and ActionInProgress
 * is cleared 1.33 seconds after the shot.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class AIActionFlyingEnemyAttack : AIActionAttackBase
{
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    [SerializeField]
    private float maxMouthAngle;

    [SerializeField]
    private MissileController projectilePrefab;

    [SerializeField]
    private Transform spawnPoint;

    [SerializeField]
    private MMFeedbacks shotFeedbacks;

    private CharacterSoulContainer _characterSoulContainer;

    protected override void Awake()
    {
        base.Awake();
        _characterSoulContainer = GetComponentInChildren<CharacterSoulContainer>(true);

        if (_characterSoulContainer == null)
        {
            _characterSoulContainer = GetComponentInParent<CharacterSoulContainer>();
        }
    }

    protected override IEnumerator Attack()
    {
        animator.SetInteger(AnimatorStatus, (int)BrarolioStatusAISkeleton.Attack);

        yield return new WaitForSeconds(0.59f);

        Vector2 targetDirection = KingVariables._theKing.transform.position - spawnPoint.position;
        // The forward direction follows the character's facing, so a left-facing character aims
        // off its spawn point's negative right axis.
        Vector2 forward = character.IsFacingRight ? spawnPoint.right : -spawnPoint.right;
        // For example, facing right with the king 60 degrees above forward and maxMouthAngle 30,
        // the angle is clamped to 30.
        float targetAngle = Mathf.Clamp(Vector2.SignedAngle(forward, targetDirection), -maxMouthAngle, maxMouthAngle);
        
        // The facing angle (0 when forward is world right, 180 when it is world left) is combined
        // with the clamped offset, so the missile leaves within the mouth's cone.
        Quaternion rotation = Quaternion.AngleAxis(Vector2.SignedAngle(Vector2.right, forward), Vector3.forward) * Quaternion.AngleAxis(targetAngle, Vector3.forward);
        MissileController missile = Instantiate(projectilePrefab, spawnPoint.position, rotation);
        missile.Target = KingVariables._theKing.transform;

        if (_characterSoulContainer != null)
        {
            missile.gameObject.AddComponent<CharacterSoulContainerExtension>().SoulContainer = _characterSoulContainer;
        }

        animator.SetInteger(AnimatorStatus, (int)BrarolioStatusAISkeleton.Idle);

        shotFeedbacks?.PlayFeedbacks();

        yield return new WaitForSeconds(0.33f);

        yield return new WaitForSeconds(1f);
        ActionInProgress = false;
    }

    public override void OnExitState()
    {
        base.OnExitState();

        // Exiting the state always resets the animator to Idle.
        animator.SetInteger(AnimatorStatus, (int)BrarolioStatusAISkeleton.Idle);
    }
}
