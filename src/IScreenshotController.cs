/*
 * Saves a screenshot to a named file or returns one as a Sprite.
 */
using UnityEngine;

namespace Game
{
    public interface IScreenshotController
    {
        void CaptureScreenshot(string fileName, float ratio = 1f);
        Sprite CaptureScreenshotAsSprite();
    }
}
