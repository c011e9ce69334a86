/*
 * Turns the chromatic aberration and vignette overrides in a URP Volume profile on or off to match
 * player settings. It does this on enable and on each SettingsChanged event while enabled.
 */
using Game.Controller;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Game.Hud
{
	public class PostProcessingControl : AbstractController
	{
		public Volume Volume;

		private ChromaticAberration ChromaticAberration;
		private Vignette Vignette;

		private void Awake()
		{
			base.Awake();
			
			// TryGet leaves a field null when the profile lacks that override, which is why
			// UpdateSettings checks for null.
			Volume.profile.TryGet(out ChromaticAberration);
			Volume.profile.TryGet(out Vignette);
		}

		private void OnEnable()
		{
			Deps.EventManager.SettingsChanged += UpdateSettings;
			UpdateSettings();
		}
		
		private void OnDisable()
		{
			Deps.EventManager.SettingsChanged -= UpdateSettings;
		}

		private void UpdateSettings()
		{
			if (ChromaticAberration != null)
			{
				ChromaticAberration.active = PlayerSettings.GetChromaticAberration();
			}

			if (Vignette != null)
			{
				Vignette.active = PlayerSettings.GetVignette();
			}
		}
	}
}
