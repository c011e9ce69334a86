/*
 * Options modal whose Hide will not close while a confirmation is pending. The confirmation may be
 * inside the options panel itself or in the modal dialog of the controller for the current game
 * mode.
 */
using Game.Context;
using UnityEngine;

namespace Game.Hud.Modals
{
    public class ModalOptions : AbstractModal
    {
        public Options OptionsPanel;

        public override void Hide()
        {
            // Hide if no confirmation window is shown
            if (OptionsPanel.IsConfirmationModalShown == false)
            {
                // The game mode decides which controller's dialog is asked. A mode not listed here
                // skips this check and closes the modal.
                switch (Ctx.Deps.CurrentMode)
                {
                    case GameMode.Play:
                        if (Ctx.Deps.GameControllers.ModalDialog.IsOptionsConfirmationModalOpened())
                            return;
                        break;

                    case GameMode.Editor:
                        if (Ctx.Deps.EditorController.ModalDialog.IsOptionsConfirmationModalOpened())
                            return;
                        break;

                    case GameMode.Menu:
                        if (Ctx.Deps.MenuController.ModalDialog.IsOptionsConfirmationModalOpened())
                            return;
                        break;
                }

                base.Hide();
            }
        }
    }
}
