/*
 * Tests that drive the level editor through its own controls and check what each action leaves
 * behind. Each test boots, skips the main menu's intro and reaches the editor, either opening it
 * fresh and creating a level or editing a stored one. It then acts through pointer clicks, board
 * presses, typing, sliders and dropdowns, running engine frames where the UI needs them. The
 * results are read from the services under Ctx.Deps, from which UI parts are active, or from the
 * level file written under DataPath. The ChangeMode helper holds the one step order the mode
 * switch needs: choose the mode, let frames pass, then answer the confirmation dialog.
 */
using System.IO;
using System.Linq;
using Game;
using Game.Board;
using Game.Context;
using Game.Hud;
using Game.Hud.Detail.EditorTimetable;
using Game.Hud.LeftPanel;
using Game.Hud.MainMenu;
using Game.Hud.Menu;
using Game.Level;
using Game.LevelEditor;
using Game.LevelEditor.RushHour;
using Game.LevelStorage;
using Game.Railroad;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;
using Path = System.IO.Path;

namespace Tests
{
    /// <summary>
    /// Every fact starts from Boot and the skip-intro click, then reads game state only through
    /// Ctx.Deps, the editor's panels and the files under DataPath.
    /// </summary>
    public class EditorTests : GameTest
    {
        [Fact]
        public void ALevelCreatedInTheEditorWithATrackIsSavedAndTestPlayedFromTheBar()
        {
            Boot();
            PointerClick(Object.FindObjectOfType<MainMenu>().SkipIntroButton);
            EditorController editor = OpenEditor();
            EditorGameButtons buttons = editor.EditorGameButtons;
            SettingsPanel settings = buttons.SettingsPanel;
            Assert.True(settings.IsShown());
            // Opening the editor makes no level; one exists only after CreateLevel, and the later
            // settings and timetable steps depend on that.
            Assert.Null(editor.LevelController.CurrentLevel);

            CreateLevel(editor, "Created");
            // A new level is 10 rows by 16 columns; the file check below walks exactly these 16
            // columns.
            Assert.Equal(10, editor.GameGrid.RowsCount());
            Assert.Equal(16, editor.GameGrid.ColumnsCount());

            // The research screen's toggle sets an item researched from the level's start.
            PointerClick(buttons.ResearchButton, 10);
            // The first item not yet researched is picked, so the toggle's effect shows as
            // Researched turning true.
            ResearchPanelItem item = Object.FindObjectsOfType<ResearchPanelItem>().First(i => !i.Item.Researched);
            PointerClick(item.DefaultResearchedStateToggle);
            Assert.True(item.Item.Researched);
            // A second click on the research button closes that screen before building starts.
            PointerClick(buttons.ResearchButton);

            // The build button: build mode with the first track item selected.
            PointerClick(buttons.BuildButton);
            // Two primary presses on cells (2,3) and (7,3) lay one straight track along grid row
            // 3.
            Press(Ctx.Deps.InputActions.GameControls.PrimaryAction, Cell(2, 3), 1);
            Press(Ctx.Deps.InputActions.GameControls.PrimaryAction, Cell(7, 3), 1);
            // A right click ends the track at its last cell.
            Press(Ctx.Deps.InputActions.GameControls.SecondaryAction, Cell(7, 3), 1);
            // Single fails if the presses made no track or more than one.
            Track track = Ctx.Deps.NodeRepository.GetNodes().OfType<Track>().Single();
            // The end points are sorted by x, so the order the track reports them in does not
            // matter.
            Assert.Equal(new[] { new Vector2(2, 3), new Vector2(7, 3) }, track.EndPoints.Select(p => p.GridPoint).OrderBy(p => p.x));

            PointerClick(buttons.SettingsButton);
            Assert.True(settings.IsShown());
            Save(editor);
            // The save must have finished before its file is read.
            Assert.False(editor.savingInProgress);
            string uuid = editor.LevelController.CurrentLevel.LevelDefinition.Uuid;
            // The file sits at DataPath/community levels/<uuid>/level.txt, named by the level's
            // uuid, and Codec.ParseLevel turns its text back into a Level.
            Level saved = Codec.ParseLevel(File.ReadAllText(Path.Combine(DataPath, "community levels", uuid, "level.txt")));
            Assert.Equal("Created", saved.LevelDefinition.Name);
            char[][] grid = saved.RailNetwork.Grid;
            Assert.Equal(10, grid.Length);
            for (int row = 0; row < grid.Length; row++)
            {
                // For 10 text rows, grid row 3 is text row 10 - 1 - 3 = 6. Only columns 2 to 7 of
                // that row may hold a non-space character. A row shorter than 16 counts its
                // missing cells as empty, which the column < grid[row].Length check allows.
                for (int column = 0; column < 16; column++)
                {
                    // The text lists rows from the top; grid row 3 counts from the bottom.
                    bool onTrack = row == grid.Length - 1 - 3 && column >= 2 && column <= 7;
                    Assert.True(onTrack == (column < grid[row].Length && grid[row][column] != ' '), $"cell {column},{row}");
                }
            }

            // The bar's Play button plays the stored level, started from the editor.
            PointerClick(buttons.PlayMapButton);
            WaitForGame();
            LevelDefinition played = Ctx.Deps.LevelController.CurrentLevel.LevelDefinition;
            // The tuple checks storage, uuid and name together, so the game plays the community
            // copy just saved and not some other level.
            Assert.Equal((Storage.Community, uuid, "Created"), (played.Storage, played.Uuid, played.Name));
            Assert.True(Ctx.Deps.LevelController.StartSettings.FromEditor);
            // Exactly one track survives the save and the reload into play.
            Assert.Single(Ctx.Deps.NodeRepository.GetNodes().OfType<Track>());
        }

