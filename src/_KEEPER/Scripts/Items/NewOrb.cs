/*
 * A pickup subclass that declares fields but overrides none of PickableItem's behavior.
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class NewOrb : PickableItem
{
    private Collider2D _collider2D;
    public bool firstOrb;
    public GameObject Door1Keeper;
}
