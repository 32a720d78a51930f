/*
 * Alternates a skull giant between sword and hand attacks. action() does nothing while canAttack
 * is false. The first call always starts a sword attack; later calls wait two seconds and pick at
 * random. Each attack coroutine sets canAttack back to true when it ends.
 */
using MoreMountains.Tools;
using System.Collections;
using UnityEngine;

public class SkullGiantController : MonoBehaviour
{
    #region fields
    private bool firstAttack;
    private bool canAttack = true;
    private int handAttackCounter;

    public Animator animator;
    #endregion fields

    #region unityMethods

    void Start()
    {
        animator.SetInteger("status", 0);
    }



    #endregion unityMethods

    #region Attack

    public void action()
    {
        if (canAttack)
        {
            if (firstAttack)
            {
                StartCoroutine(attackChoice());

            }
            else
            {
                firstAttack = true;
                StartCoroutine(swordAttack());

            }
            canAttack = false;
        }
    }

    #region attack picker

    private IEnumerator attackChoice()
    {
        yield return new WaitForSeconds(2f);

        // A hand attack happens when the dice returns 1, at most three times in a row; swordAttack
        // resets handAttackCounter.
        if (MMMaths.RollADice(2) == 1 && handAttackCounter < 3)
        {
            handAttackCounter++;
            StartCoroutine(handAttack());
        }
        else
        {
            StartCoroutine(swordAttack());
        }
    }

    #endregion attack picker

    #region attacks

    private IEnumerator swordAttack()
    {
        handAttackCounter = 0;

        animator.SetInteger("status", 2);
        yield return new WaitForSeconds(2.55f);

        animator.SetInteger("status", 0);
        // There is 1.5 s of idle after the 2.55 s swing before another attack is allowed.
        yield return new WaitForSeconds(1.5f);

        canAttack = true;
    }

    private IEnumerator handAttack()
    {
        // Beyond 7 units nothing is animated and attacking is re-enabled at once, so the next
        // action goes straight to another two-second choice.
        if (Vector2.Distance(KingVariables._theKing.transform.position, transform.position) < 7)
        {
            animator.SetInteger("status", 1);
            yield return new WaitForSeconds(1.167f);

            animator.SetInteger("status", 0);

        }
        canAttack = true;
    }


    #endregion attacks

    #endregion Attack
}
