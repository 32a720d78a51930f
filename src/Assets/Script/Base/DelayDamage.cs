/*
 * Serializable pair of a float delay and the integer newCurrentHealt.
 */
using System;

[Serializable]
public struct DelayDamage
{
    public float delay;
    public int newCurrentHealt;
}
