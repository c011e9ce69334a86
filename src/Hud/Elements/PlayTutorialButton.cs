/*
 * Shows a tutorial entry that marks itself finished through FinishedContent. When clicked, it
 * opens a PlayTutorialModal with the tutorial id and storage read from the element arguments.
 */
using Game.Context;
using Game.Level;
using UnityEngine;

#pragma warning disable 0649

namespace Game.Hud.Elements
{
    public class PlayTutorialButton : AbstractElement
    {
        private string tutorialId;
        private Storage storage;
        public  GameObject FinishedContent;
        
        public Utils.CachedLocalizedString LsPlayTutorialTitle;
        public Utils.CachedLocalizedString LsPlayTutorialText;
        public Utils.CachedLocalizedString LsYes;
        public Utils.CachedLocalizedString LsNo;

        /// <summary>
        /// Argument 0 is the tutorial id; an optional argument 1 of "1" picks Tutorial storage,
        /// anything else Main.
        /// </summary>
        public override void InitElement(string[] arguments)
        {
            tutorialId = arguments[0];
            storage = arguments.Length > 1 && arguments[1] == "1" ? Storage.Tutorial : Storage.Main;

            // The finished state is read once, at init, and is not refreshed afterwards.
            FinishedContent.SetActive(Ctx.Deps.StorageController.IsFinished(tutorialId));
        }

        public void OnButtonClick()
        {
            // When CreateCustom returns null, the null-conditional call makes the click do
            // nothing.
            ModalDialogUiController.CreateCustom<PlayTutorialModal>()?.Show(storage, tutorialId);
        }
    }
}
