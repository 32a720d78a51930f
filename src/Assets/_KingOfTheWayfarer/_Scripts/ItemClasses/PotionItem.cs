/*
 * Potion pickup that can be taken only while the skill controller's current potion loads are below
 * the maximum, and only by colliders named "The King".
 */
using MoreMountains.CorgiEngine;
using UnityEngine;

public class PotionItem : PickableItem
{
    protected override bool CheckIfPickable() => KingVariables._skillController.potionCurrentLoads < KingVariables._skillController.potionMaxLoads;

    private void OnCollisionStay2D(Collision2D other)
    {
        // The name check runs before the collider is recorded, so no other body ever becomes the
        // picking collider.
        if(other.collider.name != "The King")
            return;
        
        _pickingCollider = other.collider;
        PickItem();
    }
    
    private void OnTriggerStay2D(Collider2D other)
    {
        if(other.name != "The King")
            return;
        
        if(other == _pickingCollider)
            return;
        
        _pickingCollider = other;
        PickItem();
    }
}
