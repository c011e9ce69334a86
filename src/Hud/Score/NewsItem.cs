/*
 * Shows one news entry built from three text lines (title, link, image URL). A coroutine downloads
 * the image with UnityWebRequest and turns the texture into a sprite, and a click opens the stored
 * link with Application.OpenURL.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Game.Hud.Score
{
    public class NewsItem : MonoBehaviour
    {
        public TextMeshProUGUI Title;
        public Image Image;

        private string link;

        public void SetItem(IList<string> dataLines)
        {
            // With fewer than three lines the item is only logged and keeps its current active
            // state; lines after the third are ignored.
            if (dataLines.Count < 3)
            {
                Debug.Log("Invalid news item " + string.Join("\n", dataLines));
                return;
            }

            // Activation comes before StartCoroutine, because Unity cannot start a coroutine on an
            // inactive GameObject.
            gameObject.SetActive(true);
            Title.text = dataLines[0];
            link = dataLines[1];
            StartCoroutine(SetImage(dataLines[2]));
        }

        private System.Collections.IEnumerator SetImage(string imageUrl)
        {
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(imageUrl);
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.ConnectionError
                || request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error loading news image" + request.error);
                Image.gameObject.SetActive(false);
            }
            else
            {
                var texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
                var rect = new Rect(0, 0, texture.width, texture.height);
                // The sprite covers the whole texture, with a centre pivot and 100 pixels per
                // unit.
                var sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 100);
                // Any sprite already on the Image is destroyed before the new one is set, so
                // repeated loads do not keep old sprite objects alive.
                if (Image.sprite)
                {
                    Destroy(Image.sprite);
                }

                Image.sprite = sprite;
                Image.gameObject.SetActive(true);
            }
        }

        public void OnClick()
        {
            Application.OpenURL(link);
        }
    }
}
