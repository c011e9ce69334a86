/*
 * Shows and hides a dialog by toggling its own game object; Load passes the input field's raw
 * text, with default settings, to the SceneController found in Awake to start a game.
 */
using Game.Level;
using TMPro;
using UnityEngine;

namespace Game.LevelEditor
{
    public class LoadCustomLevelDialog : MonoBehaviour
    {
        public TMP_InputField LevelText;
        private SceneController sceneController;

        private void Awake()
        {
            sceneController = FindObjectOfType<SceneController>();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Load()
        {
            sceneController.StartNewGame(LevelText.text, new DefaultSettings());
        }
    }
}
