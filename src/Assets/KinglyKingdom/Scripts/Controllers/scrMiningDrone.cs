/*
 * Aims a drone at target every physics step and stretches its laser sprite to reach it. An endless
 * coroutine cycles the laser's animator status and feedbacks between on and off phases of random
 * length.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using NaughtyAttributes;
using UnityEngine;

public class scrMiningDrone : MonoBehaviour
{   public Transform target;
    public SpriteRenderer laserRenderer;
    public float width;
    [MinMaxSlider(1f, 5f)]
    public Vector2 droneOn,droneOff;
    [SerializeField] private MMFeedbacks startDroneFeedbacks;
    public float delay;
    public Animator animator;
    
   
    
    private float baseY;
    [SerializeField] private bool bossSpecial;
    
    private void Start()
    {
        // bossSpecial drones only cache baseY and run no cycle; other drones get a random start
        // delay of 0 to 3 seconds, replacing the inspector value.
        if (bossSpecial)
        {
            baseY = laserRenderer.transform.localScale.y;
        }
        else
        {
            delay = Random.Range(0f, 3f);
            StartCoroutine(drone());
            baseY = laserRenderer.transform.localScale.y;
        }
    }

    private void FixedUpdate()
    {   var v3 = target.position - transform.position;
        float ang = Vector2.SignedAngle(Vector3.right, v3);
        transform.rotation = Quaternion.AngleAxis(ang, Vector3.forward);
        // Dividing by localScale.x keeps the world length equal to the distance: 6 units at scale
        // 2 gives size.x 3.
        laserRenderer.size = new Vector2 (Vector2.Distance(target.position, laserRenderer.transform.position) / laserRenderer.transform.localScale.x, laserRenderer.size.y);
        // baseY is the cached starting scale, so width multiplies it without compounding across
        // steps.
        laserRenderer.transform.localScale = new Vector3(laserRenderer.transform.localScale.x, baseY * width, laserRenderer.transform.localScale.z);
    }
    IEnumerator drone()
    {
        yield return new WaitForSeconds(delay);
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(droneOn.x, droneOn.y));
            
            
            startDroneFeedbacks?.StopFeedbacks();
            animator.SetInteger("status", 0);
            yield return new WaitForSeconds(Random.Range(droneOff.x, droneOff.y));
            
            startDroneFeedbacks?.PlayFeedbacks();
            animator.SetInteger("status", 1);
        }
    }}
