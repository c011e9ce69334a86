/*
 * Asks whether to start a tutorial. On confirmation it saves the current game, then starts the
 * tutorial level in the same scene, with start settings that point back at that save.
 */
using DG.Tweening;
using Game.Context;
using Game.Hud.Modals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

#pragma warning disable 0649

namespace Game.Hud.Elements
{
    public class PlayTutorialModal : AbstractModal
    {
        private Level.Storage storage;
        private string tutorialId;

        public void Show(Level.Storage storage, string tutorialId)
        {
            this.storage    = storage;
            this.tutorialId = tutorialId;
            
            Show();
        }

        public void YesClicked()
        {
            Ctx.Deps.GameController.SaveGameAndWait("before tutorial", saveName =>
            {
                // The save name handed to the callback is recorded as the previous save in the
                // tutorial's start settings.
                var mapStartSettings = new Level.MapStartSettings.MapSettingsBuilder().PreviousSave(saveName).Build();
                var level = Ctx.Deps.StorageController.GetLevelDefinition(storage, tutorialId);
                SceneController.Instance.StartNewGameWithoutReloadingScene(level, mapStartSettings);
            }, true, false);
            
            // Hide runs right after the save is requested, without waiting for its callback.
            Hide();
        }
        
        public void NoClicked()
        {
            Hide();
        }
    }
}
