/*
 * Row for one save file. SetItem shows the name, in-game time and last write time, and loads the
 * screenshot in a coroutine that first waits for a frame. Renaming swaps the name label for an
 * input field; NameChanged asks the owning SaveList to rename the save and redraws the row from
 * the record it returns.
 */
using System.Collections;
using System.Globalization;
using Game.Hud.LeftPanel;
using Game.Level;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.MainMenu.Saves
{
    public class SaveListItem : AbstractListPanelItem<StorageController.SaveFile>
    {
        public TextMeshProUGUI Name;
        public TextMeshProUGUI InGameTime;
        public TextMeshProUGUI LastWriteTime;
        public ImageView ImageView;
        public TMP_InputField NameEdit;
        
        public SaveList SaveList;

        public override void SetItem(StorageController.SaveFile item, bool even)
        {
            base.SetItem(item, even);
            // Puts a row left in edit mode back to the plain label.
            DefaultEditVisibility();
            Name.text = item.SaveName;
            InGameTime.text = item.InGameTime.ToString();
            LastWriteTime.text = item.LastWriteTime.ToString(CultureInfo.CurrentCulture);
            // The screenshot is loaded separately, so the text fields appear before the image.
            StartCoroutine(LoadScreenshot());
        }

        private IEnumerator LoadScreenshot()
        {
            yield return FrameUtils.WaitForOwnFrame();
            // LoadScreenshot returns a save record, which replaces Item before its Screenshot is
            // shown.
            Item = SaveList.StorageController.LoadScreenshot(Item);
            ImageView.Image.texture = Item.Screenshot;
            ImageView.Refresh();
            yield return null;
        }

        public void Clicked()
        {
            SaveList.ItemClicked(Item);
        }

        public void DeleteClicked()
        {
            SaveList.RemoveItem(Item);
        }

        public void RenameClicked()
        {
            NameEdit.text = Item.SaveName;
            Name.gameObject.SetActive(false);
            NameEdit.gameObject.SetActive(true);
            NameEdit.Select();
        }

        public void DefaultEditVisibility()
        {
            Name.gameObject.SetActiveWithCheck(true);
            NameEdit.gameObject.SetActiveWithCheck(false);
        }

        public void NameChanged()
        {
            // An unchanged name just closes the editor without touching storage.
            if (NameEdit.text == Item.SaveName)
            {
                DefaultEditVisibility();
                return;
            }
            Item = SaveList.Rename(Item, NameEdit.text);
            // The renamed record is redrawn through SetItem, which also restores the label and
            // loads the screenshot again.
            SetItem(Item, Even);
        }
    }
}
