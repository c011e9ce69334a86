/*
 * Renders the main camera into an off-screen render texture and reads the pixels back, either to a
 * JPEG file or to a Sprite. The camera target and active render texture are reset afterwards.
 */
using System.IO;
using Game.Controller;
using UnityEngine;

namespace Game
{
    public class ScreenshotController : AbstractController, IScreenshotController
    {
        private int imgWidth;
        private int imgHeight;
        private Camera currentCamera;
        
        /// <summary>
        /// Size is the screen size times ratio, truncated: 1920x1080 at ratio 0.5 gives 960x540.
        /// Rendering uses 4x multisampling, and the texture is destroyed once its bytes are
        /// encoded, before the file is written.
        /// </summary>
        public void CaptureScreenshot(string fileName, float ratio = 1f)
        {
            currentCamera = Camera.main;
            imgWidth = (int)(Screen.width * ratio);
            imgHeight = (int)(Screen.height * ratio);
            RenderTexture rt = new RenderTexture(imgWidth, imgHeight, 24, RenderTextureFormat.ARGB32);
            rt.antiAliasing = 4;
            currentCamera.targetTexture = rt;
            currentCamera.Render();

            Texture2D screenShot = new Texture2D(imgWidth, imgHeight, TextureFormat.RGB24, false);
            // ReadPixels copies from RenderTexture.active, so it is set before reading.
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, imgWidth, imgHeight), 0, 0, false);
            var bytes = screenShot.EncodeToJPG();
            Destroy(screenShot);

            File.WriteAllBytes(fileName, bytes);

            RenderTexture.active = null;
            rt.Release();
            Destroy(rt);
            currentCamera.targetTexture = null;
        }
        
        /// <summary>
        /// Always 1920x1080 whatever the screen size. The texture is kept because the returned
        /// sprite draws from it, with the pivot at the lower-left corner.
        /// </summary>
        public Sprite CaptureScreenshotAsSprite()
        {
            currentCamera = Camera.main;
            imgWidth = 1920;
            imgHeight = 1080;
            RenderTexture rt = new RenderTexture(imgWidth, imgHeight, 24, RenderTextureFormat.ARGB32);
            currentCamera.targetTexture = rt;
            RenderTexture.active = rt;
            currentCamera.Render();

            Texture2D screenShot = new Texture2D(imgWidth, imgHeight, TextureFormat.RGB24, false);
            screenShot.ReadPixels(new Rect(0, 0, imgWidth, imgHeight), 0, 0);
            screenShot.Apply();
            Sprite returnValue = Sprite.Create(screenShot, new Rect(0.0f, 0.0f, imgWidth, imgHeight), new Vector2(0, 0));

            RenderTexture.active = null;
            rt.Release();
            Destroy(rt);
            currentCamera.targetTexture = null;
            return returnValue;
        }
    }
}
