using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Utils
{
	public static class AsyncUtils
	{
		/// <summary>
		/// Wraps a completion handler so it runs only for a successful load; a failed load is
		/// logged instead, and the handler never sees a missing result.
		/// </summary>
		public static Action<AsyncOperationHandle<T>> CompletedCallback<T>(Action<AsyncOperationHandle<T>> onSucceeded)
		{
			return handle =>
			{
				if (handle.Status == AsyncOperationStatus.Succeeded)
				{
					onSucceeded(handle);
				}
				else
				{
					Debug.LogError($"Loading {handle.DebugName} failed: {handle.OperationException}");
				}
			};
		}

		/// <summary>
		/// Loads the addressable asset and hands the handle to <paramref name="onLoaded"/> once it
		/// has loaded successfully.
		/// </summary>
		public static void LoadAssetAsync<T>(string address, Action<AsyncOperationHandle<T>> onLoaded)
		{
			Addressables.LoadAssetAsync<T>(address).Completed += CompletedCallback(onLoaded);
		}
	}
}
