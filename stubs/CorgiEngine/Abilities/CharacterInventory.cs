// Stand-in for the Corgi Engine's CharacterInventory: the character's main inventory.
using MoreMountains.InventoryEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Falls back to a child Inventory or adds an empty one, where the engine's ability finds its
    /// inventories by name.
    /// </summary>
    public class CharacterInventory : CharacterAbility
    {
        public Inventory MainInventory;

        protected override void Initialization()
        {
            base.Initialization();
            if (MainInventory == null) MainInventory = GetComponentInChildren<Inventory>();
            if (MainInventory == null) MainInventory = gameObject.AddComponent<Inventory>();
        }
    }
}
