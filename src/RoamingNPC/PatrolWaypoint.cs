/*
 * Holds the stop settings of one patrol waypoint: stop chance, base duration and duration
 * variation.
 */
using UnityEngine;

public class PatrolWaypoint : MonoBehaviour {
    
    public float StopProbability = 0.5f;
    public float StopDuration = 3;
    public float StopDurationVariation = 2;

}
