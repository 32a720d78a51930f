/*
 * Runs a flying boss's fire attack on top of IController's Action and NoAction calls. Action turns
 * the aura on, faces the player while _canTurn is set, and starts Attack when no attack is running
 * and the boss is alive. NoAction turns the aura off and restores model flipping when idle. Attack
 * waits for canShoot to be set from outside this class, freezes flight, rotates the attack
 * colliders to the facing side and holds still before its cooldown. Death halts everything and
 * kills through autoRespawn after 2.66 s; revive resets flags and speed.
 */
using System.Collections;
using UnityEngine;

public class BlackDragonEnemyController : IController
{
    private static readonly int AnimatorAttack = Animator.StringToHash("Attack");
    private static readonly int AnimatorAttackColliders = Animator.StringToHash("AttackColliders");
    private static readonly int AnimatorDeath = Animator.StringToHash("Death");
    
    [Header("Settings")]
    [SerializeField, Min(0)] private float attackCooldown;
    
    [Header("Prefabs")]
    [SerializeField] private GameObject floorFirePrefab;
    
    [Header("References")]
    [SerializeField] private Transform[] facingObjects;

    [Header("Feedbacks")]
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks startThrowFireFeedbacks;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks shootFeedbacks;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks patrolFeedbacks;
    [SerializeField] private MoreMountains.Feedbacks.MMFeedbacks auraOnFeedbacks;
    
    [HideInInspector] public bool canShoot;
    
    /// <summary>
    /// True for the whole Attack coroutine, so Action doesn't start a second one while it is set.
    /// </summary>
    private bool _working;
    private bool _canTurn;
    private float _defaultSpeed;

    public override void Action()
    {
        base.Action();

        if (!characterAnimator.GetBool("Aura"))
        {
            characterAnimator.SetBool("Aura", true);
            patrolFeedbacks?.StopFeedbacks();
            auraOnFeedbacks?.PlayFeedbacks(); 
        }
        
        if (_canTurn)
            this.LookAtPlayer();
        
        if (_working || !health.IsAlive)
            return;

        character.FlipModelOnDirectionChange = false;

        StartCoroutine(Attack());
    }

    public override void NoAction()
    {
        base.NoAction();

        if (characterAnimator.GetBool("Aura"))
        {
            characterAnimator.SetBool("Aura", false);
            patrolFeedbacks?.PlayFeedbacks();
            auraOnFeedbacks?.StopFeedbacks(); 
        }
        
        if (_working)
            return;
        
        character.FlipModelOnDirectionChange = true;
    }
    
    protected override void OnEnemyDeath()
    {
        base.OnEnemyDeath();
        StopAllCoroutines();

        _canTurn = false;
        // Saved only when non-zero, so a death mid-attack (speed already 0) keeps the pre-attack
        // speed for OnEnemyRevive.
        if (characterFly.FlySpeed != 0)
            _defaultSpeed = characterFly.FlySpeed;
        characterFly.FlySpeed = 0;
        
        characterAnimator.SetBool(AnimatorDeath, true);
        //Feedbacks
        startThrowFireFeedbacks?.StopFeedbacks();
        shootFeedbacks?.StopFeedbacks();
        StartCoroutine(DelayedDeath());
    }

    IEnumerator DelayedDeath()
    {
        yield return new WaitForSeconds(2.66f);
        autoRespawn.Kill();
    }

    protected override void OnEnemyRevive()
    {
        base.OnEnemyRevive();
        
        _working = false;
        canShoot = false;
        _canTurn = false;
        
        character.FlipModelOnDirectionChange = true;
        characterFly.FlySpeed = _defaultSpeed;

        characterAnimator.SetBool(AnimatorDeath, false);
    }

    IEnumerator Attack()
    {
        _working = true;
        _canTurn = true;
        
        //Animation
        characterAnimator.SetTrigger(AnimatorAttack);
        // The boss turns toward the player until canShoot is set from outside; the flag is cleared
        // at once so the next attack waits again.
        yield return new WaitUntil(() => canShoot);

        _canTurn = false;
        canShoot = false;
        
        _defaultSpeed = characterFly.FlySpeed;
        characterFly.FlySpeed = 0;

        //Flip attack colliders if needed
        if (character.IsFacingRight)
        {
            // Facing right keeps identity rotation; facing left turns each object 180 degrees
            // around Z.
            var rotation = Quaternion.identity;
            foreach (var facingObject in facingObjects)
            {
                facingObject.localRotation = rotation;
            }
        }
        else
        {
            var rotation = Quaternion.AngleAxis(180, Vector3.forward);
            foreach (var facingObject in facingObjects)
            { 
                facingObject.localRotation = rotation;
            }
        }
        
        characterAnimator.SetTrigger(AnimatorAttackColliders);
        startThrowFireFeedbacks?.PlayFeedbacks();
        // Holds still for 1.77 + 0.9 = 2.67 s before turning and flight resume for the cooldown.
        yield return new WaitForSeconds(1.77f);
        
        yield return new WaitForSeconds(0.9f);

        _canTurn = true;
        characterFly.FlySpeed = _defaultSpeed;
        
        yield return new WaitForSeconds(attackCooldown);
        
        // Turning stops and _working clears, letting the next Action start a new attack.
        _canTurn = false;
        _working = false;

    }
}
