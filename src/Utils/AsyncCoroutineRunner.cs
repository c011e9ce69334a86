using UnityEngine;

namespace Utils
{
	/// <summary>
	/// Hidden object that runs the coroutines behind awaited yield instructions. It outlives scene
	/// loads and is made again if it was destroyed.
	/// </summary>
	public class AsyncCoroutineRunner : MonoBehaviour
	{
		private static AsyncCoroutineRunner instance;

		public static AsyncCoroutineRunner Instance
		{
			get
			{
				if (instance == null)
				{
					var holder = new GameObject("AsyncCoroutineRunner");
					DontDestroyOnLoad(holder);
					instance = holder.AddComponent<AsyncCoroutineRunner>();
				}

				return instance;
			}
		}
	}
}
