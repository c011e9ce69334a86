/*
 * Drives the main menu, the options, the leaderboards and the level editor through simulated
 * pointer, key and typing input on a booted game. Each test boots, usually skips the intro, then
 * relies on GameTest's click, type and wait helpers. Two tests call Restart to check that settings
 * written to the test's own data folder and player prefs are read back on the next start. The
 * leaderboard tests fill the board by switching the Steam user id before each submit and restoring
 * it before the menu reads the board. Hover is the shared step that puts the pointer on a level
 * row and waits until the row's actions appear.
 */
using System;
using System.Linq;
using FMODUnity;
using Game;
using Game.Context;
using Game.Hud;
using Game.Hud.Detail.EditorTimetable;
using Game.Hud.LeftPanel;
using Game.Hud.MainMenu;
using Game.Hud.Modals;
using Game.Hud.Score;
using Game.Level;
using Game.LevelEditor;
using Game.Score;
using Host;
using Steamworks;
using Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class MenuEditorTests : GameTest
    {
        [Fact]
        public void ALevelRowOpensTheRushHourLeaderboardWithThePlayersEntryAndAnothers()
        {
            // Sound events are given half a second of length for this test; Dispose sets the
            // length back to zero.
            RuntimeManager.StandInEventLength = TimeSpan.FromSeconds(0.5);
            Boot();
            PointerClick(Object.FindObjectOfType<MainMenu>().SkipIntroButton);
            PlayerSettings.SetPlayedWavesOfChaos(true);
            LevelDefinition level = Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague-waves");
            // Another player's entry on the level's board, and the player's best from an earlier game here.
            Steamworks.Data.Leaderboard board = Ctx.Deps.SteamController.GetLeaderboard(level, null).Result.Value;
            SteamId player = SteamClient.StandInSteamId;
            // The entry is submitted under id 2 and the player's id is restored right after, so
            // the local score and the game's later submit belong to the player. The middle value
            // of the extra data is the entry's seed, as the second test shows with seed 7.
            SteamClient.StandInSteamId = 2;
            board.SubmitScoreAsync(1500, new[] { 1, 7, 65000 }).Wait();
            SteamClient.StandInSteamId = player;
            StorageController.SubmitScore(level, null, 900);

            // With this seed wave 1 fails (see WavesTests), and the game's score goes to the board. The seed
            // is typed in the settings that the pointer over the row's Play button brings into view, which stay
            // while it is typed; a character a seed can't hold is refused.
            LevelListItem row = Object.FindObjectsOfType<LevelListItem>().Single(r => r.Item?.Uuid == "prague-waves");
            TMPro.TMP_InputField seed = row.MapStartSettings.RandomGeneratorSeed;
            Hover(row);
            EventSystem.PointerMove(row.PlayButton.transform.position);
            EngineLoop.Run(40);
            Assert.InRange(seed.transform.position.x, 0f, Screen.width);
            Hover(row);
            Assert.False(seed.transform.position.x < Screen.width);
            EventSystem.PointerMove(row.PlayButton.transform.position);
            EngineLoop.Run(40);
            PointerClick(seed);
            seed.TypeText("2!");
            Hover(row);
            Assert.Equal("2", seed.text);
            Assert.InRange(seed.transform.position.x, 0f, Screen.width);
            PointerClick(row.PlayButton);
            WaitForGame();
            // The seed typed in the row reaches the start settings of the new game.
            Assert.Equal("2", Ctx.Deps.LevelController.StartSettings.RandomGeneratorSeed);
            ((Game.Time.TimeController)Ctx.Deps.GameControllers.TimeController).Time25();
            // At speed 25 the test waits up to 3000 frames for both the waves screen and a stored
            // finished result, so the score has been sent before the menu is read.
            EngineLoop.RunUntil(() => Object.FindObjectOfType<WavesScreen>() != null && Ctx.Deps.StorageController.GetLastFinished(level, null) != null, 3000);
            WavesScreen screen = Object.FindObjectOfType<WavesScreen>();
            EngineLoop.RunUntil(() => screen.IsShown(), 600);
            PointerClick(screen.MainMenuButton);
            WaitForMenu();
            EngineLoop.Run(60);

            row = Object.FindObjectsOfType<LevelListItem>().Single(r => r.Item?.Uuid == "prague-waves");
            // The row shows the board's entry of the player, in place of the local best.
            Assert.Equal(0.Score(), row.Score.text);
            Assert.Equal("#2 / 2", row.Rank.text);
            Hover(row);
            PointerClick(row.LeaderboardButton);
            EngineLoop.Run(30);
            LeaderboardPanelItem[] entries = Object.FindObjectOfType<LeaderboardModal>().LeaderboardPanel.GetComponentsInChildren<LeaderboardPanelItem>();
            // Entries run from the highest score down. The other player's entry shows "[unknown]"
            // as its name, and the player's shows "Player".
            Assert.Equal(new[] { ("1", "[unknown]", 1500.Score()), ("2", "Player", 0.Score()) },
                entries.Select(e => (e.Position.text, e.PlayerName.text, e.Score.text)));
        }

        [Fact]
        public void TheMenusListsFilterAndSortTheirRowsAndItsLinksOpenTheirAddresses()
        {
            Boot();
            MainMenu menu = Object.FindObjectOfType<MainMenu>();
            PointerClick(menu.SkipIntroButton);
            PlayerSettings.SetPlayedWavesOfChaos(true);
            // Two friends have played the Rush Hour level, and so has the player.
            LevelDefinition level = Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague-waves");
            Steamworks.Data.Leaderboard board = Ctx.Deps.SteamController.GetLeaderboard(level, null).Result.Value;
            SteamId player = SteamClient.StandInSteamId;
            // Ids 2 and 3 become friends. The loop then submits one score per id, including the
            // player's own, each with its seed in the middle slot.
            SteamFriends.StandInFriends.UnionWith(new ulong[] { 2, 3 });
            foreach ((ulong id, int score, int seed) in new[] { (2ul, 1500, 7), (3ul, 900, 9), (player.Value, 1200, 5) })
            {
                SteamClient.StandInSteamId = id;
                board.SubmitScoreAsync(score, new[] { 1, seed, 65000 }).Wait();
            }
            SteamClient.StandInSteamId = player;

            // A name that no level starts with leaves no row, corrected it leaves the one that it names.
            LevelList timetables = menu.TimetableLevelsPanel;
            var filter = Element(timetables, nameof(LevelList.FilterByName)).GetComponent<TMPro.TMP_InputField>();
            PointerClick(filter);
            // No level name starts with "Tx", so the list empties. The backspace and "w" then make
            // the filter "Tw", which leaves only Two Stations.
            filter.TypeText("Tx");
            EngineLoop.Run(3);
            Assert.Empty(timetables.ItemList.GetComponentsInChildren<LevelListItem>());
            filter.TypeText("\bw");
            EngineLoop.Run(3);
            Assert.Equal(new[] { "Two Stations" }, timetables.ItemList.GetComponentsInChildren<LevelListItem>().Select(r => r.Name.text));

            // Each link is clicked through its handler element, and the test checks the last
            // address the application was asked to open.
            PointerClick(menu, nameof(SocialLinks.OpenDiscord));
            Assert.Equal("https://discord.gg/DISCORD_INVITE_CODE", Application.StandInOpenedUrl);
            PointerClick(Object.FindObjectOfType<NewsList>(), nameof(NewsList.Tutorials));
            Assert.Equal("https://links.example/RailRouteGameTutorials", Application.StandInOpenedUrl);

            // The friends' leaderboard, ordered by score, then the other way.
            LevelListItem row = Object.FindObjectsOfType<LevelListItem>().Single(r => r.Item?.Uuid == "prague-waves");
            Hover(row);
            PointerClick(row.LeaderboardButton, 30);
            LeaderboardModal modal = Object.FindObjectOfType<LeaderboardModal>();
            // The friends view holds three entries: the two friends and the player. The first
            // click on the score header sorts them as 900, 1200, 1500, and the second click
            // reverses that order.
            PointerClick(modal.SwitchBenchmarkFriendsButton, 30);
            PointerClick(modal.LeaderboardPanel.SortScore.transform, 30);
            LeaderboardPanelItem[] entries = modal.LeaderboardPanel.GetComponentsInChildren<LeaderboardPanelItem>();
            Assert.Equal(new[] { 900.Score(), 1200.Score(), 1500.Score() }, entries.Select(e => e.Score.text));
            PointerClick(modal.LeaderboardPanel.SortScore.transform, 30);
            entries = modal.LeaderboardPanel.GetComponentsInChildren<LeaderboardPanelItem>();
            Assert.Equal(new[] { 1500.Score(), 1200.Score(), 900.Score() }, entries.Select(e => e.Score.text));

            // The first friend's profile, then a new game with the seed of the first friend's game.
            PointerClick(entries[0].PlayerName);
            // After the descending sort the first entry holds 1500, which was submitted under id
            // 2, so its name opens the profile for id 2.
            Assert.Equal("https://steamcommunity.com/profiles/2", Application.StandInOpenedUrl);
            // Playing with the entry's seed asks for confirmation first; the modal's first button
            // accepts, and the game starts with seed 7.
            PointerClick(entries[0].PlayWithSeedButton);
            PointerClick(Object.FindObjectOfType<GenericModal>().FirstButton);
            WaitForGame();
            Assert.Equal(StringUtils.SeedToString(7), Ctx.Deps.LevelController.StartSettings.RandomGeneratorSeed);
        }

        [Fact]
        public void ThePlayPanelIsDraggedUpToATimetableLevelBelowTheScreenWhichItsRowStarts()
        {
            Boot();
            MainMenu menu = Object.FindObjectOfType<MainMenu>();
            PointerClick(menu.SkipIntroButton);
            PointerClick(menu.PlayNowButton);
            LevelListItem row = menu.TimetableLevelsPanel.ItemList.GetComponentsInChildren<LevelListItem>().Single(r => r.Item.Uuid == "two-stations");
            // The Two Stations row starts below the bottom of the screen, where y is negative.
            float below = row.MainButton.transform.position.y;
            Assert.True(below < 0f);

            // Half a screen's drag up from the panel's first row, once past the event system's threshold, brings the list's end into view.
            Vector2 from = menu.PlayNowLevelsPanel.ItemList.GetComponentInChildren<LevelListItem>().MainButton.transform.position;
            EventSystem.PointerDown(from);
            // A 20-pixel move passes the event system's drag threshold, so the move to 560 pixels
            // scrolls the list rather than clicking the row.
            EventSystem.PointerMove(from + new Vector2(0f, 20f));
            EventSystem.PointerMove(from + new Vector2(0f, 560f));
            EventSystem.PointerUp(from + new Vector2(0f, 560f));
            EngineLoop.Run(30);
            Assert.InRange(row.MainButton.transform.position.y, 0f, Screen.height);
            // ClickRow presses the row's main button 600 pixels left of its centre, beside the
            // name.
            ClickRow(row);
            WaitForGame();
            Assert.Equal("two-stations", Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid);
        }

        [Fact]
        public void OptionsChangedInTheMenuAreInForceAfterTheGameIsStartedAgain()
        {
            Boot();
            MainMenu menu = Object.FindObjectOfType<MainMenu>();
            PointerClick(menu.SkipIntroButton);
            PointerClick(menu.OptionsButton);
            Options options = Object.FindObjectOfType<Options>();
            // The options open on Video, and each tab shows its own widgets only.
            Assert.True(options.Resolutions.gameObject.activeInHierarchy);
            Assert.False(options.MusicVolumeSlider.gameObject.activeInHierarchy);
            // Another screen mode is taken at once and asks to be kept; left unanswered, the old one comes back.
            Choose(options.Resolutions, "1600 x 900");
            Assert.Equal((1600, 900), (Screen.width, Screen.height));
            Assert.True(Object.FindObjectOfType<ResolutionConfigurationModal>().IsShown());
            // The modal is left unanswered for 21 seconds, and within that time the resolution
            // returns to 1920 x 1080.
            EngineLoop.Run(maxSeconds: 21);
            Assert.Equal((1920, 1080), (Screen.width, Screen.height));
            Choose(options.FpsLimit, "60 fps");
            PointerClick(options.AudioButton);
            Assert.False(options.Resolutions.gameObject.activeInHierarchy);
            Slide(options.MusicVolumeSlider, -20);
            Slide(options.MasterVolumeSlider, -6);
            Color blinking = new Color(0.2f, 0.4f, 0.6f, 1f);
            PointerClick(options.AccessibilityButton);
            Assert.False(options.MusicVolumeSlider.gameObject.activeInHierarchy);
            // The colour picker opens from the preview; the test sets its colour directly, then
            // accepts it through the handler element.
            PointerClick(options.ColorTimelineBlinking.colorPreview, 3);
            ColorPickerModal picker = Object.FindObjectOfType<ColorPickerModal>();
            picker.colorPicker.Color = blinking;
            PointerClick(Element(picker, nameof(picker.AcceptClicked)));
            Assert.Equal(blinking, options.ColorTimelineBlinking.colorPreview.color);
            // A keyboard is added so that the interactive rebind of Time5 has a device to listen
            // on; F5 is held for two frames and then released.
            Keyboard keyboard = InputSystem.AddDevice<Keyboard>();
            PointerClick(options.ControlsButton);
            options.ControlsInputActionsContent.GetComponentsInChildren<RebindActionUI>().Single(r => r.actionReference.action.name == "Time5").StartInteractiveRebind();
            keyboard[Key.F5].StandInSetValue(1f);
            EngineLoop.Run(2);
            keyboard[Key.F5].StandInSetValue(0f);
            Assert.Equal(60, Application.targetFrameRate);

            PointerClick(Object.FindObjectOfType<ModalOptions>(), nameof(ModalOptions.Hide));
            Restart();

            Assert.Equal(60, Application.targetFrameRate);
            RuntimeManager.GetBus("bus:/Master/Music").getVolume(out float music);
            RuntimeManager.GetBus("bus:/Master").getVolume(out float master);
            Assert.Equal(0.1f, music, 3);
            Assert.Equal(0.501f, master, 3);
            Assert.Equal(blinking, Ctx.Deps.Colors.TimelineBlinkingColor);
            int performed = 0;
            Ctx.Deps.InputActions.TimeControls.Time5.performed += _ => performed++;
            // Restart resets the input system, so a new keyboard is added. A single F5 press must
            // perform the rebound Time5 exactly once.
            keyboard = InputSystem.AddDevice<Keyboard>();
            Press(keyboard[Key.F5]);
            Assert.Equal(1, performed);
        }

        [Fact]
        public void AColourSavedInAnEarlierRunAndAVolumeAreResetByTheirTabsResetsWhichKeepTheVolumeWhenAnsweredNo()
        {
            // This pref is written before Boot, so the accessibility tab opens already showing
            // red, as from an earlier run.
            PlayerPrefs.SetString("Accessibility.TimelinePastColor", "FF0000FF");
            Boot();
            MainMenu menu = Object.FindObjectOfType<MainMenu>();
            PointerClick(menu.SkipIntroButton);
            PointerClick(menu.OptionsButton);
            Options options = Object.FindObjectOfType<Options>();
            PointerClick(options.AccessibilityButton);
            Assert.Equal(Color.red, options.ColorTimelinePast.colorPreview.color);
            // The reset asks for confirmation, and the first button confirms it.
            PointerClick(options, nameof(Options.ResetAcccessibility));
            PointerClick(Object.FindObjectOfType<GenericModal>().FirstButton);
            Assert.NotEqual(Color.red, options.ColorTimelinePast.colorPreview.color);
            PointerClick(options.AudioButton);
            float standard = options.MusicVolumeSlider.value;
            Slide(options.MusicVolumeSlider, -20);
            PointerClick(options, nameof(Options.ResetAudioSettings));
            // The second button declines, so the music slider keeps -20. The next reset is
            // confirmed with the first button and brings back the value read before the slide.
            PointerClick(Object.FindObjectOfType<GenericModal>().SecondButton);
            Assert.Equal(-20f, options.MusicVolumeSlider.value, 0);
            PointerClick(options, nameof(Options.ResetAudioSettings));
            PointerClick(Object.FindObjectOfType<GenericModal>().FirstButton);
            Assert.Equal(standard, options.MusicVolumeSlider.value);
            // The audio tab stays shown after its reset.
            Assert.True(options.MusicVolumeSlider.gameObject.activeInHierarchy);
        }

        [Fact]
        public void TheOptionsOpenedFromThePauseMenuSwitchTheChromaticAberrationAndTheVignetteOffAndOn()
        {
            Boot();
            PlayText(MainLevelText("two-stations"));
            UnityEngine.Rendering.VolumeProfile profile = Object.FindObjectOfType<PostProcessingControl>().Volume.profile;
            profile.TryGet(out ChromaticAberration aberration);
            profile.TryGet(out Vignette vignette);
            // Both effects are on when the level starts.
            Assert.True(aberration.active && vignette.active);

            // Escape opens the pause menu, and the options are reached from there.
            Escape();
            PointerClick(Object.FindObjectOfType<PauseController>(), nameof(PauseController.OptionsClicked));
            Options options = Object.FindObjectOfType<Options>();
            PointerClick(options.ChromaticAberration);
            PointerClick(options.Vignette);
            // One click on each switch turns both effects off. A second click on the vignette
            // turns only the vignette back on, and the aberration stays off.
            Assert.False(aberration.active);
            Assert.False(vignette.active);
            PointerClick(options.Vignette);
            Assert.False(aberration.active);
            Assert.True(vignette.active);
        }

        [Fact]
        public void AnEditorTimetableWithTwoTrainsIsSavedAndComesBackWithTheLevel()
        {
            Boot();
            PointerClick(Object.FindObjectOfType<MainMenu>().SkipIntroButton);
            EditorController editor = OpenEditor();
            // CreateLevel types a 16 x 10 size, then waits until the editor's current level
            // carries the given name.
            CreateLevel(editor, "Timetabled");
            // Two stations, each with a sign and a platform placed with clicks.
            EditorGameButtons buttons = editor.EditorGameButtons;
            PointerClick(buttons.StationsButton);
            // Cell multiplies by 96. For s=0 the sign goes at column 2, row 6 and the platform at
            // column 2, row 3; for s=1 both are at column 10.
            for (int s = 0; s < 2; s++)
            {
                PointerClick(buttons.StationsPanel, nameof(StationsPanel.NewEntryClicked));
                Click(Cell(2 + 8 * s, 6), 2);
                PointerClick(buttons.StationsPanel.ItemList.GetComponentsInChildren<StationsPanelItem>().Last(), nameof(StationsPanelItem.NewPlatformClicked));
                Click(Cell(2 + 8 * s, 3), 2);
            }
            PointerClick(buttons.StationsButton);

            TimetablePanel timetable = Ctx.Deps.DetailPanel.TimetablePanel;
            TimetableDetailPanel detail = timetable.EditorDetailPanel.TimetableDetailPanel;
            for (int t = 0; t < 2; t++)
            {
                PointerClick(timetable, nameof(TimetablePanel.NewEntryClicked));
                // Each stop's station is picked with a click on its platform: there and back.
                for (int v = 0; v < 2; v++)
                {
                    PointerClick(detail, nameof(TimetableDetailPanel.AddStopClicked));
                    // With t=0 the stops are at columns 4 then 12, which are the first station's
                    // platform then the second's; with t=1 the order is reversed.
                    Click(Cell(4 + 8 * ((t + v) % 2), 3), 3);
                }
                TimetablePanelItemStop[] stops = detail.Stops.GetComponentsInChildren<TimetablePanelItemStop>();
                // The first stop gets a duration of 5, which gives the 08:00:00-08:05:00 visit
                // below.
                Type(stops[0].Duration, "5");
                PointerClick(stops[1].ButtonPlus);
                // A duration that is not a number is shown as 0 a few frames later.
                Type(stops[1].Duration, "abc");
                EngineLoop.Run(3);
                Assert.Equal("0", stops[1].Duration.text);
                PointerClick(detail, nameof(TimetableDetailPanel.BackClicked));
            }
            Game.Train.Train second = Ctx.Deps.Timetable.GetScheduledTrains()[1];
            PointerClick(timetable.ItemList.GetComponentsInChildren<TimetablePanelItem>().Single(r => r.Item == second), nameof(TimetablePanelItem.Clicked));
            // The second scheduled train is opened from its row and removed, which leaves exactly
            // one train.
            PointerClick(detail, nameof(TimetableDetailPanel.RemoveClicked));
            Game.Train.Train train = Ctx.Deps.Timetable.GetScheduledTrains().Single();
            string[] visits = Visits(train);
            // Both stations keep the editor's default name, so the stops differ only in their
            // times.
            Assert.Equal(new[] { "LsNewStation 1 1 08:00:00-08:05:00", "LsNewStation 2 1 08:02:00-08:02:00" }, visits);

            PointerClick(buttons.SettingsButton);
            Save(editor);
            // Escape is pressed up to three times until the editor's pause menu shows, since an
            // open panel may take the first press.
            for (int i = 0; i < 3 && !editor.EditorPauseController.IsShown(); i++)
            {
                Escape();
            }
            PointerClick(Element(editor.EditorPauseController, nameof(editor.EditorPauseController.MainMenu)));
            WaitForMenu();
            EngineLoop.Run(10);
            // Listed with the main levels, each row in its own place.
            LevelListItem[] listed = Object.FindObjectOfType<MainMenu>().EndlessLevelsPanel.ItemList.GetComponentsInChildren<LevelListItem>();
            LevelListItem row = listed.Single(r => r.Item.Name == "Timetabled");
            // The saved level takes its own place in the list rather than being added at the end.
            Assert.NotSame(listed.Last(), row);
            Hover(row);
            PointerClick(row.EditButton);
            editor = WaitForEditor();
            EngineLoop.Run(10);

            Game.Train.Train loaded = Ctx.Deps.Timetable.GetScheduledTrains().Single();
            Assert.Equal(train.ReportingNumber, loaded.ReportingNumber);
            // After the level is reopened in the editor, its one train has the same reporting
            // number and the same stops and times as before the save.
            Assert.Equal(visits, Visits(loaded));
            Transform rows = Ctx.Deps.DetailPanel.TimetablePanel.ItemList;
            // The timetable rows appear a few frames after the editor has loaded, so the test
            // waits for them before it counts them.
            EngineLoop.RunUntil(() => rows.GetComponentsInChildren<TimetablePanelItem>().Length > 0, 300);
            Assert.Single(rows.GetComponentsInChildren<TimetablePanelItem>());
        }

        /// <summary>
        /// The platform number is left empty when a visit has no platform.
        /// </summary>
        private static string[] Visits(Game.Train.Train train) =>
            train.ScheduledVisits.Select(v => $"{v.Station.Name} {v.Platform?.StationNumber} {v.From}-{v.To}").ToArray();

        [Fact]
        public void ALanguageChosenInTheOptionsIsSelectedAgainAfterTheGameIsStartedAgain()
        {
            Boot();
            MainMenu menu = Object.FindObjectOfType<MainMenu>();
            PointerClick(menu.SkipIntroButton);
            PointerClick(menu.OptionsButton);
            PointerClick(Object.FindObjectOfType<Options>().AccessibilityButton);
            TMPro.TMP_Dropdown languages = Object.FindObjectOfType<Options>().Languages;
            // Splitting on both brackets leaves an empty last element, so [^2] is the text inside
            // the last brackets; "X (fr)" gives "fr".
            string[] codes = languages.options.Select(o => o.text.Split('(', ')')[^2]).ToArray();
            Assert.Equal(new[] { "en", "zh-Hans", "fr", "jp-JP", "de" }, codes);
            Choose(languages, languages.options[Array.IndexOf(codes, "fr")].text);
            Assert.Equal("fr", LocalizationSettings.SelectedLocale.Identifier.Code);

            PointerClick(Object.FindObjectOfType<ModalOptions>(), nameof(ModalOptions.Hide));
            Restart();
            // The locale chosen before the restart is selected again after it.
            Assert.Equal("fr", LocalizationSettings.SelectedLocale.Identifier.Code);
        }

        // The pointer over a level row brings out its actions.
        private static void Hover(LevelListItem row)
        {
            // The pointer rests on the row's main button for 30 frames, after which its actions
            // are shown and can be clicked.
            EventSystem.PointerMove(row.MainButton.transform.position);
            EngineLoop.Run(30);
        }
    }
}
