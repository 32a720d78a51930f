/*
 * Serializable group of eight boolean flags, all false by default, which Unity saves and shows as
 * one field of the object that owns it.
 */
using UnityEngine;

[System.Serializable]
public class KingItems
{
    public bool BasicAttackItem = false;
    public bool DragonSlayerItem = false;
    public bool CrystalArrowItem = false;
    public bool FireArrowItem = false;
    public bool TrueSightItem = false;
    public bool FreezeArrowItem = false;
    public bool LightArrowItem = false;
    public bool DarkArrowItem = false;
}
