using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

public class PlatformParticleController : MonoBehaviour
{
    private Character _character;
    public float negativeChance;
    public MMFeedbacks sandFeedBack;
    private bool end = true;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (end)
        {
            if (other.gameObject.name == "The King")
            {
                StartCoroutine(GoParticles());
            }
        }
    }
    
    IEnumerator GoParticles()
    {
        var roll = UnityEngine.Random.Range(0, 100);
        if (roll >= negativeChance)
        {
            end = false;
            sandFeedBack?.Initialization();
            sandFeedBack?.PlayFeedbacks();
            yield return new WaitForSeconds(2.5f);
            sandFeedBack?.StopFeedbacks();
            end = true;
        }
    }
}
