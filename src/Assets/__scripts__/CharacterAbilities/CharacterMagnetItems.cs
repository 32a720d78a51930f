using UnityEngine;

/// <summary>
/// Only stores the magnet switches and their delays. There is no behaviour here, so other
/// components must read these values.
/// </summary>
public class CharacterMagnetItems : MonoBehaviour
{
    [SerializeField] private bool magnetCoins;
    public bool MagnetCoins { get => magnetCoins; set => magnetCoins = value; }

    [SerializeField] private float magnetCoinsDelay;
    public float MagnetCoinsDelay { get => magnetCoinsDelay; set => magnetCoinsDelay = value; }

    [SerializeField] private bool magnetHealingBlood;
    public bool MagnetHealingBlood { get => magnetHealingBlood; set => magnetHealingBlood = value; }

    [SerializeField] private float magnetHealingBloodDelay;
    public float MagnetHealingBloodDelay { get => magnetHealingBloodDelay; set => magnetHealingBloodDelay = value; }
}
