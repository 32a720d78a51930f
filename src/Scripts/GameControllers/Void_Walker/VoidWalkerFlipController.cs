/*
 * AI action that flips the character once when its state is entered and does nothing per frame.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

public class VoidWalkerFlipController : AIAction
{
    private Character _character;
    
    private void Awake()
    {
        _character = GetComponent<Character>();
    }

    public override void OnEnterState()
    {
        _character.Flip(true);
    }

    public override void PerformAction() { }
}
