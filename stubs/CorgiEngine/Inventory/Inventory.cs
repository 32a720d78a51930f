// Stand-in for the Corgi Engine's Inventory Engine (MoreMountains.InventoryEngine) as this game calls it: an inventory of
// items by id and quantity, a picker that puts its item in the player's main inventory on touch, the input manager.
using System;
using System.Collections.Generic;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace MoreMountains.InventoryEngine
{
    [Serializable]
    public class InventoryItem
    {
        public string ItemID;
        public int Quantity = 1;
        public int MaximumStack = 1;
    }

    public class Inventory : MonoBehaviour
    {
        public List<InventoryItem> Content = new List<InventoryItem>();

        // The indexes of the slots that hold the item.
        public virtual List<int> InventoryContains(string searchedItemID)
        {
            var list = new List<int>();
            for (int i = 0; i < Content.Count; i++)
                if (Content[i] != null && Content[i].ItemID == searchedItemID && Content[i].Quantity > 0) list.Add(i);
            return list;
        }

        public virtual int GetQuantity(string searchedItemID)
        {
            int total = 0;
            foreach (var item in Content)
                if (item != null && item.ItemID == searchedItemID) total += item.Quantity;
            return total;
        }

        public virtual bool AddItem(InventoryItem itemToAdd, int quantity)
        {
            if (itemToAdd == null || quantity <= 0) return false;
            foreach (var item in Content)
                if (item != null && item.ItemID == itemToAdd.ItemID) { item.Quantity += quantity; return true; }
            Content.Add(new InventoryItem { ItemID = itemToAdd.ItemID, Quantity = quantity, MaximumStack = itemToAdd.MaximumStack });
            return true;
        }

        public virtual bool RemoveItem(string itemID, int quantity)
        {
            foreach (var item in Content)
                if (item != null && item.ItemID == itemID && item.Quantity >= quantity) { item.Quantity -= quantity; return true; }
            return false;
        }
    }

    public class ItemPicker : MonoBehaviour
    {
        public InventoryItem Item = new InventoryItem();
        public int Quantity = 1;
        public Action onPick;

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            var character = collider.GetComponentInParent<Character>();
            if (character == null || character.CharacterType != Character.CharacterTypes.Player) return;
            var inventory = character.GetComponent<CharacterInventory>();
            if (inventory == null || inventory.MainInventory == null) return;
            if (!inventory.MainInventory.AddItem(Item, Quantity)) return;
            onPick?.Invoke();
            Destroy(gameObject);
        }
    }

    // The inventory's input handler: the game only switches it off while a menu is open.
    public class InventoryInputManager : MonoBehaviour
    {
    }
}
