/*
 * List row for a building item that shows the item's name and icon, with the amount text filled in
 * by the list. The list's SetItem assigns BuildingItem, whose setter fills the name and switches
 * between the font icon and the image icon.
 */
using Game.Building;
using Game.Building.Track;
using Game.Hud.LeftPanel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class UnlockedItem : AbstractListPanelItem<IBuildingItem>
    {
        public Image ImageIcon;
        public TextMeshProUGUI FontIcon;
        public TextMeshProUGUI ItemAmountText;
        public TextMeshProUGUI ItemTypeText;

        private IBuildingItem buildingItem;

        public IBuildingItem BuildingItem
        {
            get => buildingItem;
            set
            {
                buildingItem = value;

                var trackItem = buildingItem as TrackItem;
                if (trackItem != null)
                {
                    // Track items also pass their speed to the name format, so a ResearchValue of
                    // 120 supplies "120 km/h".
                    buildingItem.Name.FillLocalizedString(text => ItemTypeText.text = text,$"{trackItem.ResearchValue} km/h");
                }
                else
                {
                    buildingItem.Name.FillLocalizedString(text => ItemTypeText.text = text);    
                }
                
                // A font icon takes precedence over an image. If the item has neither, both icon
                // objects keep their previous visibility.
                if (buildingItem.FontIcon != null)
                {
                    FontIcon.gameObject.SetActive(true);
                    ImageIcon.gameObject.SetActive(false);
                    FontIcon.text = buildingItem.FontIcon;
                }
                else if (buildingItem.ImageIcon != null)
                {
                    FontIcon.gameObject.SetActive(false);
                    ImageIcon.gameObject.SetActive(true);
                    // ImageIcon holds a Resources path, and the sprite is loaded from it each time
                    // the item is set.
                    ImageIcon.sprite = Resources.Load<Sprite>(buildingItem.ImageIcon);
                }
            }
        }

        public override void SetItem(IBuildingItem item, bool even)
        {
            base.SetItem(item, even);
            BuildingItem = item;
        }
    }
}
