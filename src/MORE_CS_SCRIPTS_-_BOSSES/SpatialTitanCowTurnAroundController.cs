/*
 * Flips the character to face the other way once each time the AI enters this state; it does
 * nothing per frame.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class SpatialTitanCowTurnAroundController : AIAction
{

    Character _character;
    void Awake()
    {
        _character = GetComponent<Character>();
    }

    public override void OnEnterState()
    {
        _character.Flip(true);
    }

    public override void PerformAction()
    {
        
    }
}
