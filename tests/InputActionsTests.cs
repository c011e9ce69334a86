/*
 * Checks the time-control input actions. The fast action and the pause toggle change how far the
 * game clock moves over a fixed number of frames, and the clock widget's buttons set the same
 * multipliers by pointer clicks. A key binding saved to player prefs must be read back by a new
 * Controllers after the engine loop and the input system are reset.
 */
using System;
using Game;
using Game.Context;
using Game.Level;
using Game.Time;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    public class InputActionsTests : GameTest
    {
        [Fact]
        public void Time5ActionSpeedsUpTheGameClock()
        {
            Boot();
            Play(Storage.Main, "two-stations");
            var time = (TimeController)Ctx.Deps.GameControllers.TimeController;
            TimeSpan start = time.CurrentTime;
            EngineLoop.Run(50);
            // The clock's advance over 50 frames at normal speed is the measure for the fast run
            // below.
            TimeSpan normal = time.CurrentTime - start;

            Ctx.Deps.InputActions.TimeControls.Time5.StandInPerform();
            start = time.CurrentTime;
            EngineLoop.Run(50);

            Assert.Equal(TimeController.TimeFastMultiplier, time.TimeMultiplier);
            // Over the same 50 frames the clock must move four to six times as far, so the check
            // is a range rather than an exact ratio.
            Assert.InRange((time.CurrentTime - start).TotalSeconds, normal.TotalSeconds * 4, normal.TotalSeconds * 6);
            Ctx.Deps.InputActions.TimeControls.TimeZeroToggle.StandInPerform();
            start = time.CurrentTime;
            EngineLoop.Run(50);
            // While paused, 50 frames leave the clock exactly where it was.
            Assert.Equal(start, time.CurrentTime);

            // The clock's speed buttons take the same choices by pointer clicks.
            TimeInfo clock = UnityEngine.Object.FindObjectOfType<TimeInfo>();
            PointerClick(clock.Fast25Button.Button);
            Assert.Equal(TimeController.TimeFasterMultiplier, time.TimeMultiplier);
            PointerClick(clock.PauseButton.Button);
            Assert.Equal(TimeController.PauseMultiplier, time.TimeMultiplier);
            // Only exceptions whose message mentions EndlessHints are allowed.
            Assert.DoesNotContain(EngineLoop.Exceptions, e => !e.Message.Contains("EndlessHints"));
        }

        [Fact]
        public void SavedKeyBindingIsInForceAfterRestart()
        {
            var first = new GameObject("Controllers").AddComponent<Controllers>();
            first.InputActions.TimeControls.Time5.ApplyBindingOverride(0, "<Keyboard>/f5");
            // The overrides are stored in prefs as JSON. Save must run before the reset, because
            // only what is in the file is read back.
            PlayerSettings.SetKeyBinds(first.InputActions.asset.SaveBindingOverridesAsJson());
            PlayerPrefs.Save();
            // A restart: the scene and input go, and the prefs are read back from the file.
            EngineLoop.Reset();
            InputSystem.StandInReset();
            // Prefs are pointed at PrefsPath before the new Controllers is created, so the binding
            // is read while it builds its actions.
            PlayerPrefs.FilePath = PrefsPath;

            var controllers = new GameObject("Controllers").AddComponent<Controllers>();
            var keyboard = InputSystem.AddDevice<Keyboard>();
            int performed = 0;
            controllers.InputActions.TimeControls.Time5.performed += _ => performed++;
            Press(keyboard[Key.Digit2]);
            // The 2 key counts for nothing and F5 counts exactly once, which shows the action
            // follows the saved binding.
            Assert.Equal(0, performed);
            Press(keyboard[Key.F5]);

            Assert.Equal(1, performed);
        }
    }
}
