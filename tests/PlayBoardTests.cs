/*
 * Board-level play tests on a two-station, two-train single-line level. The constructor writes the
 * level to the community levels folder, plays it and buys all station tracks, so each fact begins
 * on the same board. Signals orders the semaphores west to east by grid column, and Platform looks
 * up a station's single track. The facts cover a crash after a signal is cleared into an occupied
 * block, the station detail's timetable button and legend, recolouring a legend entry through the
 * options, and routing from a signal by hovering over and clicking a platform.
 */
using System.IO;
using System.Linq;
using Game;
using Game.Board;
using Game.Context;
using Game.Hud;
using Game.Hud.Detail.StationPanel;
using Game.Hud.Modals;
using Game.Level;
using Game.Railroad;
using Game.Time;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Path = System.IO.Path;

namespace Tests
{
    public class PlayBoardTests : GameTest
    {
        // Alpha's east exit is a manual signal, Beta's west exit an auto signal; a train starts at each.
        private const string Level =
            "{\"GameVersion\":\"1.9.0\",\"Name\":\"Single Line\",\"Uuid\":\"single-line\",\"InitialScore\":10000,\"ContractsEnabled\":false," +
            "\"ConfirmEachContract\":false,\"SaveLoadPossible\":true,\"BuildingEnabled\":true,\"Endless\":false,\"HasInventory\":false," +
            "\"ScoringModel\":0,\"PerfectScore\":0,\"TrainEnterTimeout\":0,\"Difficulty\":0,\"Trains\":2,\"Stations\":2,\"TotalMinutes\":30}\n" +
            "   A           B\n" +
            "~\u2844\u20D6_A1_\u2844\u20D7\u2844\u2844\u2844\u2844\u20D0_B1_\u2844\u20D7~\n" +
            "+++stations\nA = Alpha\nB = Beta\n+++timetable\n" +
            "R1 REG 80 LCC 0B 0 A#1#08:01:00#1 B#1#08:20:00#1#1\n" +
            "R2 REG 80 LCC 0B 0 B#1#08:01:00#1 A#1#08:20:00#1#1\n";

        public PlayBoardTests()
        {
            Boot();
            string levelDir = Path.Combine(DataPath, "community levels", "single-line");
            Directory.CreateDirectory(levelDir);
            File.WriteAllText(Path.Combine(levelDir, "level.txt"), Level);
            Play(Storage.Community, "single-line");
            BuyStationTracks();
        }

        private static Semaphore[] Signals => Ctx.Deps.NodeRepository.GetSemaphores().OrderBy(s => s.GridPoint.x).ToArray();

        private static Track Platform(string station) => Ctx.Deps.StationRepository.GetStationByName(station).Tracks.Values.Single();

        [Fact]
        public void ATrainSentOntoAnOccupiedPlatformCrashesAndTheGameIsOver()
        {
            ((TimeController)Ctx.Deps.GameControllers.TimeController).Time25();
            var spawn = (TrainSpawnController)Ctx.Deps.GameControllers.TrainSpawnController;
            // Runs up to 1200 frames until both timetable trains are waiting to enter.
            EngineLoop.RunUntil(() => spawn.WaitingTrains.Count == 2, 1200);
            // ToList iterates over a copy, so the loop stays valid if accepting a train changes
            // WaitingTrains.
            foreach (Game.Train.Train train in spawn.WaitingTrains.ToList())
            {
                spawn.SpawnManuallyAcceptedTrainInStation(train, 1);
            }
            EngineLoop.Run(100);
            // The settings panel's safety toggle, switched off, lets a manual signal clear into an occupied block.
            Object.FindObjectOfType<UIConfigurationPanel>().ManualSignalSecurityToggle.isOn = false;
            // Clicks the signal at index 1 of the west-to-east order. The wait below detects the
            // resulting crash through the game-over modal.
            Click(Signals[1].GetBoardNode().transform.position);

            // Runs up to 3000 frames. The null-conditional check treats a modal that doesn't exist
            // yet as not shown.
            EngineLoop.RunUntil(() => Object.FindObjectOfType<GameOverModal>()?.IsShown() == true, 3000);
            Assert.True(Object.FindObjectOfType<GameOverModal>()?.IsShown());
            // The game-over state also leaves time stopped.
            Assert.True(Ctx.Deps.GameControllers.TimeController.Stopped);
        }

