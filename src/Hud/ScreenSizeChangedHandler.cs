/*
 * Reapplies the options UI scale when the window is resized in windowed mode. It compares the
 * current screen size against the last size it recorded.
 */
using Game.Hud.Modals;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace Game.Hud
{
	public class ScreenSizeChangedHandler : UIBehaviour
	{
		private int previousScreenWidth;
		private int previousScreenHeight;
		
		private bool initialized;

		protected override void OnRectTransformDimensionsChange()
		{
			// The first callback only records the starting size, so the initial layout never
			// triggers a rescale.
			if (!initialized)
			{
				previousScreenWidth = Screen.width;
				previousScreenHeight = Screen.height;
				initialized = true;
				return;
			}

			// Do not adjust UI scaling, when switching to/from fullscreen mode.
			if (Screen.fullScreen)
			{
				return;
			}
			
			if (Screen.width != previousScreenWidth || Screen.height != previousScreenHeight)
			{
				Modals.Options.ApplyUIScale(UiScalingUtils.GetUiScaleSafeDefault());
			}

			previousScreenWidth = Screen.width;
			previousScreenHeight = Screen.height;
		}
	}
}
