/*
 * AI action that throws a ball ahead in the character's facing direction and pulls it back,
 * repeating while its state stays active. Entering the state starts ThrowBall unless a cycle is
 * already running. ThrowBall turns the brain off while the ball is out and back on once it
 * returns. It then waits timeBetweenAttacks and starts itself again, or clears _onCycle if the
 * state was left. OnExitState only clears _onState, so a throw already in flight always finishes.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class VoidWalkerBallController : AIAction
{
    [SerializeField] private float ballSpeed;
    [SerializeField] private float ballMaxDistance;
    [SerializeField] private float returnWaitTime;
    [SerializeField] private float timeBetweenAttacks;
    [SerializeField] private CorgiController ball;
    private Character _character;
    /// <summary>
    /// Stops a second ThrowBall from starting when the state is entered again during a running
    /// cycle.
    /// </summary>
    private bool _onCycle;
    private bool _onState;

    private void Awake()
    {
        _character = GetComponent<Character>();
    }

    public override void OnEnterState()
    {
        _onState = true;
        
        if (!_onCycle)
        {
            StartCoroutine(ThrowBall());
        }
    }

    public override void OnExitState()
    {
        _onState = false;
    }

    public override void PerformAction() { }
    
    IEnumerator ThrowBall()
    {
        _onCycle = true;
        
        _brain.BrainActive = false;
        
        var initPos = ball.transform.position;
        // The midpoint and end point are fixed when the throw starts. The loops below still read
        // the current facing to decide which half the ball is in.
        var middlePos = initPos + (_character.IsFacingRight ? ball.transform.right : -ball.transform.right) * (ballMaxDistance/2);
        var finalPos = initPos + (_character.IsFacingRight ? ball.transform.right : -ball.transform.right) * ballMaxDistance;

        var speedFactor = 0f;
        
        // The ball travels outward until it hits something on either side or is ballMaxDistance
        // from where it started.
        while (!ball.State.IsCollidingRight && !ball.State.IsCollidingLeft && Vector3.Distance(initPos, ball.transform.position) < ballMaxDistance)
        {
            
            if (_character.IsFacingRight ? ball.transform.position.x < middlePos.x : ball.transform.position.x > middlePos.x)
            {
                // Speed follows the distance from the nearer end and is clamped to 0.5–1. With
                // ballMaxDistance 10, a ball 1 unit out gets 0.2, clamped to 0.5, and at the
                // midpoint it gets 1, so it slows near both ends.
                speedFactor = Vector3.Distance(ball.transform.position, initPos) /Vector3.Distance(initPos, middlePos);
            }
            else
            {
                speedFactor = Vector3.Distance(ball.transform.position, finalPos) / Vector3.Distance(finalPos, middlePos);
            }
            speedFactor = Mathf.Clamp(speedFactor, 0.5f, 1f);
            
            ball.transform.position = Vector3.MoveTowards(ball.transform.position, finalPos, ballSpeed * speedFactor * Time.deltaTime);

            yield return new WaitForEndOfFrame();
        }
        
        yield return new WaitForSeconds(returnWaitTime);
        
        while (Vector3.Distance(initPos, ball.transform.position) > 0)
        {
            if (_character.IsFacingRight ? ball.transform.position.x < middlePos.x : ball.transform.position.x > middlePos.x)
            {
                speedFactor = Vector3.Distance(ball.transform.position, initPos) /Vector3.Distance(initPos, middlePos);
            }
            else
            {
                speedFactor = Vector3.Distance(ball.transform.position, finalPos) / Vector3.Distance(finalPos, middlePos);
            }
            speedFactor = Mathf.Clamp(speedFactor, 0.5f, 1f);
            
            ball.transform.position = Vector3.MoveTowards(ball.transform.position, initPos, ballSpeed * speedFactor * Time.deltaTime);

            yield return new WaitForEndOfFrame();
        }

        if (_onState)
        {
            _brain.BrainActive = true;
            
            yield return new WaitForSeconds(timeBetweenAttacks);
            
            if (_onState)
            {
                StartCoroutine(ThrowBall());
            }
            else
            {
                _onCycle = false;
            }
        }
        else
        {
            _onCycle = false;
        }
    }
}
