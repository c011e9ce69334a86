/*
 * Returns the transform of a GameObject or component as a RectTransform; the direct cast throws
 * InvalidCastException on a plain Transform.
 */
using UnityEngine;

namespace Utils
{
	public static class GameObjectExtensions
	{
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
