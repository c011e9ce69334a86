using FMODUnity;
using Game;
using Game.Context;
using Game.Time;
using InputControl;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;
using Xunit;

namespace Tests
{
    public class InputActionsTests : GameTest
    {
        [Fact]
        public void Time5ActionSpeedsUpTheGameClock()
        {
            // Built inactive, then woken at once as a loaded scene: Controllers' Awake finds the rest.
            var root = new GameObject("Controllers");
            root.SetActive(false);
            root.AddComponent<Controllers>();
            Child<EventSystem>(root);
            Child<EventManager>(root);
            Child<InputController>(root);
            var time = Child<TimeController>(root);
            var game = Child<GameController>(root);
            game.TimeControllerInternal = time;
            game.UICanvasScaler = Child<CanvasScaler>(root);
            game.PreviewText = Child<TextMeshProUGUI>(root);
            game.LsAnyPlatform = new CachedLocalizedString("UI", "LsAnyPlatform");
            var info = Child<TimeInfo>(root);
            info.Fast5ButtonSound = Child<StudioEventEmitter>(root);
            root.SetActive(true);
            Assert.Empty(EngineLoop.Exceptions);
            Assert.Equal(TimeController.TimeNormalMultiplier, time.TimeMultiplier);

            root.GetComponent<Controllers>().InputActions.TimeControls.Time5.StandInPerform();

            Assert.Equal(TimeController.TimeFastMultiplier, time.TimeMultiplier);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void SavedKeyBindingIsInForceAfterRestart()
        {
            var first = new GameObject("Controllers").AddComponent<Controllers>();
            first.InputActions.TimeControls.Time5.ApplyBindingOverride(0, "<Keyboard>/f5");
            PlayerSettings.SetKeyBinds(first.InputActions.asset.SaveBindingOverridesAsJson());
            PlayerPrefs.Save();
            // A restart: the scene and input go, and the prefs are read back from the file.
            EngineLoop.Reset();
            InputSystem.StandInReset();
            PlayerPrefs.FilePath = PrefsPath;

            var controllers = new GameObject("Controllers").AddComponent<Controllers>();
            var keyboard = InputSystem.AddDevice<Keyboard>();
            int performed = 0;
            controllers.InputActions.TimeControls.Time5.performed += _ => performed++;
            Press(keyboard[Key.Digit2]);
            Assert.Equal(0, performed);
            Press(keyboard[Key.F5]);

            Assert.Equal(1, performed);
        }

        private static T Child<T>(GameObject parent) where T : Component
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        private static void Press(UnityEngine.InputSystem.Controls.KeyControl key)
        {
            key.StandInSetValue(1f);
            key.StandInSetValue(0f);
        }
    }
}
