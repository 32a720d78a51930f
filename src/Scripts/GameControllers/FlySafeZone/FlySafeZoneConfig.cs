/*
 * Serializable settings for a fly safe zone: a distance range, left and right angle ranges,
 * obstacle layers with a raycast distance, a new-point interval of at least 0.1, and a gizmo
 * toggle.
 */
using NaughtyAttributes;
using UnityEngine;

[System.Serializable]
public class FlySafeZoneConfig
{
    [Header("Settings")]
    [MinMaxSlider(0,100)]
    public Vector2 safeZoneDistance;
    [MinMaxSlider(-360, 360)]
    public Vector2 safeZoneAngleLeft;
    [MinMaxSlider(-360, 360)]
    public Vector2 safeZoneAngleRight;
    public LayerMask obstaclesLayers;
    [Min(0.1f)]
    public float safeZoneNewPointTime;
    public float obstaclesRaycastDistance;
    
    [Header("Debug")]
    public bool drawGizmos;
}
