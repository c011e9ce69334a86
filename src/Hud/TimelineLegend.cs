/*
 * Each time the legend is enabled, copies the four timeline colors from the shared Colors into its
 * swatches, so color changes appear the next time it opens.
 */
using UnityEngine;

namespace Game.Hud
{
	public class TimelineLegend : MonoBehaviour
	{
		public ColorPickerPreview BlinkingColor;
		public ColorPickerPreview StoppingColor;
		public ColorPickerPreview PassingColor;
		public ColorPickerPreview PastColor;

		private void OnEnable()
		{
			BlinkingColor.UpdateColor(Context.Ctx.Deps.Colors.TimelineBlinkingColor);
			StoppingColor.UpdateColor(Context.Ctx.Deps.Colors.TimelineStoppingColor);
			PassingColor.UpdateColor(Context.Ctx.Deps.Colors.TimelinePassingColor);
			PastColor.UpdateColor(Context.Ctx.Deps.Colors.TimelinePastColor);
		}
	}
}
