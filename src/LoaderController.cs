/*
 * Drives the loading-screen UI: it scales the canvas, shows the loader while enabled, and switches
 * to the error label when Unity logs an exception. The log handler is attached only between
 * OnEnable and OnDisable.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Utils;
using Game.Context;
using Application = UnityEngine.Application;

namespace Game
{
    /// <summary>
    /// LoaderController is the composition of the UI elements in the Loader scene
    ///
    /// It is used to show the loading screen and the error message if any error occurs
    /// </summary>
    public class LoaderController : MonoBehaviour
    {
        public GameObject Loader;
        public GameObject ErrorLabel;
        public TextMeshProUGUI ErrorText;
        public CanvasScaler UICanvasScaler;
        public TextMeshProUGUI EAText;

        private void Awake()
        {
            UICanvasScaler.scaleFactor = UiScalingUtils.GetUiScale();
            EAText.gameObject.SetActive(true);
        }

        private void OnEnable()
        {
            Application.logMessageReceived += HandleUnityLog;

            Loader.gameObject.SetActive(true);
            ErrorLabel.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= HandleUnityLog;
        }

        void HandleUnityLog(string logString, string stackTrace, LogType type)
        {
            // Only exceptions switch the screen; errors, warnings and ordinary logs are ignored.
            if (type != LogType.Exception)
            {
                return;
            }

            ShowError();
        }

        public void ShowError()
        {
            Loader.gameObject.SetActive(false);
            ErrorLabel.gameObject.SetActive(true);

            // Fades out only if the overlay is not already faded, so repeated errors do not
            // restart the fade.
            if (!Ctx.Deps.OverlayController.IsFaded())
            {
                Ctx.Deps.OverlayController.FadeOut();
            }
        }

        /// <summary>
        /// Leaves the loading scene for the menu scene.
        /// </summary>
        public void BackButtonClicked()
        {
            SceneController.Get().SwitchToMenuScene();
        }
    }
}
