/*
 * Loads in-game news each time the object is enabled. It shows a loader, downloads a live config
 * through NetworkingUtils and hands the resulting lines to NewsItem. A download error, missing
 * news, or an item that is still inactive after SetItem all show the cannot-load panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game.Hud.Score;
using UnityEngine;
using UnityEngine.Networking;

namespace Game.Hud
{
    public class NewsList : MonoBehaviour
    {
        public GameObject NewsLoader;
        public GameObject CantLoadNews;
        public NewsItem NewsItem;

        /// <summary>
        /// Captures the text between the Begin and End markers; Singleline lets the match span
        /// several lines.
        /// </summary>
        private readonly Regex pattern = new Regex(".*=== Begin ===(.*)=== End ===.*", RegexOptions.Singleline);

        private void OnEnable()
        {
            NewsLoader.SetActive(true);
            CantLoadNews.SetActive(false);
            NewsItem.gameObject.SetActive(false);

            StartCoroutine(DownloadNews());
        }

        public void Tutorials()
        {
            Application.OpenURL("https://links.example/RailRouteGameTutorials");
        }

        private IEnumerator DownloadNews()
        {
            yield return Utils.NetworkingUtils.DownloadLiveConfig(
                "https://news.example/ingame-news/",
                ProcessLines,
                DisplayError,
                () => DisplayError("News not found"));
        }

        private void ProcessLines(IList<string> relevantLines)
        {
            NewsItem.SetItem(relevantLines);
            // SetItem shows success by activating the item; if it is still inactive, the lines
            // were not accepted.
            if (NewsItem.gameObject.activeSelf)
            {
                NewsLoader.SetActive(false);
                return;
            }

            DisplayError("Malformed news");
        }

        private void DisplayError(string error)
        {
            Debug.Log(error);
            NewsLoader.SetActive(false);
            CantLoadNews.SetActive(true);
        }
    }
}
