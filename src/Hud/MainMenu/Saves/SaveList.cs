/*
 * Save-game browser used for both loading and saving. ShowForLoad and ShowForSave set the mode,
 * the title, the level and an optional discriminator, then activate the panel.
 * UpdateNowAsyncInternal rebuilds the list from StorageController and lets the base class create
 * SaveListItem rows, each given a back reference to this list. Row clicks come back through
 * ItemClicked, which either overwrites or loads the clicked save. RemoveItem and
 * ClearDiscriminatorClicked clear the rows and rebuild them.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Controller;
using Game.Hud.LeftPanel;
using Game.Level;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.MainMenu.Saves
{
    public class SaveList : AbstractListPanel<StorageController.SaveFile, SaveListItem>
    {
        public StorageController StorageController;
        public SaveListItem SaveListItemPrefab;
        public GameObject NewSaveGameObject;
        public TextMeshProUGUI Title;

        public GameObject DiscriminatorAppliedInfo;
        
        public CachedLocalizedString LsLoad;
        public CachedLocalizedString LsSave;

        protected override bool ManualLayout => false;

        /// <summary>
        /// True in save mode, where clicking a row overwrites that save instead of loading it.
        /// </summary>
        private bool saving;
        private LevelDefinition levelDefinition;
        /// <summary>
        /// When not null, this narrows GetSaves and shows the info box from which
        /// ClearDiscriminatorClicked can lift it.
        /// </summary>
        private string discriminator;
        private List<StorageController.SaveFile> saves = new List<StorageController.SaveFile>();

        protected override void Awake()
        {
            base.Awake();
            // With automatic updates off, the list changes only when UpdateNowAsync is called, as
            // in ShowForSave, RemoveItem and ClearDiscriminatorClicked.
            AutomaticUpdate = false;
            LazyInitiated = true;
            ClearOnClose = true;
        }

        protected override IList<StorageController.SaveFile> GetItems()
        {
            return saves;
        }

        protected override System.Collections.IEnumerator UpdateNowAsyncInternal(bool force)
        {
            // Waits one frame before reading storage.
            yield return null;
            // Filled in place, so GetItems keeps returning the same list instance.
            saves.Clear();
            foreach(var save in StorageController.GetSaves(levelDefinition, discriminator))
            {
                saves.Add(save);
            }

            DiscriminatorAppliedInfo.SetActive(discriminator != null);

            yield return base.UpdateNowAsyncInternal(force);
            // Frees assets that are no longer referenced once the rows have been rebuilt.
            yield return Resources.UnloadUnusedAssets();
        }

        protected override SaveListItem GetItemPrefab()
        {
            return SaveListItemPrefab;
        }

        protected override void SetItem(SaveListItem panelItem, StorageController.SaveFile item, bool evenItem)
        {
            base.SetItem(panelItem, item, evenItem);
            // Rows call back through this reference for clicks, deletes, renames and screenshot
            // loading.
            panelItem.SaveList = this;
        }

        protected override void OnHide()
        {
            base.OnHide();
            Resources.UnloadUnusedAssets();
        }

        public void ShowForLoad(LevelDefinition levelDefinition, string discriminator)
        {
            NewSaveGameObject.SetActive(false);
            LsLoad.FillLocalizedString(s => Title.text = s);
            saving = false;
            this.levelDefinition = levelDefinition;
            this.discriminator = discriminator;
            gameObject.SetActive(true);
        }

        public void ShowForSave(LevelDefinition levelDefinition, string discriminator)
        {
            // The panel is activated and then a refresh is requested; ShowForLoad only activates
            // it.
            gameObject.SetActive(true);
            NewSaveGameObject.SetActive(true);
            LsSave.FillLocalizedString(s => Title.text = s);
            saving = true;
            this.levelDefinition = levelDefinition;
            this.discriminator = discriminator;
            UpdateNowAsync();
        }

        public void CancelClicked()
        {
            gameObject.SetActive(false);
        }

        public void NewSave(string newName = "")
        {
            // Saving is refused when the current level definition does not allow it, and the panel
            // then stays open.
            if (!Game.Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible)
            {
                return;
            }
            Deps.GameController.SaveGame(newName);
            CancelClicked();
        }

        public void ItemClicked(StorageController.SaveFile item)
        {
            if (saving)
            {
                if (!Game.Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible)
                {
                    return;
                }
                // Overwriting is a delete followed by a new save under the old name. For example,
                // clicking "Autosave 2" removes that file and saves the current game as "Autosave
                // 2".
                StorageController.DeleteSave(item);
                NewSave(item.SaveName);
            }
            else
            {
                // In load mode the click loads the save and closes the panel.
                SceneController.Get().LoadSavedGame(item);
                CancelClicked();
            }
        }

        public void RemoveItem(StorageController.SaveFile item)
        {
            StorageController.DeleteSave(item);
            // The rows are cleared and rebuilt, and then listeners receive the level id of the
            // deleted save.
            Clear();
            UpdateNowAsync();
            Deps.EventManager.TriggerEvent(Deps.EventManager.SaveDeleted, item.LevelUuid);
        }

        public void ClearDiscriminatorClicked()
        {
            // With the discriminator dropped, the next refresh passes null to GetSaves and hides
            // the info box.
            discriminator = null;
            Clear();
            UpdateNowAsync();
        }

        public StorageController.SaveFile Rename(StorageController.SaveFile item, string newName)
        {
            return StorageController.Rename(item, newName);
        }
    }
}
