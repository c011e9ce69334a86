using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
	public static class UiExtensions
	{
		/// <summary>
		/// Waits one frame, so newly added content has its size, then scrolls to the bottom.
		/// </summary>
		public static IEnumerator ScrollToBottomNextFrame(this ScrollRect scrollRect)
		{
			yield return null;
			scrollRect.verticalNormalizedPosition = 0f;
		}

		/// <summary>
		/// Scrolls vertically so <paramref name="item"/>, a child of <paramref name="content"/>,
		/// sits at the top of the view.
		/// </summary>
		public static void ScrollToItem(this ScrollRect scrollRect, RectTransform content, RectTransform item)
		{
			Canvas.ForceUpdateCanvases();
			var view = scrollRect.transform;
			var offset = view.InverseTransformPoint(content.position) - view.InverseTransformPoint(item.position);
			content.anchoredPosition = new Vector2(content.anchoredPosition.x, offset.y);
		}

		/// <summary>
		/// A copy that can be changed without touching the original.
		/// </summary>
		public static ColorBlock Clone(this ColorBlock colors)
		{
			return colors;
		}
	}
}