        [Fact]
        public void TheStationDetailsTimetableButtonOpensTheStationsTimetableWithItsTimes()
        {
            Sign("Alpha", 3);
            PointerClick(Ctx.Deps.DetailPanel.StationDetail.TimelineLegendButton.transform);

            var timetable = Object.FindObjectOfType<StationTimetable>();
            Assert.Equal("Alpha", timetable.Title.text);
            // Only labels active in the hierarchy count. Sorting them as strings gives time order
            // because the hh:mm texts are zero-padded.
            Assert.Equal(new[] { "08:00", "08:10", "08:20", "08:30", "08:40", "08:50" },
                timetable.Timeline.TimeLabels.Where(l => l.gameObject.activeInHierarchy).Select(l => l.text).OrderBy(t => t));
        }

        [Fact]
        public void TheStationDetailsLegendShowsTheTimelinesColoursAndOneChangedInTheOptions()
        {
            Sign("Alpha", 3);
            Transform icon = Ctx.Deps.DetailPanel.StationDetail.TimelineLegendTooltip.transform;
            Colors colors = Ctx.Deps.Colors;
            // Before any option is changed, the four swatches must equal the Colors values in this
            // order.
            Assert.Equal(new[] { colors.TimelineBlinkingColor, colors.TimelineStoppingColor, colors.TimelinePassingColor, colors.TimelinePastColor }, LegendColors(icon));

            var stopping = new Color(0.2f, 0.4f, 0.6f, 1f);
            // The route to the picker: Escape opens the pause menu, then Options, Accessibility
            // and the timeline-stopping colour preview. The picked colour is accepted and the
            // options modal hidden, and a second Escape closes the pause menu before the legend is
            // read again.
            Escape();
            PointerClick(Object.FindObjectOfType<PauseController>(), nameof(PauseController.OptionsClicked));
            Options options = Object.FindObjectOfType<Options>();
            PointerClick(options.AccessibilityButton);
            PointerClick(options.ColorTimelineStopping.colorPreview);
            ColorPickerModal picker = Object.FindObjectOfType<ColorPickerModal>();
            picker.colorPicker.Color = stopping;
            PointerClick(Element(picker, nameof(picker.AcceptClicked)));
            PointerClick(Object.FindObjectOfType<ModalOptions>(), nameof(ModalOptions.Hide));
            Escape();
            // Index 1 is the stopping swatch in the order LegendColors returns.
            Assert.Equal(stopping, LegendColors(icon)[1]);
        }

        // The legend's swatches, as its tooltip shows them while the pointer rests on its icon.
        private static Color[] LegendColors(Transform icon)
        {
            // Moving the pointer to the origin first makes the next move enter the icon afresh.
            // The assert relies on PointerMove returning the object under the pointer, which must
            // be the icon itself.
            EventSystem.PointerMove(Vector2.zero);
            Assert.Equal(icon.gameObject, EventSystem.PointerMove(icon.position));
            // Thirty frames let the hover panel show the tooltip before its TimelineLegend is
            // looked up.
            EngineLoop.Run(30);
            TimelineLegend legend = Object.FindObjectOfType<GameController>().HoverPanel.CustomContentHolder.GetComponentInChildren<TimelineLegend>();
            return new[] { legend.BlinkingColor, legend.StoppingColor, legend.PassingColor, legend.PastColor }.Select(s => s.colorPreview.color).ToArray();
        }

        [Fact]
        public void HoveringAnOfferedPlatformPreselectsItAndAClickSetsTheRoute()
        {
            IRoutingController routing = Ctx.Deps.GameControllers.RoutingController;
            // Signals[2] is the third semaphore from the west.
            Semaphore signal = Signals[2];
            Click(signal.GetBoardNode().transform.position, 3);
            Assert.Equal(signal, routing.SelectedSemaphore);
            Vector3 alpha = Platform("Alpha").GetBoardNode().GetPosition();

            // The pointer move needs the platform's screen position, while Click takes its world
            // position directly.
            EventSystem.PointerMove(Camera.main.WorldToScreenPoint(alpha));
            Assert.True(routing.IsConnectionPreselected);
            Click(alpha, 3);

            Assert.Equal(Node.State.Allocated, signal.AllocationState);
            Assert.Equal(Node.State.Allocated, Platform("Alpha").AllocationState);
        }
    }
}
