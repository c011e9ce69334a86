using UnityEngine;

namespace Utils
{
	public static class UiScalingUtils
	{
		private const float UiScaleDefault = 35f;

		/// <summary>
		/// Return UI scale as a factor, combining the player's setting with the display scaling
		/// </summary>
		public static float GetUiScale()
		{
			// The setting is a percentage, so a setting of 100 at 140 dpi gives 1 × 2 = 2.
			return Game.PlayerSettings.GetUiScale() / 100f * GetUiScaleFactor();
		}

		/// <summary>
		/// Return safe UI scale according to current safe area of screen
		/// </summary>
		public static float GetUiScaleSafeDefault()
		{
			// check if minimum level of detail is ok for current settings
			float minScale = 0.35f * GetUiScaleFactor();
			// The default, in the setting's percent units, is kept while the safe width still fits
			// 3466 units at 35%. For example, 1920 / (0.35 × 1.37) ≈ 4000.
			if (Screen.safeArea.width / minScale >= 3466f)
				return UiScaleDefault;
			
			// we need bigger UI level of detail to be actually visible on current resolution.
			minScale = Screen.safeArea.width / 3466f;
			return minScale * 100 / GetUiScaleFactor();
		}
		
		/// <summary>
		/// Calculate display scaling from the screen DPI.
		/// </summary>
		/// <returns>Actual display scaling.</returns>
		public static float GetUiScaleFactor()
		{
			var dpi = Screen.dpi;
			// Screen.dpi is 0 when the platform cannot report it, so 96 is assumed, giving 96 / 70
			// ≈ 1.37.
			dpi = (dpi == 0) ? 96 : dpi;
			return dpi / 70;
		}
	}
}
