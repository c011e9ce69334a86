/*
 * Plays the game's tutorials with the same inputs a player would use. Two tests start a tutorial
 * from a timetable level's research screen through StartTutorial, then step through its
 * notifications; each step is waited for by its localization key with Step or Shows before the
 * next action. One test checks the arrival sensor's pickers on a small text level, and one checks
 * the Rush Hour level's task panel and skipping its task. Build, Tap, Signal and Shown are the
 * shared helpers for placing a building item, clicking a component directly, finding a signal by
 * its grid point and reading the current notification.
 */
using System.Linq;
using System.Threading.Tasks;
using FMODUnity;
using Game;
using Game.Building;
using Game.Context;
using Game.Hud.Elements;
using Game.Hud.Menu;
using Game.Hud.Modals;
using Game.Hud.NodePanel;
using Game.Hud.Notification;
using Game.Level;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Story.Tutorial.WavesOfChaosChapters;
using Game.Tasks.SubTasks;
using Game.Tasks.Visuals;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class LevelTutorialTests : GameTest
    {
        /// <summary>
        /// The level has no trains and an empty timetable, so nothing moves while the sensor is set
        /// up. The test expects exactly one arrival sensor among its nodes.
        /// </summary>
        private const string ArrivalSensorLevel =
            "{\"GameVersion\":\"1.9.0\",\"Name\":\"Arrival Sensor\",\"Uuid\":\"arrival-sensor\",\"InitialScore\":10000,\"ContractsEnabled\":false," +
            "\"ConfirmEachContract\":false,\"SaveLoadPossible\":true,\"BuildingEnabled\":true,\"Endless\":false,\"HasInventory\":false," +
            "\"ScoringModel\":3,\"PerfectScore\":0,\"TrainEnterTimeout\":0,\"Difficulty\":0,\"Trains\":0,\"Stations\":2,\"TotalMinutes\":30}\n" +
            "   A      B\n" +
            "~\u2844\u20D6_A1_\u2844\u20D7\u2844\u0363\u2844\u20D1_B1_\u2844\u20D7~\n" +
            "+++stations\nA = Alpha\nB = Beta\n+++timetable\n";

        [Fact]
        public void TheStationSensorTutorialStartsFromTheResearchScreenAndIsPlayedToItsEnd()
        {
            StartTutorial(ResearchController.Research.DepartureSensor, "stationSensorTutorial");
            IControllers deps = Ctx.Deps;
            // The first text is read with no wait, because StartTutorial already waited for a
            // notification to appear.
            Assert.Equal("stationSensorTutorial_building_step0_text", Shown().MainText);

            // Off the platform first: refused.
            Build("departureSensor", 8, 5);
            Assert.Empty(deps.NodeRepository.GetNodes().OfType<DepartureSensor>());
            Build("departureSensor", 2, 5);
            DepartureSensor sensor = deps.NodeRepository.GetNodes().OfType<DepartureSensor>().Single();
            Step("building_step1");
            Build("autoSignal", 5, 5);
            // The new signal is named by its grid point, here "5:5", and is built as an automatic
            // signal.
            Assert.Equal(Semaphore.SemaphoreType.Auto, Signal("5:5").Type);
            Step("config_step0");
            // Clicking the sensor's board node opens the detail panel, whose auto-signal sensor
            // panel the steps below use.
            Click(sensor.GetBoardNode().transform.position, 3);
            AutoSignalSensorDetailPanel panel = deps.GameControllers.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel;
            Step("rule1_step0");
            Tap(panel.AddRoutingItemButton);
            Sign("West End", 3);
            Step("rule1_step1");
            // The route row exists only after the add button has been tapped, so it is looked up
            // at this point.
            SensorRouteItem row = panel.RoutingSensorConfigList.ItemList.GetComponentInChildren<SensorRouteItem>();
            Tap(row.SelectStation);
            Sign("West End", 3);
            Step("rule1_step2");
            Tap(row.SelectConnection);
            Click(Cell(9, 11), 3);
            Step("rule2_step0");
            Tap(panel.AddRoutingItemButton);
            Sign("Central", 3);
            Click(Cell(13, 10), 3);
            Step("others_step0");
            Tap(panel.OtherRoute);
            Step("others_step1");
            Click(Cell(15, 5), 3);
            Step("run");
            // Routes are checked by track name: one route for each chosen station, plus the others
            // route for any station not listed.
            Assert.Equal("Node:Track:8,11-12,9:0", sensor.GetRoute(deps.StationRepository.GetStationByName("West End")).Name);
            Assert.Equal("Node:Track:12,9-14,12:1", sensor.GetRoute(deps.StationRepository.GetStationByName("Central")).Name);
            Assert.Equal("Node:Track:11,5-19,5:0", sensor.BaseConfiguration.OthersRoute.Name);

            // The trains for West End wait at its signal for the player to route them in.
            deps.InputActions.TimeControls.Time25.StandInPerform();
            // At the fastest speed, up to 20000 frames are allowed for a train to stop at the
            // signal at 8:11.
            EngineLoop.RunUntil(() => deps.TrainRepository.Trains.Any(t => t.StoppingAt == Signal("8:11")), 20000);
            // Clicking that signal and then a cell beside it routes the waiting train, and the end
            // step is allowed as many frames again.
            Click(Signal("8:11").GetBoardNode().transform.position, 3);
            Click(Cell(5, 11), 3);
            Step("end", 20000);
            // The end notification's button leads to the next level, which is waited for by its
            // uuid.
            PointerClick(Object.FindObjectsOfType<NotificationItem>().Single().ClickButton);
            WaitForGame();
            EngineLoop.RunUntil(() => Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.Uuid == "two-stations", 2000);
            Assert.Equal("two-stations", Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid);
            Assert.DoesNotContain(EngineLoop.Exceptions, e => !e.Message.Contains("EndlessHints"));
        }

        [Fact]
        public void TheAutoRoutingTutorialStartsFromTheResearchScreenAndIsPlayedToItsEnd()
        {
            StartTutorial(ResearchController.Research.AutomaticRouting, "automaticRoutingTutorial");
            IControllers deps = Ctx.Deps;
            Station central = deps.StationRepository.GetStationByName("Central");
            // This tutorial's keys have no common prefix, so Shows is used here instead of Step.
            Shows("tutorial5_step1_text");
            Game.Train.Train train = WaitingTrain();
            Assert.Equal("Com1050", train.ReportingNumber);
            SelectWaitingTrain(train);
            Click(PlatformMiddle(central.Tracks[2]), 3);
            Shows("tutorial5_step2_text", 3000);
            Click(Signal("5:1").GetBoardNode().transform.position, 3);
            Shows("tutorial5_step3_text");
            Click(PlatformMiddle(deps.StationRepository.GetStationByName("East End").Tracks[1]), 3);
            Shows("tutorial5_step4_text");
            Perform(deps.InputActions.TimeControls.Time25, 1f);
            Shows("tutorial5_step5_text", 6000);

            // Reversed by a right click on the train.
            Press(deps.InputActions.GameControls.SecondaryAction, train.BoardTrain.GetComponentInChildren<Collider2D>().transform.position, 3);
            Shows("tutorial5_step6_text");
            Click(Signal("15:0").GetBoardNode().transform.position, 3);
            Click(PlatformMiddle(central.Tracks[1]), 3);
            Perform(deps.InputActions.TimeControls.Time25, 1f);
            // The completed notification closes the tutorial, and up to 6000 frames are allowed
            // for the trains to get there.
            Shows("tutorial_custom_completed", 6000);
            Assert.DoesNotContain(EngineLoop.Exceptions, e => !e.Message.Contains("EndlessHints"));
        }

        [Fact]
        public void AnArrivalSensorHoldsTheSignalAndTheStationPickedOnTheBoard()
        {
            Boot();
            // Exceptions are cleared after boot, so only those raised while this level is played
            // fail the final Empty check.
            EngineLoop.Exceptions.Clear();
            PlayText(ArrivalSensorLevel);
            IControllers deps = Ctx.Deps;
            ArrivalSensor sensor = deps.NodeRepository.GetNodes().OfType<ArrivalSensor>().Single();
            Click(sensor.GetBoardNode().transform.position, 3);
            AutoSignalSensorDetailPanel panel = deps.GameControllers.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel;
            // Opening the panel puts the semaphore picker into selection at once.
            Assert.True(panel.SelectSemaphore.IsSelecting());

            // The platform's own signal first, then the picker again for the one the sensor stands before.
            Click(Signal("6:0").GetBoardNode().transform.position, 3);
            Assert.Equal(Signal("6:0"), sensor.Semaphore);
            // Tap starts the picker again after the first choice. The second click replaces the
            // semaphore, and the panel then moves on to the station picker.
            Tap(panel.SelectSemaphore);
            Click(Signal("8:0").GetBoardNode().transform.position, 3);
            Assert.True(panel.SelectStation.IsSelecting());
            Sign("Beta", 3);

            Assert.Equal(Signal("8:0"), sensor.Semaphore);
            Assert.Equal("Beta", sensor.Station.Name);
            // The semaphore picker and the station picker must be different components.
            Assert.NotSame(panel.SelectSemaphore, panel.SelectStation);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void TheRushHourTutorialListsItsTasksTagsTheBuildButtonAndIsSkippedFromItsRow()
        {
            RuntimeManager.StandInEventLength = System.TimeSpan.FromSeconds(0.5);
            Boot();
            Play(Storage.Main, "prague-waves");
            // The task row appears some frames after the level starts, and three more frames let
            // its subtask rows fill in.
            EngineLoop.RunUntil(() => TaskRows().Length == 1, 3000);
            EngineLoop.Run(3);
            TaskPanelItem row = TaskRows().Single();
            Assert.Equal("task_connect_stations", row.Description.text);
            Assert.Equal(new[] { "subtask_open_build_menu_desc", "subtask_select_building_item_desc", "subtask_connect_stations_desc", "subtask_close_build_menu_desc" },
                SubTaskRows(row).Select(r => r.Description.text));
            var buttons = (GameButtons)Ctx.Deps.GameButtons;
            // The build button carries a task icon tied to the open-build-menu subtask, and
            // clicking the button fulfils the first subtask row.
            Assert.Contains(buttons.BuildButton.GetComponentsInChildren<TaskUiIcon>(), i => i.SubTask is OpenBuildMenuSubTask);

            PointerClick(buttons.BuildButton, 3);
            Assert.True(SubTaskRows(row)[0].FulfilledIcon.activeSelf);

            // A Rush Hour level's task is skipped from its row: No first keeps the tutorial, Yes ends its chapter.
            SkipTask(row);
            // No leaves the chapter in place and brings the skip button back.
            PointerClick(Element(row, nameof(TaskPanelItem.NoClicked)));
            Assert.True(row.SkipTaskButton.activeSelf);
            Assert.NotNull(Ctx.Deps.StoryController.GetChapter<WavesOfChaosChapter>());
            SkipTask(row);
            // Yes is given 25 frames to end the chapter and remove its task rows.
            PointerClick(Element(row, nameof(TaskPanelItem.YesClicked)), 25);
            Assert.Null(Ctx.Deps.StoryController.GetChapter<WavesOfChaosChapter>());
            Assert.Empty(TaskRows());
            Assert.Empty(EngineLoop.Exceptions);
        }

        // The row's skip button, then the dialog's Yes, which offers the row's yes and no buttons.
        private static void SkipTask(TaskPanelItem row)
        {
            PointerClick(row.SkipTaskButton.GetComponent<UnityEngine.UI.Button>());
            PointerClick(Object.FindObjectOfType<GenericModal>().FirstButton);
            // This assertion makes a skip that never reached the yes/no stage fail here, before
            // the caller clicks either button.
            Assert.True(row.yesNoButtons.activeSelf);
        }

        // From a timetable level, the research screen's tutorial button of the research's item, and the dialog's Yes.
        private static void StartTutorial(ResearchController.Research research, string uuid)
        {
            Boot();
            EngineLoop.Exceptions.Clear();
            // Each Replace changes the text only if its exact literal is found; otherwise that
            // setting stays as it is stored in the level.
            PlayText(MainLevelText("two-stations").Replace("\"ContractsEnabled\":false", "\"ContractsEnabled\":true").Replace("\"ScoringModel\":0", "\"ScoringModel\":1"));
            EngineLoop.Run(5);
            var buttons = (GameButtons)Ctx.Deps.GameButtons;
            PointerClick(buttons.ResearchButton);
            // Ten frames after the automation tab is clicked let its items appear before one is
            // looked up by its research.
            PointerClick(buttons.ResearchPanel.AutomationResearchButton, 10);
            PointerClick(Object.FindObjectsOfType<ResearchPanelItem>().Single(i => i.Item.Research == research).ResearchButton, 2);
            PointerClick(buttons.ResearchPanel.ResearchDetail.GetComponentInChildren<PlayTutorialButton>(), 1);
            PointerClick(Element(Object.FindObjectOfType<PlayTutorialModal>(), nameof(PlayTutorialModal.YesClicked)), 0);
            // The wait ends only when the tutorial level, matched by uuid, is current and its
            // first notification is showing.
            EngineLoop.RunUntil(() => Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.Uuid == uuid && Shown() != null, 2000);
        }

        /// <summary>
        /// For example, Step("rule1_step0") waits for "stationSensorTutorial_rule1_step0_text".
        /// </summary>
        private static void Step(string key, int frames = 600) => Shows("stationSensorTutorial_" + key + "_text", frames);

        private static void Shows(string text, int frames = 600)
        {
            EngineLoop.RunUntil(() => Shown()?.MainText == text, frames);
            // If the wait ends without the expected text, the assertion fails and shows the text
            // that is actually on screen.
            Assert.Equal(text, Shown()?.MainText);
        }

        /// <summary>
        /// Returns null when no notification item exists; otherwise only the first one found is
        /// read.
        /// </summary>
        private static Notification Shown() => Object.FindObjectsOfType<NotificationItem>().FirstOrDefault()?.Notification;

        /// <summary>
        /// The cast is a direct one, so a node of another type under that name throws
        /// InvalidCastException.
        /// </summary>
        private static Semaphore Signal(string point) => (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:" + point);

        /// <summary>
        /// ExecuteEvents sends the click straight to the target's object with no raycast, so
        /// whatever covers the target on screen does not matter.
        /// </summary>
        private static void Tap(Component target) =>
            ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);

        private static void Build(string id, int column, int row)
        {
            IControllers deps = Ctx.Deps;
            Object.FindObjectOfType<GameController>().BuildModeOn();
            IBuildingItem item = deps.BuildingItemRepository.GetItem(id);
            Task<IBuilder> builder = item.CreateBuilder(deps.GameGrid.transform);
            // The builder is created asynchronously. Its Result is read only after frames have let
            // the task finish, because reading it earlier would block the thread that runs the
            // frames.
            EngineLoop.RunUntil(() => builder.IsCompleted, 60);
            deps.GameGrid.SetBuilder(builder.Result, item);
            Click(Cell(column, row), 3);
            // Build mode is switched off after each placement, and three frames pass before the
            // caller looks for the new node.
            Object.FindObjectOfType<GameController>().BuildModeOff();
            EngineLoop.Run(3);
        }
    }
}
