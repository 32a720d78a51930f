/*
 * Holds tunable spawn-rate and speed ranges, a distance, and a damageable flag for souls.
 */
using NaughtyAttributes;
using UnityEngine;

public class WastelandBossSoulSpawnerConfig : MonoBehaviour
{
    [MinMaxSlider(0.01f, 100)]
    public Vector2 spawnFrequencyRange;

    [MinMaxSlider(0.01f, 100)]
    public Vector2 soulSpeedRange;

    public float distance;

    public bool IsDamageable { get; set; }
}
