/*
 * Keeps counts of building items and remembers which items were ever added, raising an
 * inventory-changed event after each change. AddItem creates an entry and marks the item present
 * on its first add. RemoveItem subtracts from the count and, only in editor mode, drops items that
 * reach zero. SavedInventoryController copies both the counts and the presence set for saving and
 * applies them back on load.
 */
using System;
using System.Collections.Generic;
using Game.Building;
using Game.Context;
using Game.Level;
using Game.LevelStorage;
using UnityEngine;

namespace Game
{
    public class InventoryController : Game.Controller.AbstractController, IInventoryController
    {
        [Serializable]
        public class SavedInventoryController
        {
            public LevelContent.InventoryState inventoryState;
            public LevelContent.InventoryState presentOnce;

            private SavedInventoryController()
            {

            }

            public SavedInventoryController(InventoryController inventoryController)
            {
                // A null controller leaves both saved states null.
                if (inventoryController == null) return;
                this.inventoryState = new LevelContent.InventoryState(inventoryController.inventory);
                this.presentOnce = new LevelContent.InventoryState(inventoryController.presentOnce);
            }

            public void Load(InventoryController inventoryController)
            {
                this.inventoryState.ApplyState(inventoryController);
                this.inventoryState.ApplyPresence(inventoryController.presentOnce);
            }
        }

        private readonly Dictionary<IBuildingItem, int> inventory = new Dictionary<IBuildingItem, int>();
        /// <summary>
        /// Items added at least once; only Clear and editor-mode removal at zero unmark them.
        /// </summary>
        private readonly ISet<IBuildingItem> presentOnce = new HashSet<IBuildingItem>();

        public void AddItem(IBuildingItem item, int amount)
        {
            if (inventory.ContainsKey(item))
            {
                inventory[item] += amount;
            }
            else
            {
                inventory.Add(item, amount);
                presentOnce.Add(item);
            }
            Ctx.Deps.EventManager.TriggerInventoryCountChanged();
        }

        public void RemoveItem(IBuildingItem item, int amount)
        {
            // Missing items and zero counts are ignored; otherwise amount is subtracted as given,
            // so a count of 3 minus 2 leaves 1.
            if (!inventory.ContainsKey(item) || inventory[item] == 0) return;
            inventory[item] -= amount;
            // Outside editor mode a zero count stays in the dictionary, so the item reports 0 and
            // WasOnce stays true.
            if (inventory[item] == 0 && Deps.CurrentMode == GameMode.Editor)
            {
                presentOnce.Remove(item);
                inventory.Remove(item);
            }
            Ctx.Deps.EventManager.TriggerInventoryCountChanged();
        }

        public void Clear()
        {
            inventory.Clear();
            presentOnce.Clear();
            Ctx.Deps.EventManager.TriggerInventoryCountChanged();
        }

        public int GetAmountInInventory(IBuildingItem item)
        {
            if (!inventory.ContainsKey(item)) return 0;
            return inventory[item];
        }

        public bool WasOnce(IBuildingItem buildingItem)
        {
            return presentOnce.Contains(buildingItem);
        }
    }
}
