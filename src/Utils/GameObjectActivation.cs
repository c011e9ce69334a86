using UnityEngine;

namespace Game
{
	/// <summary>
	/// In the game's root namespace, so every game file reaches it without an import.
	/// </summary>
	public static class GameObjectActivation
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
	}
}