        [Fact]
        public void AStationWithTwoPlatformsAndATimetableTrainAreMadeInTheEditorsPanels()
        {
            Boot();
            PointerClick(Object.FindObjectOfType<MainMenu>().SkipIntroButton);
            EditorController editor = OpenEditor();
            CreateLevel(editor, "Stations");
            EditorGameButtons buttons = editor.EditorGameButtons;
            StationsPanel stations = buttons.StationsPanel;
            // A new station's sign, and each new platform, is placed where the board is clicked next.
            PointerClick(buttons.StationsButton);
            PointerClick(stations, nameof(StationsPanel.NewEntryClicked));
            Click(Cell(2, 6), 2);
            // The one station gives exactly one row in the stations list, and both platforms are
            // added from it.
            StationsPanelItem row = stations.ItemList.GetComponentsInChildren<StationsPanelItem>().Single();
            PointerClick(row, nameof(StationsPanelItem.NewPlatformClicked));
            Click(Cell(2, 3), 2);
            PointerClick(row, nameof(StationsPanelItem.NewPlatformClicked));
            Click(Cell(2, 1), 2);
            PointerClick(row, nameof(StationsPanelItem.PlaceSignClicked));
            Click(Cell(10, 6), 2);
            Station station = Ctx.Deps.StationRepository.GetStations().Single();
            // Station.Tracks is keyed by platform number. Only entries with a track count, so the
            // expected keys 1 and 2 are the two platforms clicked at rows 3 and 1.
            Assert.Equal(new[] { 1, 2 }, station.Tracks.Where(t => t.Value != null).Select(t => t.Key));
            // The sign's x must lie between cells 10 and 11, which shows it moved away from column
            // 2.
            Assert.InRange(Object.FindObjectOfType<StationSign>().transform.position.x, Cell(10, 6).x, Cell(11, 6).x);
            PointerClick(buttons.StationsButton);

            TimetablePanel timetable = Ctx.Deps.DetailPanel.TimetablePanel;
            TimetableDetailPanel detail = timetable.EditorDetailPanel.TimetableDetailPanel;
            PointerClick(timetable, nameof(TimetablePanel.NewEntryClicked));
            // Each stop's platform is picked with a click on it.
            for (int v = 0; v < 2; v++)
            {
                PointerClick(detail, nameof(TimetableDetailPanel.AddStopClicked));
                // v = 0 clicks cell (4,3) and v = 1 clicks cell (4,1), so the stops go to platform
                // 1 and then platform 2.
                Click(Cell(4, 3 - 2 * v), 3);
            }
            TimetablePanelItemStop last = detail.Stops.GetComponentsInChildren<TimetablePanelItemStop>().Last();
            // Plus twice and minus once are followed by typing 3, so the typed duration is what
            // the assertions below see.
            PointerClick(last.ButtonPlus);
            PointerClick(last.ButtonPlus);
            PointerClick(last.ButtonMinus);
            Type(last.Duration, "3");
            Type(detail.Stops.GetComponentsInChildren<TimetablePanelItemStop>().First().Duration, "2");
            // The stop shows no picker of its own: its set-time takes the editor's.
            Assert.Null(last.GetComponentInChildren<Game.Hud.TimeSlider>());
            // Slider value 30 is 08:30, since the slider counts minutes from 08:00 (59 gives 08:59
            // in another test). The set-time click then starts the last stop at 08:30, and its
            // 3-minute duration ends it at 08:33.
            Slide(editor.TimeSlider.Slider, 30);
            PointerClick(last, nameof(TimetablePanelItemStop.SetTimeClicked));
            // Letters are not taken: the field goes back to the train's own MaxSpeedKmph.
            Type(detail.MaxSpeed, "abc");
            Game.Train.Train train = Ctx.Deps.Timetable.GetScheduledTrains().Single();
            Assert.Equal(train.MaxSpeedKmph.ToString(), detail.MaxSpeed.text);
            PointerClick(detail, nameof(TimetableDetailPanel.BackClicked));
            Assert.False(detail.IsShown());
            // The first stop runs 08:00 to 08:02 from its typed duration of 2. The second runs
            // 08:30 to 08:33.
            Assert.Equal(new[] { "1 08:00:00-08:02:00", "2 08:30:00-08:33:00" },
                train.ScheduledVisits.Select(v => $"{v.Platform.StationNumber} {v.From}-{v.To}"));
            TimetablePanelItem listed = timetable.ItemList.GetComponentsInChildren<TimetablePanelItem>().Single();
            // The list row shows the departure from the first stop (08:02) and the arrival at the
            // last (08:30).
            Assert.Equal(("08:02", "08:30"), (listed.Departure.text, listed.Arrival.text));

            // A new stop, with no station yet, outlives the removal of each platform.
            PointerClick(listed, nameof(TimetablePanelItem.Clicked));
            PointerClick(detail, nameof(TimetableDetailPanel.AddStopClicked));
            PointerClick(buttons.StationsButton);
            PointerClick(stations.ItemList.GetComponentsInChildren<StationsPanelItemPlatform>().Last(), nameof(StationsPanelItemPlatform.RemoveClicked));
            // The train has three stops before the removal; two after removing the last platform
            // means one stop went with it while the platform-less stop stayed.
            Assert.Equal(2, detail.Stops.GetComponentsInChildren<TimetablePanelItemStop>().Length);
            PointerClick(detail, nameof(TimetableDetailPanel.BackClicked));
            PointerClick(stations.ItemList.GetComponentsInChildren<StationsPanelItemPlatform>().Single(), nameof(StationsPanelItemPlatform.RemoveClicked));
            // Once the other platform is gone too, the one visit left has no station.
            Assert.Null(train.ScheduledVisits.Single().Station);

            // Escape is pressed at most three times, so the test fails instead of looping if the
            // pause menu never opens.
            for (int i = 0; i < 3 && !editor.EditorPauseController.IsShown(); i++)
            {
                Escape();
            }
            Assert.True(editor.EditorPauseController.IsShown());
            PointerClick(Element(editor.EditorPauseController, nameof(editor.EditorPauseController.MainMenu)));
            // Leaving through the pause menu's MainMenu control must bring the main menu back.
            WaitForMenu();
        }

