/*
 * Drives the slime boss's attacks: timed leaping jumps toward the king, a corner jump on every
 * fifth jump, acid rain and a burst of spit balls. Update refreshes the horizontal distances to
 * the king and to both corners each frame, and the jump methods turn these into jump force. The
 * jump counter is shared by jumpDecision, jumpAttack and goingToCorner and drives the animator
 * "status" value. Repeating invokes (jumps from Start, rain from awakeAcidRain) run until
 * stopInvoke cancels them all at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

public class BossSlimeController : MonoBehaviour
{
    public float spawnTime = 0.15f;
    public GameObject fallingBall;
    public GameObject ballSpit;
    public float spitSpeed;
    public Character _character;
    public CharacterJump _characterJump;
    public CharacterHorizontalMovement _characterHorizontalMovement;
    public CorgiController _corgiController;
    private float distanceToTarget;
    private float distanceToLeftCorner, distanceToRightCorner;
    /// <summary>
    /// Reference distance for scaling jump force: a jump from 20 units away gets half of
    /// maxHorizontalForce.
    /// </summary>
    private float maxDistance = 40;
    public float jumpForce = 9;
    /// <summary>
    /// Starts at 5 so that the first jumpDecision resets it to 0 and leaps at once.
    /// </summary>
    private int jumpCounter = 5;

    public float maxHorizontalForce;
    public Vector3 leftPosition, rightPosition;

    private Vector2 direction;
    private float distOpositeSide;
    private Vector3 actualSide;
    public Animator animator;

    public int numberOfShots;

    void Start()
    {
        actualSide = rightPosition;
        // Captured only once, so later turns of the character do not change the sign used by the
        // jump methods.
        direction = _character.IsFacingRight ? Vector2.right : Vector2.left;
        _characterJump.JumpHeight = jumpForce;
        // Leaps every 0.8 s after a 5 s delay; each call also raises jumpCounter.
        InvokeRepeating("jumpAttack", 5, 0.8f);
    }
    private void Update()
    {
        // On landing, the horizontal move is cleared so the boss does not slide on; with fewer
        // than five jumps in the cycle, it switches the animator to status 2.
        if (_corgiController.State.JustGotGrounded)
        {
            _characterHorizontalMovement.SetHorizontalMove(0f);
            if(jumpCounter < 5)
            {
                animator.SetInteger("status", 2);
            }

            Debug.Log("contador:" + jumpCounter);
        }
        Vector3 _bossPosition = transform.position;
        // These distances are read later by jumpAttack and goingToCorner, so a jump uses the
        // positions from the most recent frame.
        distanceToTarget = System.Math.Abs(_bossPosition.x - KingVariables._theKing.transform.position.x);
        distanceToLeftCorner = System.Math.Abs(_bossPosition.x - leftPosition.x);
        distanceToRightCorner = System.Math.Abs(_bossPosition.x - rightPosition.x);
    }
    public void awakeAcidRain()
    {
        // Keeps spawning every spawnTime seconds after 0.5 s, until stopInvoke cancels it.
        InvokeRepeating("acidRain", 0.5f, spawnTime);
    }
    public void acidRain()
    {
        // Random.Range swaps the reversed bounds, so each ball falls from 7 to 42 units left of
        // the boss and 14.5 above it.
        Vector3 posMin = new Vector3(UnityEngine.Random.Range(-7f, -42f), 14.5f, 0);
        Instantiate(fallingBall, transform.position + posMin, Quaternion.identity);

    }
    public IEnumerator repeatSpit()
    {
        float time = 2.5f;
        // Fires numberOfShots balls 2.5 s apart; with zero shots, nothing is spawned.
        for(int i=0; i < numberOfShots; i++)
        {
            spit();
            yield return new WaitForSeconds(time);
        }
    }
    public void spit()
    {
        Vector3 posMin = new Vector3(-2f, 0, 0);
        GameObject newBall = Instantiate(ballSpit, transform.position + posMin, Quaternion.identity);
        CorgiController controller = newBall.GetComponent<CorgiController>();
        // Pushes the ball left; a ball whose controller already reports grounded as it spawns is
        // removed at once.
        controller.AddHorizontalForce(-spitSpeed);
        if (controller.State.IsGrounded)
        {
            Destroy(newBall);
        }
    }


    public void stopInvoke()
    {
        // Cancels every invoke on this component, so the repeating jumps from Start stop along
        // with the acid rain.
        CancelInvoke();
    }
    
    
     /// <summary>
     /// Cycles the counter through 0–4: a value above 4 wraps to 0 and leaps at once (the counter
     /// becomes 1); values below 4 set animator status 1; at 4, it jumps to a corner and the
     /// counter becomes 5, which ends the cycle.
     /// </summary>
     public void jumpDecision()
      {
        if (jumpCounter > 4)
        {
            jumpCounter = 0;
        }
        if (jumpCounter == 0)
        {
            jumpAttack();
           
        }
        if (jumpCounter < 4)
        {
            animator.SetInteger("status", 1);
            
            
        }
        if (jumpCounter == 4)
        {
            goingToCorner();



        }
    }
    public void jumpAttack()
     {
        Debug.Log("dentro del jumpAttack");
        jumpCounter++;
        // Force grows linearly with distance: with the king 10 units away and maxHorizontalForce
        // 8, force = 10/40 × 8 = 2.
        float force = (distanceToTarget / maxDistance) * maxHorizontalForce;
        if (transform.position.x < KingVariables._theKing.transform.position.x)
        {
            _characterHorizontalMovement.SetHorizontalMove(-force * direction.x);
        }
        else
        {
            _characterHorizontalMovement.SetHorizontalMove(-force * -direction.x);
        }


           _characterJump.JumpStart();
       
    }
    private void goingToCorner()
    {
        jumpCounter++;
        Debug.Log("going to corner");
        // actualSide starts at rightPosition, so the first corner jump uses the distance to the
        // left corner; the side then alternates on each call.
        if (actualSide == rightPosition)
        {
            float forceToCorner = (distanceToLeftCorner / maxDistance) * maxHorizontalForce;
            _characterHorizontalMovement.SetHorizontalMove(-forceToCorner * -direction.x);
            actualSide = leftPosition;
           
        }
        else
        {
            float forceToCorner = (distanceToRightCorner / maxDistance) * maxHorizontalForce;
            _characterHorizontalMovement.SetHorizontalMove(-forceToCorner * direction.x);
            actualSide = rightPosition;
            
        }
        _characterJump.JumpStart();
    }
    

}
