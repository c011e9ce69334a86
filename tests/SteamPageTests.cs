using System.Collections.Generic;
using Game.Context;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    public class SteamPageTests : GameTest
    {
        [Fact]
        public void TheSteamPageKeyOpensTheStorePage()
        {
            Boot();
            var urls = new List<string>();
            System.Action<string, LogType> logged = (message, type) => { if (message.StartsWith("OpenURL")) urls.Add(message); };
            Debug.Logged += logged;
            InputAction key = Ctx.Deps.InputActions.UiControls.OpenSteamPage;
            key.StandInSetValue(1f);
            EngineLoop.Frame();
            key.StandInSetValue(0f);
            Debug.Logged -= logged;

            Assert.Contains(urls, u => u.Contains("store.steampowered.com/app/"));
        }
    }
}
