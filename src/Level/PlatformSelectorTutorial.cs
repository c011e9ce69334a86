/*
 * A scripted tutorial level. The player places an arrival sensor, opens its detail panel, links it
 * to a signal and then to a station, and then lets trains run until they stop. Each step creates
 * one central notification from localization keys, and that notification's callback starts the
 * next step. This fixes the order: BuildingStep, OpenDetail, LinkingSignal, LinkingStation, Run,
 * End. The stations and signals the steps need are looked up once in Start and kept in fields.
 * Each step reports a numbered tutorial step to analytics when it advances.
 */
namespace Game.Level {
    using System.Linq;
    using UnityEngine;

    public class PlatformSelectorTutorial : Level {
        public PlatformSelectorTutorial() {
            LevelScript = new Script();
        }

        class Script : LevelScript {
            const string localizationKeyPrefix = "platformSelectorTutorial";
            Railroad.Station westEnd;
            Railroad.Station central;
            Railroad.Semaphore controlledSignal;
            Railroad.Semaphore westEndSignal;
            bool routingAllowed;

            /// <summary>
            /// Runs when the level is constructed, before Start. The clock is stopped and reset to
            /// zero here, and it stays stopped until the Run step clears Stopped.
            /// </summary>
            public Script() {
                Context.Ctx.Deps.MusicController.PlayByName("By Passage");
                Context.Ctx.Deps.GameControllers.TimeController.Stopped = true;
                Context.Ctx.Deps.GameControllers.TimeController.TimeZero();
                Context.Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.AutoRoutingQueue);
            }

