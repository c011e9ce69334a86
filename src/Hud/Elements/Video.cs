/*
 * Plays a video clip loaded through Addressables by the key in argument 0, with the borders
 * toggled by argument 1. InitElement stores the load handle so that Clear can detach the clip from
 * the player, release that handle and free the render texture.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Video;

namespace Game.Hud.Elements
{
    public class Video : AbstractElement
    {
        public VideoPlayer VideoPlayer;
        public RenderTexture RenderTexture;
        public GameObject Border1;
        public GameObject Border2;
        private AsyncOperationHandle<VideoClip> handle;
        
        public override void InitElement(string[] arguments)
        {
            bool showBorder = true;
            // Borders default to shown; when a second argument is given, they show only if it is
            // "1".
            if (arguments.Length > 1)
                showBorder = arguments[1] == "1";
            
            Border1.gameObject.SetActive(showBorder);
            Border2.gameObject.SetActive(showBorder);
            
            handle = Addressables.LoadAssetAsync<VideoClip>(arguments[0]);
            
            handle.Completed += Utils.AsyncUtils.CompletedCallback<VideoClip>(h =>
            {
                // The load can finish after the player object has been destroyed; Unity's null
                // check then skips the assignment.
                if (VideoPlayer == null)
                    return;
                VideoPlayer.clip = h.Result;
            });
        }

        public override void Clear()
        {
            // The clip is detached before the handle is released, so the player no longer
            // references the released asset.
            VideoPlayer.clip = null;
            Addressables.Release(handle);
            // RenderTexture.Release frees the texture's GPU memory; the asset itself remains and
            // is recreated when it is used again.
            if (RenderTexture != null)
                RenderTexture.Release();
        }
    }
}
