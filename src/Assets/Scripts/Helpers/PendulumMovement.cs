/*
 * Registers this transform's swing settings with the shared PendulumMovementJobManager while
 * enabled and drives three feedback sets from the angle that manager writes back. Awake picks one
 * random value that serves both as the job's time offset and as the delay before looping feedback
 * starts. OnEnable and OnDisable add and remove the config, and LateUpdate reads its resultAngle
 * each frame.
 */
using System;
using System.Collections;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Random = UnityEngine.Random;

public class PendulumMovement : MonoBehaviour  {
    [SerializeField]
    [MinMaxSlider(0, 100)] private Vector2 delayRandomRange = new Vector2(0, 100);

    
    [SerializeField, MinMaxAttribute(0f, 180f)]
    private float maxAngleRange;

    [SerializeField] private float maxSpeed;
    [Header("Feedbacks")] 
    [SerializeField] private bool isActiveFeedBacks = true;
    [SerializeField] private float percentToChangeFeedback = 0.9f;
    [SerializeField]  private MMFeedbacks startFeedbacks;
    [SerializeField] private MMFeedbacks loopFeedbacks;

     [SerializeField] private MMFeedbacks endFeedbacks;
     private float _random;
    private PendulumConfig _pendulumConfig;

    private void Awake()
    {
        // Chosen once in Awake, so re-enabling the component registers a new config with the same
        // time offset and phase.
        _random = Random.Range(delayRandomRange.x, delayRandomRange.y);
        // Create returns early while a manager exists, so every pendulum can call it and only one
        // manager object is made.
        PendulumMovementJobManager.Create();
    }

    private void OnEnable()
    {
        _pendulumConfig = new PendulumConfig(
            transform,
            maxAngleRange,
            maxSpeed,
            _random
        );

        PendulumMovementJobManager.AddConfig(_pendulumConfig);
    }

    private void OnDisable()
    {
        PendulumMovementJobManager.RemoveConfig(_pendulumConfig);
    }
    
    private IEnumerator Start() {
        yield return new WaitForSeconds(_random);
        if (isActiveFeedBacks)
        {
            loopFeedbacks.Play(true);
        }
    }

    private void LateUpdate()
    {
        if (isActiveFeedBacks)
        {
            var absAngle = Math.Abs(_pendulumConfig.resultAngle);
            // Example: maxAngleRange 60 with percent 0.9 gives a threshold of 54, so past +54
            // degrees the end feedback plays and past -54 the start feedback plays instead of the
            // loop.
            if (absAngle >= maxAngleRange * percentToChangeFeedback)
            {
                loopFeedbacks.Stop(false);
                if (_pendulumConfig.resultAngle > 0)
                {
                    endFeedbacks.Play(false);
                }
                else
                {
                    startFeedbacks.Play(false);
                }
            }
            else
            {
                endFeedbacks.Stop(false);
                startFeedbacks.Stop(false);
                loopFeedbacks.Play(false);
            }    
        }
        
    }
}
