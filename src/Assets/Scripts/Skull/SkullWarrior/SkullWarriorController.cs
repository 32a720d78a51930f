/*
 * Runs a skull warrior that shields, waits for an opening and then lunges at the king. Action,
 * when alive, faces the king and starts shield. shield disables the AIBrain, makes _health
 * invulnerable and sets _guarded once the guard animation ends. While _guarded, Update calls
 * OnlySearch each frame to switch between top and normal guard poses and keep facing the king.
 * When CanAttack holds through a shieldTime wait, shield removes invulnerability and starts
 * attack, whose last step re-enables the brain.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using System.Collections;
using UnityEngine;

public class SkullWarriorController : IController
{
    #region fields

    public Health _health;
    public AIBrain _aiBrain;
    public CharacterHorizontalMovement _characterHorizontalMovement;

    public float speed;
    public float shieldTime;
    /// <summary>
    /// Length of a guard transition animation; used by shield and by both guard coroutines.
    /// </summary>
    public float guardAnimationTime;

    public float timeAfterAttack;
    public float idleTimeAfterAttack;

    private Character _character;
    private Animator _animator;
    /// <summary>
    /// True from the end of the guard animation until the attack starts; makes Update run
    /// OnlySearch.
    /// </summary>
    private bool _guarded;
    /// <summary>
    /// Set while a guard transition plays, so overlapping GuardTop or GuardNormal calls exit early
    /// and CanAttack stays false.
    /// </summary>
    private bool guarding;
    private bool _canAttack;

    [Header("Feedbacks")]
    [SerializeField] MMFeedbacks patrolFeedbacks;
    [SerializeField] MMFeedbacks shieldFeedbacks;
    [SerializeField] MMFeedbacks attackFeedbacks;
    [SerializeField] MMFeedbacks stepFeedbacks;

    #endregion fields

    #region unityMethods

    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        _animator = GetComponent<Animator>();
        _character = GetComponent<Character>();

        health.OnDeath += OnDeath;
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
        if (_guarded)
        {
            OnlySearch();
        }
    }

    #endregion unityMethods

    #region onFeedback

    private void OnDeath()
    {
        patrolFeedbacks?.StopFeedbacks();
    }
    public override void OnControllerEnter()
    {
        patrolFeedbacks?.StopFeedbacks();
    }

    #endregion onFeedback

    #region action

    public override void Action()
    {
        if (health.IsAlive)
        {
            search();
        }
        
    }

    /// <summary>
    /// Starts patrol feedbacks only when they exist and are not already playing, so repeated calls
    /// do not restart them.
    /// </summary>
    public override void NoAction()
    {
        if (patrolFeedbacks && !patrolFeedbacks.IsPlaying)
        {
            patrolFeedbacks.PlayFeedbacks();
        }
    }

    #endregion action

    #region attack

    /// <summary>
    /// Lunges toward the king at speed for 0.2 s, then stops and plays the attack feedbacks. After
    /// timeAfterAttack in status 2 and idleTimeAfterAttack in status 0, the brain takes over again
    /// with status 1.
    /// </summary>
    private IEnumerator attack()
    {
        _animator.SetInteger("status", 2);

        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            _characterHorizontalMovement.SetHorizontalMove(speed);
        }
        else
        {
            _characterHorizontalMovement.SetHorizontalMove(-speed);
        }

        yield return new WaitForSeconds(.2f);

        _characterHorizontalMovement.SetHorizontalMove(0);
        attackFeedbacks?.PlayFeedbacks();

        yield return new WaitForSeconds(timeAfterAttack);

        _animator.SetInteger("status", 0);

        yield return new WaitForSeconds(idleTimeAfterAttack);

        _aiBrain.enabled = true;
        _animator.SetInteger("status", 1);
    }

    #endregion attack

    #region shield

    private IEnumerator GuardTop()
    {
        if (guarding)
        {
            yield break;
        }

        // Status 4 means the top guard is already held, so the transition is skipped and the
        // status is simply set again.
        if (_animator.GetInteger("status") != 4)
        {
            guarding = true;

            _animator.SetInteger("status", 6);

            yield return new WaitForSeconds(guardAnimationTime);
        }

        _animator.SetInteger("status", 4);
        guarding = false;
    }
    private IEnumerator GuardNormal()
    {
        if (guarding)
        {
            yield break;
        }

        // Status 5 means the normal guard is already held, so no transition plays.
        if (_animator.GetInteger("status") != 5)
        {
            guarding = true;

            _animator.SetInteger("status", 3);

            yield return new WaitForSeconds(guardAnimationTime);
        }

        _animator.SetInteger("status", 5);
        guarding = false;
    }

    #endregion shield

    #region search player

    private void search()
    {
        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            if (!_character.IsFacingRight)
            {
                _character.Flip();
            }
        }
        else
        {
            if (_character.IsFacingRight)
            {
                _character.Flip();
            }
        }

        _characterHorizontalMovement.SetHorizontalMove(0);

        StartCoroutine(shield());
    }

    /// <summary>
    /// Called every frame while _guarded. The guard coroutines it starts each frame return at once
    /// while a transition is in progress.
    /// </summary>
    private void OnlySearch()
    {
        // Top guard applies when the king is more than 2 units higher and within 3 horizontally; a
        // warrior at (0,0) with the king at (1,3) gets GuardTop.
        if (transform.position.y + 2 < KingVariables._theKing.transform.position.y && Mathf.Abs(transform.position.x - KingVariables._theKing.transform.position.x) < 3)
        {
            StartCoroutine(GuardTop());
        }
        else
        {
            StartCoroutine(GuardNormal());
        }

        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            if (!_character.IsFacingRight)
            {
                _character.Flip();
            }
        }
        else
        {
            if (_character.IsFacingRight)
            {
                _character.Flip();
            }
        }
    }

    private IEnumerator shield()
    {
        _aiBrain.enabled = false;
        _health.Invulnerable = true;

        _animator.SetInteger("status", 3);

        yield return new WaitForSeconds(guardAnimationTime);

        _guarded = true;
        shieldFeedbacks?.PlayFeedbacks();

        // Waits for an opening, holds the shield for shieldTime more, then checks again. If the
        // king is back above during that time, the loop waits again.
        do
        {
            yield return new WaitUntil(CanAttack);
            yield return new WaitForSeconds(shieldTime);
            
        } while (!CanAttack());

        _health.Invulnerable = false;
        _guarded = false;

        StartCoroutine(attack());

    }
    private bool CanAttack()
    {
        // False during a guard transition, or while the king is more than 2 units above and within
        // 2 horizontally. With a gap of 2.5 and the king 3 higher, GuardTop is still chosen, yet
        // CanAttack already holds.
        return !guarding && (transform.position.y + 2 >= KingVariables._theKing.transform.position.y || Mathf.Abs(transform.position.x - KingVariables._theKing.transform.position.x) > 2);
    }
    #endregion search player

    #region animation events

    /// <summary>
    /// Animation event; plays steps only while _health reports alive.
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