        [Fact]
        public void TheSettingsAndTheBarShowWhatANewLevelAndEachModeTakeAndOnlyARushHourTimetableRowShowsItsOccurrence()
        {
            Boot();
            PointerClick(Object.FindObjectOfType<MainMenu>().SkipIntroButton);
            EditorController editor = OpenEditor();
            EditorGameButtons buttons = editor.EditorGameButtons;
            SettingsPanel s = buttons.SettingsPanel;
            Component[] parts = { s.WidthField, s.HeightField, s.IdField, s.ModeDropdown, s.Difficulty, s.InventoryToggle, s.StartingMoneyField, s.PerfectTimeField,
                s.WaveTrainEnterTimeoutField, s.ModeChecklistTrainsToggle, s.ModeChecklistStationsToggle, buttons.ResearchButton, buttons.ModeConfigurationButton };
            // Shown gives one character per part, in array order, with 1 meaning active in the
            // hierarchy. For example, the first two characters are the width and height fields.
            string Shown() => string.Concat(parts.Select(p => p.gameObject.activeInHierarchy ? "1" : "0"));
            // With no level yet, only the width and height fields show.
            Assert.Equal("1100000000000", Shown());

            // A new level is an Economy level, with a train in its timetable.
            CreateLevel(editor, "Modes");
            TimetablePanel timetable = Ctx.Deps.DetailPanel.TimetablePanel;
            PointerClick(timetable, nameof(TimetablePanel.NewEntryClicked));
            PointerClick(timetable.EditorDetailPanel.TimetableDetailPanel, nameof(TimetableDetailPanel.BackClicked));
            TimetablePanelItem row = timetable.GetComponentsInChildren<TimetablePanelItem>().Single();
            // Economy shows the id, mode, difficulty, starting money, perfect time and research.
            Assert.Equal("0011101100010", Shown());
            // An Economy timetable row hides its occurrence dropdown.
            Assert.False(row.OccurrenceDropdown.gameObject.activeInHierarchy);
            ChangeMode(s, ScoringModel.Score);
            // Score swaps the starting money for the inventory toggle and the trains checklist.
            Assert.Equal("0011110101010", Shown());
            ChangeMode(s, ScoringModel.RushHour);
            // Rush Hour shows the id, mode, difficulty, perfect time, wave timeout, stations
            // checklist and mode configuration. Research is hidden there.
            Assert.Equal("0011100110101", Shown());
            Assert.True(row.OccurrenceDropdown.gameObject.activeInHierarchy);
        }

