/*
 * Binds the LevelListItem on the same object to a fixed Main-storage level chosen by Uuid, with a
 * preset screenshot and no saves. Automatic screenshot loading is switched off before SetItem, so
 * the preset texture is shown as it is.
 */
using Game.Context;
using UnityEngine;

namespace Game.Hud.MainMenu
{
    [RequireComponent(typeof(LevelListItem))]
    public class LevelListItemHighlight : MonoBehaviour
    {
        public string Uuid;
        public Texture2D Screenshot;

        private void Start()
        {
            var levelItem = GetComponent<LevelListItem>();
            var levelDefinition = Ctx.Deps.StorageController.GetLevelDefinition(Level.Storage.Main, Uuid);
            levelDefinition.Screenshot = Screenshot;
            levelDefinition.SaveLoadPossible = false;
            levelItem.UpdateScreenshotOnItemChange = false;
            levelItem.SetItem(levelDefinition, false);
        }
    }
}
