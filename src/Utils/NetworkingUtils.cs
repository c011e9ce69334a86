using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.Networking;

namespace Utils
{
	public static class NetworkingUtils
	{
		private static readonly Regex Tag = new Regex("<[^>]*>", RegexOptions.Compiled);

		/// <summary>
		/// Downloads a live config page and passes its relevant lines, in order, to
		/// <paramref name="onSuccess"/>: every line with markup tags removed and white space
		/// trimmed, blank lines left out. A missing page or one without such lines calls
		/// <paramref name="onNotFound"/>; any other failure passes its error to
		/// <paramref name="onError"/>.
		/// </summary>
		public static IEnumerator DownloadLiveConfig(string url, Action<IList<string>> onSuccess, Action<string> onError,
			Action onNotFound)
		{
			using (var request = UnityWebRequest.Get(url))
			{
				yield return request.SendWebRequest();

				if (request.result == UnityWebRequest.Result.ProtocolError && request.responseCode == 404)
				{
					onNotFound();
					yield break;
				}

				if (request.result != UnityWebRequest.Result.Success)
				{
					onError(request.error);
					yield break;
				}

				var lines = RelevantLines(request.downloadHandler.text);
				if (lines.Count == 0)
				{
					onNotFound();
					yield break;
				}

				onSuccess(lines);
			}
		}

		private static List<string> RelevantLines(string text)
		{
			var lines = new List<string>();
			foreach (var line in (text ?? "").Split('\n'))
			{
				var relevant = Tag.Replace(line, "").Trim();
				if (relevant.Length > 0)
				{
					lines.Add(relevant);
				}
			}

			return lines;
		}
	}
}
