/*
 * Makes a skull slime charge at the king. action() runs only when no charge is pending.
 * searchPlayer disables the AIBrain, turns the slime toward the king and keeps the patrol action's
 * direction in step. charge then winds up, dashes in the facing direction, and finally restores
 * readiness and re-enables the brain.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections;
using UnityEngine;

public class SkullSlimeController : MonoBehaviour
{
    #region fields
    public CharacterHorizontalMovement _characterHorizontalMovement;
    public Character _character;
    public Animator _animator;

    private AIBrain _aiBrain;
    private AIActionPatrolAeternum _patrolAeternum;

    public float chargeForce;
    public float chargeDuration;
    public float prepareDuration;

    private bool readyToCharge = true;

    #endregion fields

    #region unityMethods

    private void Awake()
    {
        _aiBrain = GetComponent<AIBrain>();
        _patrolAeternum = GetComponent<AIActionPatrolAeternum>();
    }

    #endregion unityMethods

    #region action

    public void action()
    {
        if (readyToCharge)
        {
            readyToCharge = false;
            StartCoroutine(searchPlayer());
        }
    }
    #endregion action

    #region searchPlayer

    private IEnumerator searchPlayer()
    {
        _aiBrain.enabled = false;

        // The current move is adjusted by GoOpositeSide to give the patrol's effective direction;
        // a value of 0 never triggers ChangeDirection.
        float lastMove = _characterHorizontalMovement.GetHorizontalMovement() * ((_patrolAeternum.GoOpositeSide) ? -1 : 1);

        // Equal x positions take neither branch and leave the direction as it was.
        if (KingVariables._theKing.transform.position.x > transform.position.x)
        {
            _characterHorizontalMovement.SetHorizontalMove(1);
            // The patrol was heading away from the king, so its direction is switched to match the
            // new move.
            if (lastMove < 0)
            {
                _patrolAeternum.ChangeDirection();
            }
        }
        else if (KingVariables._theKing.transform.position.x < transform.position.x)
        {
            _characterHorizontalMovement.SetHorizontalMove(-1);
            if (lastMove > 0)
            {
                _patrolAeternum.ChangeDirection();
            }
        }




        yield return new WaitForSeconds(0f);

        _characterHorizontalMovement.SetHorizontalMove(0);

        StartCoroutine(charge());



    }
    #endregion searchPlayer

    #region charge

    private IEnumerator charge()
    {
        _animator.SetInteger("status", 1);
        // Status 1 holds for prepareDuration as a wind-up, then status 2 covers the dash.
        yield return new WaitForSeconds(prepareDuration);
        _animator.SetInteger("status", 2);

        // The direction comes from facing, so the move set in searchPlayer decides where the
        // charge goes.
        if (_character.IsFacingRight)
        {
            _characterHorizontalMovement.SetHorizontalMove(chargeForce);
        }
        else
        {
            _characterHorizontalMovement.SetHorizontalMove(-chargeForce);
        }

        yield return new WaitForSeconds(chargeDuration);

        _animator.SetInteger("status", 0);

        readyToCharge = true;

        // The brain comes back only after the full prepare and charge time.
        GetComponent<AIBrain>().enabled = true;
    }

    #endregion charge
}