        [Fact]
        public void TheEditorsSizeFieldsIdTimePickerAndTimetableHeadersAndFiltersTakeThePlayersInput()
        {
            Boot();
            PointerClick(Object.FindObjectOfType<MainMenu>().SkipIntroButton);
            EditorController editor = OpenEditor();
            SettingsPanel settings = editor.EditorGameButtons.SettingsPanel;
            // A size out of range is brought within it as the field is left.
            Type(settings.WidthField, "1000");
            // Leaving the field brings 1000 down to the maximum of 350, and 1 up to the minimum of
            // 3.
            Assert.Equal("350", settings.WidthField.text);
            Type(settings.WidthField, "1");
            Assert.Equal("3", settings.WidthField.text);
            CreateLevel(editor, "Inputs");
            LevelDefinition level = editor.LevelController.CurrentLevel.LevelDefinition;
            string uuid = level.Uuid;
            PointerClick(settings, nameof(SettingsPanel.GenerateNewId));
            // The new id replaces the uuid in the level definition and also shows in the id field.
            Assert.NotEqual(uuid, level.Uuid);
            Assert.Equal(level.Uuid, settings.IdField.text);

            TimeSlider time = editor.TimeSlider;
            Slide(time.Slider, 59);
            // 59 minutes from 08:00 reads 08:59; the next minute crosses the hour to 09:00, and
            // typed 1030 reads 10:30.
            Assert.Equal("08:59", time.CurrentTime.text);
            PointerClick(time, nameof(TimeSlider.NextMinute));
            Assert.Equal("09:00", time.CurrentTime.text);
            PointerClick(time, nameof(TimeSlider.TimeClicked));
            Type(time.TimeInput, "1030");
            Assert.Equal("10:30", time.CurrentTime.text);

            TimetablePanel timetable = Ctx.Deps.DetailPanel.TimetablePanel;
            // Two trains are added, so sorting and filtering have more than one row to order.
            for (int t = 0; t < 2; t++)
            {
                PointerClick(timetable, nameof(TimetablePanel.NewEntryClicked));
                PointerClick(timetable.EditorDetailPanel.TimetableDetailPanel, nameof(TimetableDetailPanel.BackClicked));
            }
            // Rows reads the row numbers in the order the list shows them.
            string[] Rows() => timetable.ItemList.GetComponentsInChildren<TimetablePanelItem>().Select(r => r.Number.text).ToArray();
            string[] numbers = Rows().OrderBy(n => n).ToArray();
            // The first sort gives the string-sorted order, and the second sort reverses it.
            PointerClick(timetable, nameof(TimetablePanel.SortByNumber));
            Assert.Equal(numbers, Rows());
            PointerClick(timetable, nameof(TimetablePanel.SortByNumber));
            Assert.Equal(numbers.Reverse(), Rows());
            // A number that no train has leaves no rows, until it is corrected.
            var filter = Element(timetable, nameof(TimetablePanel.FilterByNumber)).GetComponent<TMPro.TMP_InputField>();
            PointerClick(filter);
            filter.TypeText("x");
            EngineLoop.Run(3);
            Assert.Empty(Rows());
            // The backspace removes the x before the second number is typed, so the filter holds
            // that number alone.
            filter.TypeText("\b" + numbers[1]);
            EngineLoop.Run(3);
            Assert.Equal(new[] { numbers[1] }, Rows());

            // In Rush Hour, the pointer over Play brings the start settings into view, and away from it puts them
            // out of view, unless their seed is being typed; a seed typed there starts the level.
            ChangeMode(settings, ScoringModel.RushHour);
            EditorGameButtons buttons = editor.EditorGameButtons;
            TMPro.TMP_InputField seed = buttons.MapStartSettingsPanel.RandomGeneratorSeed;
            Vector3 play = buttons.PlayMapButton.transform.position;
            // In Rush Hour the start settings panel begins out of view, with the pointer not over
            // Play.
            Assert.False(InView(seed));
            EventSystem.PointerMove(play);
            EngineLoop.Run(40);
            Assert.True(InView(seed));
            EventSystem.PointerMove(buttons.BuildButton.transform.position);
            EngineLoop.Run(40);
            Assert.False(InView(seed));
            EventSystem.PointerMove(play);
            EngineLoop.Run(40);
            PointerClick(seed);
            seed.TypeText("2");
            EventSystem.PointerMove(buttons.BuildButton.transform.position);
            EngineLoop.Run(40);
            // While the seed field is being typed in, moving the pointer off Play leaves the panel
            // in view.
            Assert.True(InView(seed));
            PointerClick(buttons.PlayMapButton);
            WaitForGame();
            // The typed seed reaches the start settings of the level that is played.
            Assert.Equal("2", Ctx.Deps.LevelController.StartSettings.RandomGeneratorSeed);
        }

