/*
 * A pickup that calls RecoverSoul on the picking collider's CharacterSoul, if the collider has
 * one.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

public class CharacterSoulItem : PickableItem
{
    protected override void Pick()
    {
        if (_pickingCollider != null && _pickingCollider.TryGetComponent(out CharacterSoul soul))
        {
            soul.RecoverSoul();
        }
	}
}
