/*
 * Checks that a mod assembly placed in the data folder's mods directory gets loaded and is called
 * in each context. It copies the built TestMod.dll into mods/TestMod and records every Debug log
 * message while the game boots, skips to the menu and plays a level. It then checks the recorded
 * lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Hud.MainMenu;
using Game.Level;
using UnityEngine;
using Xunit;
using Path = System.IO.Path;

namespace Tests
{
    public class ModTests : GameTest
    {
        [Fact]
        public void AModInTheModsFolderIsLoadedEnabledAndToldOfEachContext()
        {
            string dir = Path.Combine(DataPath, "mods", "TestMod");
            Directory.CreateDirectory(dir);
            // The build copies the test mod's project output under the tests' folder.
            File.Copy(Directory.GetFiles(AppContext.BaseDirectory, "TestMod.dll", SearchOption.AllDirectories).Single(), Path.Combine(dir, "TestMod.dll"));
            var logs = new List<string>();
            Action<string, LogType> logged = (message, type) => logs.Add(message);
            Debug.Logged += logged;
            Boot();
            UnityEngine.Object.FindObjectOfType<MainMenu>().SkipToMenu();
            Play(Storage.Main, "two-stations");
            // The handler is removed once the level is playing, so log messages from later tests
            // don't reach this list.
            Debug.Logged -= logged;

            Assert.Empty(EngineLoop.Exceptions);
            Assert.Contains("TestMod enabled", logs);
            // Substring(16) drops the 16-character prefix "TestMod context " with its trailing
            // space, leaving a name such as "Menu". Distinct keeps names in the order they first
            // appear, so Menu must be logged before Play.
            string[] contexts = logs.Where(l => l.StartsWith("TestMod context")).Select(l => l.Substring(16)).ToArray();
            Assert.Equal(new[] { "Menu", "Play" }, contexts.Distinct());
        }
    }
}
