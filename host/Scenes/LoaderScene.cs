using Game;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class GameScenes
    {
        private static void BuildLoader() => MenuUi.Loader();

        internal static partial class MenuUi
        {
            /// <summary>
            /// The loading screen shown between scenes: a canvas with the loader and, hidden, the
            /// error view with its back button. It holds no Controllers (SceneController looks for
            /// the next scene's Controllers while it is loaded), so ShowError reaches the
            /// OverlayController of whatever Ctx.Deps is current: the previous scene's, until the
            /// next scene's wakes.
            /// </summary>
            public static void Loader()
            {
                GameObject canvas = MenuCanvas(null, out CanvasScaler scaler);
                canvas.name = "Loader";
                var loader = Add<LoaderController>(canvas);
                loader.UICanvasScaler = scaler;
                Stretch(Add<Image>(Node("Background", canvas.transform)).gameObject);
                loader.Loader = Node("Loading", canvas.transform);
                loader.ErrorLabel = Node("Error", canvas.transform, false);
                loader.ErrorText = Label("ErrorText", loader.ErrorLabel.transform);
                Btn("BackButton", loader.ErrorLabel.transform, 1, loader.BackButtonClicked);
                loader.EAText = Label("EAText", canvas.transform);
                loader.EAText.gameObject.SetActive(false);
            }
        }
    }
}
