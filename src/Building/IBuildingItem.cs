using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utils;

namespace Game.Building
{
    /// <summary>
    /// Something that can be built or held in the inventory.
    /// </summary>
    public interface IBuildingItem
    {
        /// <summary>
        /// The Id is used for lookup in the item repository.
        /// </summary>
        string Id { get; }
        BuildingCategory Category { get; }
        CachedLocalizedString Name { get; }
        /// <summary>
        /// Items have both a font icon and an image icon.
        /// </summary>
        string FontIcon { get; }
        string ImageIcon { get; }

        /// <summary>
        /// Null for vehicles or other objects that cannot be bought directly, only through specific contracts
        /// </summary>
        int? BuyPrice { get; }

        /// <summary>
        /// Availability combines IsResearched, UnlockedBy and IsAvailableInGame.
        /// </summary>
        bool IsResearched { get; }
        /// <summary>
        /// Null when no research is needed to unlock the item.
        /// </summary>
        ResearchController.Research? UnlockedBy { get; }

        /// <summary>
        /// Determines whether the item is on the list and is available for purchase
        /// </summary>
        bool IsAvailableInGame { get; }
        
        /// <summary>
        /// Inventory items are not built directly, only by bulldozing other items
        /// </summary>
        bool IsInventoryItem { get; }

        /// <summary>
        /// Builders are created asynchronously under the given parent.
        /// </summary>
        Task<IBuilder> CreateBuilder(Transform parent);
        /// <summary>
        /// Called when the item is registered in the repository.
        /// </summary>
        void OnRegistration();
    }
}
