/*
 * A pickup that can only be taken while the dark portal skill has fewer loads than its maximum.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

public class DarkPortalItem : PickableItem
{
    protected override bool CheckIfPickable()
    {
        return KingVariables._skillController.darkPortalCurrentLoads < KingVariables._skillController.darkPortalMaxLoads;
    }
}
