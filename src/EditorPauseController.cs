/*
 * Pause menu for the level editor. Toggling shows or hides this object together with the shared
 * overlay, and the menu offers reload, options, quit and a return to the main menu. Leaving for
 * the menu asks for confirmation while the editor is still saving.
 */
using System.Collections;
using Game.Hud;
using Game.Hud.Modals;
using JetBrains.Annotations;
using UnityEngine;

namespace Game
{
	public class EditorPauseController : MonoBehaviour
	{
		public LevelEditor.EditorController EditorController;
		public LevelController           LevelController;
		public ModalOptions              Options;

		[Header("Localizations")]
		public Utils.CachedLocalizedString LsSaveInProgressTitle;
		public Utils.CachedLocalizedString LsSaveInProgressText;
		public Utils.CachedLocalizedString LsCancel;
		public Utils.CachedLocalizedString LsContinue;

		/// <summary>
		/// Visibility flag read by TogglePauseMenu and IsShown, set together with activating this
		/// object.
		/// </summary>
		private bool shown;

		public void TogglePauseMenu()
		{
			if (shown)
			{
				ClosePauseMenu();
			}
			else
			{
				ShowPauseMenu();
			}
		}

		private void ShowPauseMenu()
		{
			gameObject.SetActive(true);
			shown = true;

			Context.Ctx.Deps.OverlayController.ShowOverlay();
		}

		[UsedImplicitly]
		public void ClosePauseMenu()
		{
			gameObject.SetActive(false);
			shown = false;
			
			Context.Ctx.Deps.OverlayController.HideOverlay();

			// Closing the menu also hides an options modal that is still open.
			if (Options != null)
			{
				if (Options.IsShown())
				{
					Options.Hide();
				}
			}
		}

		public bool IsShown()
		{
			return shown;
		}

		[UsedImplicitly]
		public void Exit()
		{
			Application.Quit();
		}

		[UsedImplicitly]
		public void ReloadClicked()
		{
			StartCoroutine(Reload());
		}

		/// <summary>
		/// Waits for the editor reload to finish and then toggles the menu, which closes it when it
		/// is shown.
		/// </summary>
		private IEnumerator Reload()
		{
			yield return EditorController.Reload();
			TogglePauseMenu();
			yield return null;
		}

		public void OptionsClicked()
		{
			// The modal is kept so that ClosePauseMenu can hide it.
			Options = ModalDialogUiController.CreateCustom<ModalOptions>();
			Options?.Show();
		}

		[UsedImplicitly]
		public void MainMenu()
		{
			if (Context.Ctx.Deps.EditorController.savingInProgress)
			{
				// While saving, Continue switches to the menu scene, and Cancel is given no
				// action.
				ModalDialogUiController.CreateTopmostModalDialog()
				                        .WithTitle(LsSaveInProgressTitle)
				                        .WithText(LsSaveInProgressText)
				                        .WithButton(LsContinue, SceneController.Get().SwitchToMenuScene)
				                        .WithButton(LsCancel, null)
				                        .Show();
			}
			else
			{
				SceneController.Get().SwitchToMenuScene();
			}
		}
	}
}
