/*
 * Building item whose builder comes from an Addressables prefab. CreateBuilder instantiates the
 * prefab under the given parent and hides its BoardNode. It moves the prefab to a fixed scaled
 * board position and returns the prefab's TBuilder component. The non-generic subclass fixes
 * TBuilder to IBuilder.
 */
using System.Collections;
using System.Threading.Tasks;
using Game.Board;
using Game.Context;
using Game.Controller;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utils;

namespace Game.Building {
    public abstract class AddressableLoadingBuildingItem<TBuilder> : IBuildingItem
        where TBuilder : IBuilder {
        public abstract string Id { get; }
        protected abstract string LsKey { get; }
        public abstract BuildingCategory Category { get; }
        public abstract string FontIcon { get; }
        public abstract string ImageIcon { get; }
        public abstract int? BuyPrice { get; }
        public abstract bool IsResearched { get; }
        public abstract ResearchController.Research? UnlockedBy { get; }
        public abstract bool IsAvailableInGame { get; }
        public abstract bool IsInventoryItem { get; }

        protected abstract string PrefabAddress { get; }

        /// <summary>
        /// Builds a new CachedLocalizedString from the UI table and LsKey on every read.
        /// </summary>
        public CachedLocalizedString Name =>
            new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.UiTableReference, this.LsKey);

        public async Task<IBuilder> CreateBuilder(Transform parent) {
            // Items without a prefab address yield no builder, so callers must handle null.
            if (this.PrefabAddress == null) {
                return null;
            }

            GameObject prefab = (GameObject)await (IEnumerator)UnityEngine.AddressableAssets.Addressables.InstantiateAsync(this.PrefabAddress, parent);
            prefab.GetComponent<BoardNode>().Hide();
            // Positions the new instance at board point (-100, -100) at height 0, scaled by
            // GameBoard.
            Vector3 clampPosition = GameBoard.ScalePoint(new Vector2(-100f, -100f), 0f);
            prefab.transform.position = clampPosition;
            // Null if the prefab has no TBuilder component.
            return prefab.GetComponent<TBuilder>();
        }

        public virtual void OnRegistration() { }
    }
    public abstract class AddressableLoadingBuildingItem : AddressableLoadingBuildingItem<IBuilder> {
    }
}
