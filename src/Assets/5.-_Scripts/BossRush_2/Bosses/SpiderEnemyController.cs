/*
 * Drives a jumping enemy built on Corgi Engine components. Each call to Action starts
 * SearchAndJump, which winds up for 0.2 seconds, turns the character toward the King and launches
 * a jump whose horizontal speed grows with the horizontal distance to him. The justGrounded flag
 * allows one jump per landing: Update sets it when the CorgiController reports JustGotGrounded,
 * and also zeroes horizontal movement there. The attacking flag blocks new calls until
 * timeBetweenAttacks has passed. Start must have run before Action, since it caches the components
 * the coroutine uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;

public class SpiderEnemyController : MonoBehaviour
{

    #region VARIABLES

    //Bounce shooting variables to The King
    private float distanceToPlayer;
    public float maxDistance = 25f;
    public float maxHorizontalForce;
    public float verticalForce;
    public float forcePowerUp;
    public float maxJumpForce;

    public float timeBetweenAttacks;
    private CharacterJump _characterJump;
    private CharacterHorizontalMovement _characterHorizontalMovement;
    private CorgiController _corgiController;
    private Character _character;
    public Animator _animator;
    private bool attacking = false;
    /// <summary>
    /// Starts false, so Action does nothing until the spider has landed once or died.
    /// </summary>
    private bool justGrounded = false;
    #endregion

    private void Update()
    {
        if (_corgiController.State.JustGotGrounded)
        {
            // Cancels the horizontal speed given for the jump so the spider does not keep sliding
            // after landing; status 0 returns the animator to its resting value.
            _characterHorizontalMovement.SetHorizontalMove(0);
            _animator.SetInteger("status", 0);

            justGrounded = true;
        }
    }
    private void Start()
    {
        _characterJump = GetComponent<CharacterJump>();
        _characterHorizontalMovement = GetComponent<CharacterHorizontalMovement>();
        _corgiController = GetComponent<CorgiController>();
        _character = GetComponent<Character>();

        // Copied once here, so changing verticalForce later does not change the jump height.
        _characterJump.JumpHeight = verticalForce;

        GetComponent<Health>().OnDeath += OnDeath;
    }

    private void OnDeath()
    {
        attacking = false;
        // Set true so the next Action is not held back waiting for a landing.
        justGrounded = true;

        _animator.SetInteger("status", 0);
    }

    private IEnumerator SearchAndJump()
    {
        if (attacking) yield break;

        if (!justGrounded) yield break; //Only allowed one action in air every time grounded

        // JumpStart below needs jumps left; how often this runs is limited by justGrounded, not by
        // the jump count.
        _characterJump.NumberOfJumpsLeft = 1000; //Recharge Jump without animation

        justGrounded = false;
        attacking = true;

        _animator.SetInteger("status", 1);

        // Animator status 1 is held for 0.2 seconds before the spider turns and jumps.
        yield return new WaitForSeconds(0.2f);

        // A unit horizontal move turns the character to face the King; each helper yields once
        // before setting it. When both x positions are equal, no turn is made.
        if (this.transform.position.x < KingVariables._theKing.transform.position.x) yield return StartCoroutine(changeToRight());

        else if (this.transform.position.x > KingVariables._theKing.transform.position.x) yield return StartCoroutine(changeToLeft());

        // The force is distance times maxHorizontalForce over maxDistance, plus forcePowerUp, then
        // capped at maxJumpForce. With maxHorizontalForce 10, maxDistance 25, forcePowerUp 2 and
        // the King 12.5 units away: 12.5 * 10 / 25 + 2 = 7. The sign then points toward the King,
        // or along the facing when both x values match.
        distanceToPlayer = System.Math.Abs(this.transform.position.x - KingVariables._theKing.transform.position.x);

        // distancia simple
        // a mayor distancia
        float calculatedHorizontalForce = distanceToPlayer * maxHorizontalForce / maxDistance + forcePowerUp;

        //Limit the height of power of the enemy attack
        if (calculatedHorizontalForce > maxJumpForce) calculatedHorizontalForce = maxJumpForce;

        //Change direction choosed to jump
        if (this.transform.position.x > KingVariables._theKing.transform.position.x) _characterHorizontalMovement.SetHorizontalMove(-calculatedHorizontalForce);
        else if (this.transform.position.x < KingVariables._theKing.transform.position.x) _characterHorizontalMovement.SetHorizontalMove(calculatedHorizontalForce);
        else if (!_character.IsFacingRight) _characterHorizontalMovement.SetHorizontalMove(-calculatedHorizontalForce);
        else _characterHorizontalMovement.SetHorizontalMove(calculatedHorizontalForce);

        _characterJump.JumpStart();

        yield return new WaitForSeconds(timeBetweenAttacks);
        // After timeBetweenAttacks the move and animator are reset and attacking is cleared. A new
        // jump still needs a landing to have set justGrounded.
        _characterHorizontalMovement.SetHorizontalMove(0);
        _animator.SetInteger("status", 0);
        attacking = false;

    }

    //Public method to shoot from the main controller AI
    public void Action()
    {
        StartCoroutine(SearchAndJump());
    }

    public IEnumerator changeToLeft()
    {
        yield return new WaitForSeconds(0);
        _characterHorizontalMovement.SetHorizontalMove(-1);
    }
    public IEnumerator changeToRight()
    {
        yield return new WaitForSeconds(0);
        _characterHorizontalMovement.SetHorizontalMove(1);
    }
}
