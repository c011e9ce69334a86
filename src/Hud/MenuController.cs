/*
 * Implements the MainController contract for the main menu, where there is no game board. At
 * startup it registers its dependencies with the shared context, corrects fullscreen mode and UI
 * scale, finds the modal dialog, Steam storage and hover panel in the scene, and pushes saved
 * volumes into FMOD buses. Board, level, input, camera, timetable and highlight members return
 * null or zero, or do nothing. UI scale is reapplied on each SettingsChanged event while the menu
 * is enabled.
 */
using System.Collections;
using Cinemachine;
using FMOD.Studio;
using FMODUnity;
using Game.Board;
using Game.Context;
using Game.Controller;
using Game.Hud.Modals;
using Game.Level;
using Game.LevelStorage;
using Game.Schedule;
using InputControl;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Bounds = UnityEngine.Bounds;
using TMPro;

namespace Game.Hud
{
	public class MenuController : AbstractController, MainController
	{
		public CanvasScaler UICanvasScaler;

		public TextMeshProUGUI PreviewText;

		public Image Overlay;

		private ModalDialogUiController modalDialog;
		public ModalDialogUiController ModalDialog => modalDialog;

		private SteamUGCStorageController steamUgcStorageController;
		public ISteamUGCStorageController SteamUGCStorageController => steamUgcStorageController;

		private HoverPanel HoverPanel;
		
		protected override void Awake()
		{
			base.Awake();
			// Registers this controller's Deps with the shared Ctx before any other setup runs.
			Ctx.ContextChanged(Deps);

			FixFullscreenMode();

			UpdateUiScale();

			modalDialog = FindObjectOfType<ModalDialogUiController>();
			steamUgcStorageController = FindObjectOfType<SteamUGCStorageController>();
			PreviewText.text = Application.version;
			
			HoverPanel = FindObjectOfType<HoverPanel>();
		}

		private void Start()
		{
			UpdateVolumes();
		}

		private void OnEnable()
		{
			Deps.EventManager.SettingsChanged += UpdateSettings;
		}
		
		private void OnDisable()
		{
			Deps.EventManager.SettingsChanged -= UpdateSettings;
		}

		/// <summary>
		/// Settings hold volumes in decibels, and each is converted to linear gain before it is set
		/// on its FMOD bus. The other buses sit under Master, so their gain is further scaled by
		/// the master level.
		/// </summary>
		public void UpdateVolumes()
		{
			var masterBus = RuntimeManager.GetBus("bus:/Master");
			masterBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetMasterVolume()));

			var uiBus = RuntimeManager.GetBus("bus:/Master/Sounds/Ui");
			uiBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetSoundVolume()));

			var musicBus = RuntimeManager.GetBus("bus:/Master/Music");
			musicBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetMusicVolume()));

			var alertsBus = RuntimeManager.GetBus("bus:/Master/Sounds/Alerts");
			alertsBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetAlertsVolume()));
			
			var ambientBus = RuntimeManager.GetBus("bus:/Master/Sounds/Ambient");
			ambientBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetAmbientVolume()));
			
			var voiceBus = RuntimeManager.GetBus("bus:/Master/Sounds/Narration");
			voiceBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetVoiceVolume()));
		}

		private void UpdateSettings()
		{
			UpdateUiScale();
		}

		/// <summary>
		/// The menu has no storage, level controller or colors, so these members return null and
		/// callers must allow for that.
		/// </summary>
		public IStorageController StorageController => null;
		public ILevelController LevelController => null;
		public Colors GetColors()
		{
			return null;
		}

		public HoverPanel GetHoverPanel()
		{
			return HoverPanel;
		}

		public IGameBoard GetGameBoard()
		{
			return null;
		}

		public IInputController GetInputController()
		{
			return null;
		}

		public BoardCamera GetBoardCamera()
		{
			return null;
		}

		/// <summary>
		/// Waits two seconds after SetResolution so the log reports the mode the window has settled
		/// into.
		/// </summary>
		IEnumerator DelayedFullScreenCheck()
		{
			yield return new WaitForSeconds(2);
			Debug.Log($"Window mode fixed to: {Screen.fullScreenMode}");
		}
		
		private void FixFullscreenMode()
		{
			Debug.Log($"Window mode: {Screen.fullScreenMode}");

			// Exclusive fullscreen and maximized window are reset to fullscreen at the current
			// width and height. Every other mode is left unchanged.
			switch (Screen.fullScreenMode)
			{
				case FullScreenMode.ExclusiveFullScreen
				or FullScreenMode.MaximizedWindow:
					Screen.SetResolution(Screen.width, Screen.height, true);
					StartCoroutine(DelayedFullScreenCheck());
					break;
				default:
					break;
			};
		}

		public void UpdateUiScale()
		{
			UICanvasScaler.scaleFactor = UiScalingUtils.GetUiScale();
		}

		/// <summary>
		/// Highlighting does nothing here, and Highlighted is never assigned, so it stays null.
		/// </summary>
		public void Highlight(Bounds bounds) { }
		public void Highlight(Bounds bounds, Vector2 expands) { }
		public Bounds? Highlighted { get; }

		public void ClearHighlight() { }

		public ModalDialogUiController GetModalDialog()
		{
			return ModalDialog;
		}

		public ITimetable GetTimetable() => null;
		public System.TimeSpan GetCurrentTime() => System.TimeSpan.Zero;
	}
}
