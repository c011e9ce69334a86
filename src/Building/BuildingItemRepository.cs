/*
 * Holds the fixed catalogue of building items and answers lookups by exact runtime type, by Id or
 * by category. On Awake each item receives OnRegistration. GetBuilder asks the item of the
 * requested type to create its builder, parented under the repository's transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Board.Build;
using Game.Building.AutoBlock;
using Game.Building.CoachYard;
using Game.Building.Signal;
using Game.Building.Track;
using Game.Building.Tunnel;
using Game.Controller;
using Game.Context;
using Game.Hud.Detail;

namespace Game.Building {
    public class BuildingItemRepository : AbstractController, IBuildingItemRepository {
        
        /// <summary>
        /// Four TrackItem entries share one runtime type and differ only in constructor arguments.
        /// Type-based Single lookups therefore throw for TrackItem, while GetItems&lt;TrackItem&gt;
        /// returns all four.
        /// </summary>
        private readonly List<IBuildingItem> buildingItems = new List<IBuildingItem>() {
            new TrackItem("track0", 0, 800),
            new TrackItem("track1", 1, 2000),
            new TrackItem("track2", 2, 5000),
            new TrackItem("track3", 3, 10000),
            new TrackSpeedChangeItem(),
            new TunnelItem(),
            
            new CoachYardItem(),
            
            new AutoBlockItem(),
            new ManualSignalItem(), new AutoSignalItem(), 
            new Sensor.ArrivalSensorItem(), new Sensor.DepartureSensorItem(), new Sensor.RoutingSensorItem(),
        };

        protected override void Awake() {
            foreach (IBuildingItem buildingItem in buildingItems) {
                this.Register(buildingItem);
            }
        }

        public async Task<IBuilder> GetBuilder<TBuildingItem>() where TBuildingItem : IBuildingItem {
            return await this.GetItem<TBuildingItem>().CreateBuilder(gameObject.transform);
        }

        public void Register(IBuildingItem buildingItem) {
            buildingItem.OnRegistration();
        }

        public IEnumerable<TBuildingItem> GetItems<TBuildingItem>() where TBuildingItem : IBuildingItem {
            // Matches the exact runtime type, so subclasses of TBuildingItem are not returned.
            return this.buildingItems.Where(i => typeof(TBuildingItem) == i.GetType()).OfType<TBuildingItem>();
        }

        public IEnumerable<IBuildingItem> GetItems(BuildingCategory buildingCategory, bool all) {
            // With all set to true, items not available in game are included as well.
            return this.buildingItems.Where(item => item.Category == buildingCategory && (all || item.IsAvailableInGame));
        }

        public TBuildingItem GetItem<TBuildingItem>() where TBuildingItem : IBuildingItem {
            return (TBuildingItem)this.GetItem(typeof(TBuildingItem));
        }

        public IBuildingItem GetItem(Type buildItemType) {
            // Single throws when no item or more than one item has this exact type.
            return this.buildingItems.Single(i => buildItemType == i.GetType());
        }

        public IBuildingItem GetItem(string buildItemId) {
            // Single throws when the Id is unknown or shared by several items.
            return buildingItems.Single(i => buildItemId == i.Id);
        }
    }
}
