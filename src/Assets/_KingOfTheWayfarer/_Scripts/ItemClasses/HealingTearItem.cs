/*
 * Pickup that raises the king's maximum healing loads by one and saves this at once. It can be
 * picked only when the base rules pass and the king has a CharacterHealing component.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class HealingTearItem : PickableItem
{
    private CharacterHealing _characterHealing;

    [SerializeField] private int vesselNumber;

    protected override void Start()
    {
        base.Start();

        _characterHealing = KingVariables._theKing.GetComponent<CharacterHealing>();
    }

    protected override bool CheckIfPickable() => base.CheckIfPickable() && _characterHealing;

    protected override void Pick()
    {
        _characterHealing.MaxHealingLoads++;
        _characterHealing.SavePersistentData();
    }
}