        [Fact]
        public void ALevelsNameMoneyAndPerfectTimeAreTypedIntoItsSettingsWhichRefuseLettersInThePerfectTime()
        {
            Boot();
            PointerClick(Object.FindObjectOfType<MainMenu>().SkipIntroButton);
            EditorController editor = OpenEditor();
            CreateLevel(editor, "Typed level");
            SettingsPanel settings = editor.EditorGameButtons.SettingsPanel;
            LevelDefinition level = editor.LevelController.CurrentLevel.LevelDefinition;
            Type(settings.StartingMoneyField, "25000");
            // The typed starting money is stored as the level's InitialScore.
            Assert.Equal(25000, level.InitialScore);
            ChangeMode(settings, ScoringModel.Score);
            // 9O holds a letter, so the panel's error message shows until 90 replaces it.
            Type(settings.PerfectTimeField, "9O");
            Assert.True(settings.ErrorMessage.activeSelf);
            Type(settings.PerfectTimeField, "90");
            Assert.False(settings.ErrorMessage.activeSelf);

            Save(editor);
            Level saved = Codec.ParseLevel(File.ReadAllText(Path.Combine(DataPath, "community levels", level.Uuid, "level.txt")));
            // Name and perfect time both go through the save and the parse.
            Assert.Equal(("Typed level", 90), (saved.LevelDefinition.Name, saved.LevelDefinition.PerfectScore));
        }