            protected override void Start() {
                Debug.Log($"Starting the {nameof(PlatformSelectorTutorial)}");
                TrainLibray.Setup(Context.Ctx.Deps.StationRepository.GetStationMap());
                Context.Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.ArrivalSensor);
                westEnd = Context.Ctx.Deps.StationRepository.GetStationByName("West End");
                central = Context.Ctx.Deps.StationRepository.GetStationByName("Central");
                // These nodes are looked up by name and cast with as, so a missing or differently
                // typed node leaves the field null instead of throwing here.
                controlledSignal = Context.Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:9:4") as Railroad.Semaphore;
                westEndSignal = Context.Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:5:4") as Railroad.Semaphore;
                // Buys every track of every station before the first step is shown.
                Context.Ctx.Deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values).ForEach(t => Context.Ctx.Deps.GameControllers.BuyController.BuyNode(t));
                // Only an arrival sensor can be built, and only in the cell at row 4, column 6;
                // every other type is refused in every cell.
                Context.Ctx.Deps.GameControllers.GameGrid.BuildingConstraint = (typeToBuild, gridCell) => typeToBuild == Board.Build.GameGrid.TypeToBuild.ArrivalSensor ? gridCell.Row == 4 && gridCell.Column == 6 : false;
                BuildingStep();
            }

            void BuildingStep() {
                // Events about other accessories return false and leave the notification open;
                // only an arrival sensor at grid point (6, 4) dismisses it and starts OpenDetail.
                var notification = PrepareNotificationWithTexts("building", out var _)
                    .Focus(Context.Ctx.Deps.GameControllers.GameGrid.GetGridCell(6, 4).GetBounds())
                    .OnEventCallback(Context.Ctx.Deps.EventManager.TrackAccessoryBuilt, (item, objects) => {
                        var sensor = objects[0] as Railroad.Sensor.ArrivalSensor;
                        if (sensor == null) { return false; }

                        if (sensor.GridPoint != new Vector2(6, 4)) { return false; }

                        item.Dismiss();
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 10);
                        OpenDetail();
                        return true;
                    });
            }

            void OpenDetail() {
                // Single throws unless exactly one board arrival sensor is in that cell.
                var accessory = Context.Ctx.Deps.GameControllers.GameGrid.GetGridCell(6, 4).GetBoardTrackAccessories().OfType<Board.Sensor.BoardArrivalSensor>().Single();
                var notification = PrepareNotificationWithTexts("open_detail", out var _)
                    .Focus(accessory.GetBounds())
                    .OnEventCallback(Context.Ctx.Deps.EventManager.TrackAccessoryDetailShown, (item, objects) => {
                        var sensor = objects[0] as Railroad.Sensor.ArrivalSensor;
                        if (sensor == null) { return false; }

                        if (sensor.GridPoint != new Vector2(6, 4)) { return false; }

                        // Removes the highlight from the previous step before this notification is
                        // dismissed and the next step adds its own highlight.
                        Context.Ctx.Deps.GameController.HideUiHighlight();
                        item.Dismiss();
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 20);
                        LinkingSignal();
                        return true;
                    });
            }

            void LinkingSignal() {
                var semaphoreSelector = Context.Ctx.Deps.GameControllers.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.SelectSemaphore;
                var selecting = new Utils.CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, $"{localizationKeyPrefix}_linking_signal_selecting");
                var unsuccessful = new Utils.CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, $"{localizationKeyPrefix}_linking_signal_unsuccessful");
                // The update callback returns false until the signal selector is in selecting
                // mode; it then moves focus to the controlled signal and reports step 30. The
                // event callback judges what the player picked.
                var notification = PrepareNotificationWithTexts("linking_signal", out var completed)
                    .OnInitCallback(() => {
                        semaphoreSelector.Button.interactable = true;
                        Context.Ctx.Deps.GameController.HighlightUi(semaphoreSelector.transform);
                    })
                    .OnUpdateCallback(item => {
                        if (!semaphoreSelector.IsSelecting()) { return false; }

                        Context.Ctx.Deps.GameController.HideUiHighlight();
                        item.Focus(controlledSignal.GetBoardNode().GetBounds());
                        item.Status(selecting);
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 30);
                        return true;
                    })
                    .OnEventCallback(Context.Ctx.Deps.EventManager.SelectObjectSelected, (item, objects) => {
                        // Selections that are not semaphores are ignored.
                        var station = objects[0] as Railroad.Semaphore;
                        if (station == null) { return false; }
                        
                        // A wrong signal shows the failure text, calls Dismiss(2) and starts this
                        // step again with a new notification, so the player can retry any number
                        // of times.
                        if (station != controlledSignal) {
                            item.Status(unsuccessful);
                            item.Dismiss(2);
                            LinkingSignal();
                            return true;
                        }

                        // completed is the out value from PrepareNotificationWithTexts, so this is
                        // the _completed text for linking_signal.
                        item.Status(completed);
                        item.Dismiss();
                        LinkingStation();
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 31);
                        return true;
                    });
            }

            void LinkingStation() {
                var stationSelector = Context.Ctx.Deps.GameControllers.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.SelectStation;
                var selecting = new Utils.CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, $"{localizationKeyPrefix}_linking_station_selecting");
                var unsuccessful = new Utils.CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, $"{localizationKeyPrefix}_linking_station_unsuccessful");
                // Same pattern as LinkingSignal, but for the station selector. Here the focus
                // moves to the Central station sign.
                var notification = PrepareNotificationWithTexts("linking_station", out var completed)
                    .OnInitCallback(() => {
                        stationSelector.Button.interactable = true;
                        Context.Ctx.Deps.GameController.HighlightUi(stationSelector.transform);
                    })
                    .OnUpdateCallback(item => {
                        if (!stationSelector.IsSelecting()) { return false; }

                        Context.Ctx.Deps.GameController.HideUiHighlight();
                        item.Status(selecting);
                        item.Focus(central.StationSign.GetBounds());
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 21);
                        return true;
                    })
                    .OnEventCallback(Context.Ctx.Deps.EventManager.SelectObjectSelected, (item, objects) => {
                        var station = objects[0] as Railroad.Station;
                        if (station == null) { return false; }
                        
                        // Uses object.Equals instead of comparing references as the signal step
                        // does, so any Equals override on Station is used.
                        if (!Equals(station, central)) {
                            item.Status(unsuccessful);
                            item.Dismiss(2);
                            LinkingStation();
                            return true;
                        }

                        item.Status(completed);
                        item.Dismiss();
                        Run();
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 32);
                        return true;
                    });
            }

            /// <summary>
            /// Sets up the traffic before the clock is released. West End accepts trains
            /// automatically, and its signal keeps routing toward the named track.
            /// </summary>
            void Run() {
                var track = Context.Ctx.Deps.NodeRepository.GetNodeByName("Node:Track:6,4-9,4:0") as Railroad.Track;
                westEnd.AutoAccept = true;
                westEndSignal.PerpetualAutoRouteTo = track;
                Context.Ctx.Deps.GameControllers.TimeController.Stopped = false;
                var notification = PrepareNotificationWithTexts("run", out var completed)
                    .OnUpdateCallback(item => {
                        // Returns false until the clock reports that it is running. Then it shows
                        // the completed status and reports step 40, while the notification stays
                        // open for the event callback.
                        if (!Context.Ctx.Deps.GameControllers.TimeController.IsTimeRunning()) { return false; }

                        item.Status(completed);
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 40);
                        return true;
                    })
                    .OnEventCallback(Context.Ctx.Deps.EventManager.TrainStopped, (item, objects) => {
                        // To finish, at least six trains must be on the board, each with Station
                        // among its stop reasons, and none moving. For example, five stopped
                        // trains return false, and the level ends only at a TrainStopped event
                        // where all conditions hold.
                        var onBoard = Context.Ctx.Deps.TrainRepository.Trains.Where(t => t.OnBoard).ToList();
                        if (onBoard.Count < 6) { return false; }
                        if (onBoard.Any(t => t.OnBoard && !t.StopReasons.Contains(Train.StopReason.Station))) { return false; }
                        if (onBoard.Any(t => t.OnBoard && t.CurrentSpeed > 0)) { return false; }

                        item.Dismiss();
                        End();
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 41);
                        return true;
                    });
            }

            void End() {
                // Raises LevelCompleted with this level. It then shows the overlay and a final
                // notification whose click calls GameController.ReturnBackToSave.
                Context.Ctx.Deps.EventManager.TriggerEvent(Context.Ctx.Deps.EventManager.LevelCompleted, Level);
                Context.Ctx.Deps.OverlayController.ShowOverlay();
                var notification = PrepareNotificationWithTexts("end", out var _)
                    .OnClickCallback(item => GameController.ReturnBackToSave((GameController)Context.Ctx.Deps.GameController));
            }

            /// <summary>
            /// Builds three localization keys from the prefix and the step key: for example, "run"
            /// gives platformSelectorTutorial_run_text, _run_status and _run_completed. Text and
            /// status go on a new central notification marked as not dismissable, and completed is
            /// handed back so the step can show it later.
            /// </summary>
            Hud.Notification.Notification PrepareNotificationWithTexts(string key, out Utils.CachedLocalizedString completed) {
                var text = new Utils.CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, $"{localizationKeyPrefix}_{key}_text");
                var status = new Utils.CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, $"{localizationKeyPrefix}_{key}_status");
                completed = new Utils.CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, $"{localizationKeyPrefix}_{key}_completed");
                return Context.Ctx.Deps.NotificationController.CreateCentralNotification()
                    .Text(text)
                    .Status(status)
                    .CanBeDismissed(false);
            }

            /// <summary>
            /// Returns null instead of a state, and Load ignores its argument, so this script saves
            /// nothing about the current step.
            /// </summary>
            public override LevelState Save() {
                return null;
            }

            public override void Load(LevelState state) { }
        }
    }
}
