using UnityEngine;

namespace Utils
{
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Calls SetActive only when the state really changes, which skips the enable and disable
		/// callbacks and layout rebuilds a repeated call would cause.
		/// </summary>
		public static void SetActiveWithCheck(this GameObject gameObject, bool active)
		{
			if (gameObject.activeSelf != active)
			{
				gameObject.SetActive(active);
			}
		}

		public static UnityEngine.RectTransform RectTransform(this GameObject gameObject)
		{
			return (UnityEngine.RectTransform)gameObject.transform;
		}

		public static UnityEngine.RectTransform RectTransform(this Component component)
		{
			return (UnityEngine.RectTransform)component.transform;
		}
	}
}
