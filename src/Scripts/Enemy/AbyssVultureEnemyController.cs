/*
 * Runs a flying enemy that repeats a diving attack at the king for as long as `playerInRange`
 * holds. `Action` starts the `Attack` coroutine only when no run is active, and `_working` guards
 * against a second run. Each pass waits out a cooldown while `Update` keeps turning toward the
 * player. It then stops flying, plays a warning and locks the head's aim on the king. Finally it
 * plays the attack and restores the fly speed. When the loop ends, or on death, the safe zone is
 * stopped and the turning, flipping and speed state is reset.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class AbyssVultureEnemyController : IController
{
    [Header("Settings")]
    [SerializeField] private float attackCooldown;

    /// <summary>
    /// Seconds from the preattack trigger to the attack feedbacks; the head stops tracking 0.05 s
    /// before this runs out.
    /// </summary>
    [SerializeField] private float warningtime;

    [SerializeField] private FlySafeZoneConfig safeZoneConfig = new FlySafeZoneConfig();

    [Header("References")]
    [SerializeField] private Transform enemyHead;

    [Header("Feedbacks")]
    [SerializeField] private MMFeedbacks startAttackFeedbacks;
    [SerializeField] private MMFeedbacks warningFeedbacks;
    [SerializeField] private MMFeedbacks composeFeedbacks;
    [SerializeField] private MMFeedbacks discomposeFeedbacks;
    
    private static readonly int AnimatorStatus = Animator.StringToHash("status");
    private static readonly int AnimatorPreAttack = Animator.StringToHash("preattack");
    
    private FlySafeZone _flySafeZone;
    /// <summary>
    /// True only during the cooldown and warning part of each pass; `Update` reads it every frame
    /// to keep facing the player.
    /// </summary>
    private bool _canTurn;
    private bool _working;
    private float _defaultFlySpeed;

    private readonly Vector3 _headToRightScale = new Vector3(1, 1, 1);
    private readonly Vector3 _headToLeftScale = new Vector3(1, -1, 1);

    protected override void Start()
    {
        base.Start();

        // The safe zone is built around the king's transform here, but it is only started and
        // stopped by `Attack` and `OnEnemyDeath`.
        _flySafeZone = new FlySafeZone(this, safeZoneConfig, KingVariables._theKing.transform);
        // Cached so `Attack` can set the fly speed to zero while striking and then put back the
        // original value.
        _defaultFlySpeed = characterFly.FlySpeed;
    }

    protected override void Update()
    {
        base.Update();
        
        if (_canTurn)
        {
            LookAtPlayer();
        }
    }

    public override void Action()
    {
        base.Action();

        if (!_working)
        {
            StartCoroutine(Attack());
        }
    }

    IEnumerator Attack()
    {
        _working = true;
        
        // Flipping stays off for the whole loop and is turned back on only after the loop exits or
        // on revive.
        character.FlipModelOnDirectionChange = false;
        _flySafeZone.Start();
        
        while (playerInRange)
        {
            _canTurn = true;
            
            //Cooldown
            yield return new WaitForSeconds(attackCooldown);

            //Empezar ataque
            characterFly.FlySpeed = 0;
            
            // Later passes end by setting status back to 1, so the compose feedback plays only on
            // the first pass of a run unless the animator changes status in between.
            if (characterAnimator.GetInteger(AnimatorStatus) != 1)
            {
                composeFeedbacks?.PlayFeedbacks();
            }
            
            characterAnimator.SetInteger(AnimatorStatus, 1);
            
            characterAnimator.SetTrigger(AnimatorPreAttack);
            warningFeedbacks?.PlayFeedbacks();
            // The warning is split into this wait and a 0.05 s wait, so the total is still
            // `warningtime` but the aim is frozen just before the attack starts.
            yield return new WaitForSeconds(warningtime - 0.05f);
            
            _canTurn = false;
            
            var directionVec = (Vector2)(KingVariables._theKing.transform.position - transform.position);
            // Example: if the king is up and to the left at (-1, 1) from the enemy, the angle is
            // 135°.
            var headRotationAngle = Vector2.SignedAngle(Vector2.right, directionVec);
            var headRotation = Quaternion.AngleAxis(headRotationAngle, Vector3.forward);
            
            enemyHead.rotation = headRotation;
            // Angles outside -90°..90° use the y-mirrored scale; for the 135° example the head
            // uses `_headToLeftScale`.
            enemyHead.localScale = headRotationAngle < 90 && headRotationAngle > -90 ? _headToRightScale : _headToLeftScale;

            yield return new WaitForSeconds(0.05f);
            startAttackFeedbacks?.PlayFeedbacks();
            // Status 2 is set through the helper and waited on before status returns to 1 and
            // flying resumes.
            yield return AnimatorUtilities.SetIntAndWait(characterAnimator, 0, AnimatorStatus, 2); //stateinfo = volar
            characterAnimator.SetInteger(AnimatorStatus, 1);
            characterFly.FlySpeed = _defaultFlySpeed;
        }
        
        // One frame passes before the run is torn down and `_working` is cleared, which lets
        // `Action` start a new run.
        yield return null;
            
        discomposeFeedbacks?.PlayFeedbacks();
        characterAnimator.SetInteger(AnimatorStatus, 0);
        characterFly.FlySpeed = _defaultFlySpeed;
        character.FlipModelOnDirectionChange = true;
        _flySafeZone.Stop();
        _canTurn = false;
        _working = false;
    }
    
    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        
        // Only the feedbacks in the list property are stopped; the list is rebuilt on every get.
        AbyssLurkerControlFeedbacks.ForEach(feedbacks =>
        {
            feedbacks?.StopFeedbacks();
        });
        
        enemyHead.gameObject.SetActive(false);
        _flySafeZone.Stop();
        // Stopping the coroutines ends any `Attack` run, and `OnEnemyRevive` later clears
        // `_working` so a new run can start.
        StopAllCoroutines();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        
        _working = false;
        // The animator is rebound before status is set, so the revived enemy starts from its
        // default animator state with status 0.
        characterAnimator.Rebind();
        enemyHead.gameObject.SetActive(true);
        characterAnimator.SetInteger(AnimatorStatus, 0);
        characterFly.FlySpeed = _defaultFlySpeed;
        _canTurn = false;
        character.FlipModelOnDirectionChange = true;
    }

    private void OnValidate()
    {
        // Editor-time rebuild so gizmos can draw; when no king exists it falls back to this
        // object's own transform.
        _flySafeZone = new FlySafeZone(this, safeZoneConfig, KingVariables._theKing ? KingVariables._theKing.transform : transform);
    }

    private void OnDrawGizmos()
    {
        _flySafeZone?.OnDrawGizmos();
    }
    
    private void OnDrawGizmosSelected()
    {
        _flySafeZone?.OnDrawGizmosSelected();
    }

    
    public List<MMFeedbacks> AbyssLurkerControlFeedbacks
    {
        get
        {
            List<MMFeedbacks> allFeedbacks = new List<MMFeedbacks>();
        
            allFeedbacks.Add(startAttackFeedbacks);
            allFeedbacks.Add(composeFeedbacks);
            allFeedbacks.Add(discomposeFeedbacks);

            return allFeedbacks;
        }
    }
}
