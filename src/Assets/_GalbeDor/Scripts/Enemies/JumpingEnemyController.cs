/*
 * Makes a Corgi Engine enemy hop toward the king: action() starts SearchAndJump, which shows
 * animator status 1, waits 0.2 s, turns toward the king and, 0.05 s later, launches a jump whose
 * horizontal speed grows with distance. The search flag lets only one search run per landing.
 * Update re-arms it through SearchDelay when the controller reports JustGotGrounded, and stops the
 * enemy then if mustStop is set. Separately, while the king animator's Hurt bool is true, the
 * enemy's DamageOnTouch is switched off for two seconds.
 */
using MoreMountains.CorgiEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JumpingEnemyController : MonoBehaviour
{
    float distanceToPlayer;
    public float maxDistance = 25;
    public float maxHorizontalForce;
    public float verticalForce;
    public float forcePowerUp;
    public float maxJumpForce;
    bool search = true;
    public bool mustStop;
    public CharacterJump _characterJump;
    public CharacterHorizontalMovement _characterHorizontalMovement;
    public CorgiController _corgiController;
    public Character _character;
    bool afterInit = false;
    public Animator _animator;
    // Start is called before the first frame update
    void Start()
    {
        // verticalForce is copied into JumpHeight only here, so edits to verticalForce after start
        // do not reach the jump.
        _characterJump.JumpHeight = verticalForce;
    }

    // Update is called once per frame
    void Update()
    {
        // This runs every frame Hurt stays true, so each of those frames starts another two-second
        // disable.
        if(KingVariables._kingAnimator.GetBool("Hurt"))
        {
            StartCoroutine(ManageDamage());
        }
        if (_corgiController.State.JustGotGrounded)
        {
            // Landing zeroes the horizontal move and resets the animator at once; search is
            // re-armed 0.3 s later, so action() calls inside that window do nothing.
            StartCoroutine(SearchDelay());
            if(mustStop)
            {
                StartCoroutine(actionStop());
                _animator.SetInteger("status", 0);
                mustStop = false;
            }
        }
    }
    IEnumerator ManageDamage()
    {
        GetComponent<DamageOnTouch>().enabled = false;
        yield return new WaitForSeconds(2.0f);
        GetComponent<DamageOnTouch>().enabled = true;
    }
    public void jumpToPlayer()
    {
        distanceToPlayer = System.Math.Abs(transform.position.x - KingVariables._theKing.transform.position.x);
        // The speed scales linearly with distance and is capped by maxJumpForce. With
        // maxHorizontalForce 10, maxDistance 25, forcePowerUp 2 and a 12.5-unit gap: 12.5*10/25+2
        // = 7.
        float horizontalForceToApply = distanceToPlayer * maxHorizontalForce / maxDistance + forcePowerUp;
        if (horizontalForceToApply > maxJumpForce)
        {
            horizontalForceToApply = maxJumpForce;
        }
        // Direction comes from facing, which changeToLeft/changeToRight set by moving one unit
        // just before Jump runs.
        if (!_character.IsFacingRight)
        {
            _characterHorizontalMovement.SetHorizontalMove(-horizontalForceToApply);
        }
        else
        {
            _characterHorizontalMovement.SetHorizontalMove(horizontalForceToApply);
        }
        _characterJump.JumpStart();
    }
    IEnumerator SearchAndJump()
    {
        if(search)
        {
            _animator.SetInteger("status", 1);
            yield return new WaitForSeconds(0.2f);
            search = false;
            // When the x positions are equal, neither branch runs and the enemy keeps its current
            // facing.
            if (transform.position.x < KingVariables._theKing.transform.position.x)
            {
                StartCoroutine(changeToRight());
            }
            if (transform.position.x > KingVariables._theKing.transform.position.x)
            {
                StartCoroutine(changeToLeft());
            }
            StartCoroutine(Jump());
        }       
    }
    public void action()
    {
        StartCoroutine(SearchAndJump());
    }

    public IEnumerator changeToLeft()
    {
        yield return new WaitForSeconds(0f);
        _characterHorizontalMovement.SetHorizontalMove(-1f);
    }

    public IEnumerator changeToRight()
    {
        yield return new WaitForSeconds(0f);
        _characterHorizontalMovement.SetHorizontalMove(1f);
    }
    public IEnumerator actionStop()
    {
        yield return new WaitForSeconds(0f);
        _characterHorizontalMovement.SetHorizontalMove(0f);
    }
    public IEnumerator Jump()
    {
        yield return new WaitForSeconds(0.05f);
        jumpToPlayer();
    }
    public IEnumerator SearchDelay()
    {
        StartCoroutine(actionStop());
        _animator.SetInteger("status", 0);
        yield return new WaitForSeconds(0.3f);
        search = true;
    }
}
