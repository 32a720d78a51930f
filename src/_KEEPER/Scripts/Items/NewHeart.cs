/*
 * A pickup whose Pick adds a new heart through the King's HealthController.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class NewHeart : PickableItem
{
    private Collider2D _collider2D;
    private HealthController _healthController;

    protected override void Pick()
    {
        KingVariables._theKing.GetComponent<HealthController>().AddNewHeart();
    }
}
