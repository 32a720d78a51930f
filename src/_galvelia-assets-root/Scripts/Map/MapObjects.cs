/*
 * Serializable holder of map object state as public boolean fields.
 */
using UnityEngine;
using NaughtyAttributes;

[System.Serializable]
public class MapObjects
{
    // Zona 1
    public bool wotfMainSecretZoneBreakable1;
} //classMapObjects
