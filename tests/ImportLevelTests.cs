/*
 * Imports a level into community storage by pasting its compressed text into the main menu's
 * add-level panel. It then checks both answers offered when the same level is pasted again. The
 * pasted text is a main level with a semaphore section added to its content line, so every stored
 * copy must keep that facing, its two stations and its one train.
 */
using System.IO;
using System.Linq;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using UnityEngine;
using Utils;
using Xunit;
using Path = System.IO.Path;

namespace Tests
{
    public class ImportLevelTests : GameTest
    {
        [Fact]
        public void AStoredLevelPastedAgainIsAddedAsNewOrOverwritten()
        {
            Boot();
            var menu = Object.FindObjectOfType<MainMenu>();
            menu.SkipToMenu();
            // A level with a signal's facing in its content line, and its stations in their own section.
            string code = CompressUtils.Compress(MainLevelText("two-stations").Replace("{\"availableResearchState\"",
                "{\"semaphoreContent\":{\"semaphores\":[{\"gridPoint\":{\"x\":6.0,\"y\":0.0},\"facingAzimuth\":90.0}]},\"availableResearchState\""));
            // The Replace puts semaphoreContent in front of availableResearchState as the first
            // key of the content object. The first paste stores the level under its own uuid,
            // "two-stations".
            AddCommunityLevelPanel panel = Paste(menu, code);
            Assert.NotNull(Ctx.Deps.StorageController.GetLevelDefinition(Storage.Community, "two-stations"));

            PointerClick(Paste(menu, code), "AddAsNewButton");
            PointerClick(Paste(menu, code), "OverwriteButton");
            Assert.False(panel.WriteFailedMessage.activeSelf);
            // Add-as-new creates a second directory and overwrite replaces an existing one, so
            // exactly two remain. Each directory is named after the Uuid of the level stored in
            // it.
            string[] uuids = Directory.GetDirectories(Path.Combine(DataPath, "community levels")).Select(Path.GetFileName).ToArray();
            Assert.Equal(2, uuids.Length);
            foreach (string uuid in uuids)
            {
                Level level = Ctx.Deps.StorageController.LoadLevel(Ctx.Deps.StorageController.GetLevelDefinition(Storage.Community, uuid));
                Assert.Equal(uuid, level.LevelDefinition.Uuid);
                Assert.Equal(new[] { "Alpha", "Beta" }, level.RailNetwork.Stations.Select(s => s.name));
                Assert.Equal(90f, level.SemaphoreContent.semaphores.Single().facingAzimuth);
                Assert.Equal("R1", level.TextRefsTrains.Single().Train.ReportingNumber);
            }
        }

        private static AddCommunityLevelPanel Paste(MainMenu menu, string code)
        {
            menu.AddLevelClicked();
            var panel = Object.FindObjectOfType<AddCommunityLevelPanel>();
            panel.LevelText.text = code;
            // Three frames let the panel react to the pasted text before the caller reads it or
            // clicks its buttons.
            EngineLoop.Run(3);
            return panel;
        }
    }
}