        [Fact]
        public void ARushHourTimetableRowShowsItsTrainsOccurrenceAndOnePickedFromItsListIsSaved()
        {
            Boot();
            PointerClick(Object.FindObjectOfType<MainMenu>().SkipIntroButton);
            // A stored Rush Hour level from main storage is opened in the editor directly, not
            // through OpenEditor.
            SceneController.Instance.EditLevel(Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague-waves"));
            EditorController editor = WaitForEditor();
            Transform list = Ctx.Deps.DetailPanel.TimetablePanel.ItemList;
            // The timetable rows appear only after some frames; RunUntil is bounded at 300.
            EngineLoop.RunUntil(() => list.GetComponentsInChildren<TimetablePanelItem>().Length > 0, 300);
            TimetablePanelItem[] rows = list.GetComponentsInChildren<TimetablePanelItem>();
            // Each row's selected occurrence option reads 5 when the level is opened.
            Assert.All(rows, r => Assert.Equal("5", r.OccurrenceDropdown.options[r.OccurrenceDropdown.value].text));

            Choose(rows[0].OccurrenceDropdown, "3");
            Assert.True(editor.EditorGameButtons.SettingsPanel.IsShown());
            Save(editor);
            // Saving a level from main storage writes it to the community folder under its own
            // uuid, prague-waves.
            string saved = File.ReadAllText(Path.Combine(DataPath, "community levels", "prague-waves", "level.txt"));
            // The JSON fragment pairs the first row's reporting number with the picked factor 3.
            Assert.Contains($"\"trainReportingNumber\":\"{rows[0].Item.ReportingNumber}\",\"waveOccurrenceFactor\":3", saved);
        }

        /// <summary>
        /// A position exactly on an edge of the screen, or beyond one, counts as out of view.
        /// </summary>
        private static bool InView(Component element) =>
            element.transform.position.x > 0f && element.transform.position.x < Screen.width && element.transform.position.y > 0f && element.transform.position.y < Screen.height;

        [Fact]
        public void ARushHourLevelsWavePhasesAreAddedInTheModePanelWhichLeavesTheBarToThePointer()
        {
            Boot();
            PointerClick(Object.FindObjectOfType<MainMenu>().SkipIntroButton);
            EditorController editor = OpenEditor();
            CreateLevel(editor, "Waves");
            EditorGameButtons buttons = editor.EditorGameButtons;
            ChangeMode(buttons.SettingsPanel, ScoringModel.RushHour);
            Assert.Equal(ScoringModel.RushHour, editor.LevelController.CurrentLevel.LevelDefinition.ScoringModel);

            PointerClick(buttons.ModeConfigurationButton, 10);
            WaveOnsetPhasesPanel phases = buttons.WaveOnsetPhasesPanel;
            Assert.True(phases.IsShown());
            PointerClick(phases.WaveOnsetPhasesList, nameof(WaveOnsetPhasesList.NewEntryClicked));
            // A new Rush Hour level already has one phase, so adding one makes two, and the panel
            // shows the new one at index 1.
            Assert.Equal(2, editor.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases.Count);
            Assert.Equal(1, phases.ShownPhase);
            PointerClick(phases, nameof(WaveOnsetPhasesPanel.ShowNextPhase));
            // Next from the last of two phases wraps back to index 0.
            Assert.Equal(0, phases.ShownPhase);

            // The graph leaves the bar's buttons free: Share takes the panel's place, and Mode closes it.
            Assert.Equal(buttons.PlayMapButton.gameObject, UnityEngine.EventSystems.EventSystem.PointerMove(buttons.PlayMapButton.transform.position));
            PointerClick(buttons.ShareButton);
            Assert.False(phases.IsShown());
            Assert.True(buttons.ShareLevelPanel.IsShown());
            // After Share, the mode button opens the phase panel again, and a second click closes
            // it.
            PointerClick(buttons.ModeConfigurationButton, 10);
            Assert.True(phases.IsShown());
            PointerClick(buttons.ModeConfigurationButton);
            Assert.False(phases.IsShown());
        }

        // Another mode is taken once the dialog that asks for it is answered.
        private static void ChangeMode(SettingsPanel settings, ScoringModel mode)
        {
            // The mode dropdown only asks; the mode is taken when the dialog is answered.
            Choose(settings.ModeDropdown, mode.ToString());
            EngineLoop.Run(5);
            // After the five frames, the dialog's first button confirms the change. ChangeMode's
            // callers then read the new mode in the settings and the level.
            PointerClick(Object.FindObjectOfType<Game.Hud.Modals.GenericModal>().FirstButton);
        }
    }
}
