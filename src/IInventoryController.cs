/*
 * Tracks how many of each building item the inventory holds. Amounts are added or removed, and
 * WasOnce answers per item.
 */
using Game.Building;

namespace Game
{
    public interface IInventoryController
    {
        void AddItem(IBuildingItem item, int amount);
        void RemoveItem(IBuildingItem item, int amount);

        void Clear();
        int GetAmountInInventory(IBuildingItem item);

        bool WasOnce(IBuildingItem buildingItem);
    }
}
