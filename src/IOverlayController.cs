/*
 * Shows and hides plain and blurred overlays, fades the screen, and displays transition or zooming
 * text. Times default to 0.5, and FadeIn can run a DOTween callback when it completes.
 */
using DG.Tweening;

namespace Game
{
    public interface IOverlayController
    {
        void ShowOverlay();
        void HideOverlay();
        
        void ShowBlurOverlay();
        void HideBlurOverlay();
        
        void FadeIn(float fadeTime = 0.5f, TweenCallback onComplete = null);
        void FadeOut(float fadeTime = 0.5f);
        void SlowZoomText(string text, float zoomTime = 0.5f, float fadeTime = 0.5f);
        
        void ShowTransitionText(string text, float fadeTime = 0.5f);
        void HideTransitionText(float fadeTime = 0.5f);
        
        void Clear();
        bool IsFaded();
    }
}
