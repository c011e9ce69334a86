/*
 * Swaps a graph point's image between a highlight color and a stored default color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
	public class GraphDataPoint : MonoBehaviour
	{
		public Image HighlightableImage;
		public Color HighlightedColor;

		private Color defaultColor;

		public void Highlight()
		{
			HighlightableImage.color = HighlightedColor;
		}

		public void ClearHighlight()
		{
			HighlightableImage.color = defaultColor;
		}

		public void SetDefaultColor(Color newDefaultColor)
		{
			defaultColor = newDefaultColor;

			// While the point is highlighted, only the stored default changes, and ClearHighlight
			// applies it later.
			if (HighlightableImage.color == HighlightedColor)
			{
				return;
			}

			HighlightableImage.color = defaultColor;
		}
	}
}
