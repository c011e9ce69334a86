/*
 * List panel that renders ShownItems as UnlockedItem rows and writes each row's amount from the
 * count stored for that item in UnlockedItems.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Building;
using Game.Hud.LeftPanel;

namespace Game.Hud
{
    public class UnlockedItemList : AbstractListPanel<IBuildingItem, UnlockedItem>
    {
        protected override IList<IBuildingItem> GetItems()
        {
            return ShownItems;
        }

        protected override UnlockedItem GetItemPrefab()
        {
            return Item;
        }

        public UnlockedItem Item;

        public List<IBuildingItem> ShownItems;
        public Dictionary<IBuildingItem, int> UnlockedItems;

        protected override void SetItem(UnlockedItem panelItem, IBuildingItem item, bool evenItem)
        {
            base.SetItem(panelItem, item, evenItem);

            // A linear scan using reference equality on the interface type. First throws if the
            // item has no entry, so every shown item needs a count in UnlockedItems.
            panelItem.ItemAmountText.text = UnlockedItems.First(buildingItem => buildingItem.Key == item).Value.ToString();
        }
    }
}
