/*
 * Shows a texture in a RawImage with its aspect ratio kept by an AspectRatioFitter, falling back
 * to DefaultTexture when no texture is set. Refresh runs again whenever the rect's size changes.
 */
using Game.Context;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class ImageView : MonoBehaviour
    {
        public Texture2D DefaultTexture;
        public RawImage Image;
        public AspectRatioFitter AspectRatioFitter;

        private void OnRectTransformDimensionsChange()
        {
            Refresh();
        }

        public void Refresh()
        {
            Image.gameObject.SetActiveWithCheck(true);

            if (Image.texture == null)
            {
                Image.texture = DefaultTexture;
            }

            // With no texture there is no size to read, so the current ratio is left unchanged.
            if (Image.texture == null)
            {
                return;
            }

            var width = (float) Image.texture.width;
            var height = (float) Image.texture.height;

            // For example, a 1920 by 1080 texture gives a ratio of about 1.78.
            AspectRatioFitter.aspectRatio = width / height;
            Image.texture.wrapMode = TextureWrapMode.Clamp;
        }
    }
}
