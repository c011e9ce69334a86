/*
 * Performs the open-Steam-page input action and catches every log message starting with OpenURL,
 * expecting one to point at an app page in the Steam store. The handler is removed right after, so
 * it does not outlive the test.
 */
using System.Collections.Generic;
using Game.Context;
using UnityEngine;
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
            Perform(Ctx.Deps.InputActions.UiControls.OpenSteamPage, 1f);
            Debug.Logged -= logged;

            Assert.Contains(urls, u => u.Contains("store.steampowered.com/app/"));
        }
    }
}
