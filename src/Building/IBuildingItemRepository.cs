/*
 * Registry of building items. Items are registered and then looked up by generic type, runtime
 * Type, string id or category. A builder for an item type is obtained asynchronously as a Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Game.Building
{
    public interface IBuildingItemRepository
    {
        void Register(IBuildingItem buildingItem);

        IEnumerable<TBuildingItem> GetItems<TBuildingItem>() where TBuildingItem : IBuildingItem;
        IEnumerable<IBuildingItem> GetItems(BuildingCategory buildingCategory, bool all);

        TBuildingItem GetItem<TBuildingItem>() where TBuildingItem : IBuildingItem;
        IBuildingItem GetItem(Type buildItemType);
        IBuildingItem GetItem(string buildItemId);
        Task<IBuilder> GetBuilder<TBuildingItem>() where TBuildingItem : IBuildingItem;
    }
}
