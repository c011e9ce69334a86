/*
 * Runs a scripted tutorial level in which the player places one routing sensor, links it to a
 * signal, adds per-station route rules and an "others" route, and then watches trains run. Each
 * step method builds a central notification that the player cannot dismiss. It hooks an init,
 * per-update or event callback onto it. When the expected action happens, the callback dismisses
 * the notification, reports an analytics step and calls the next step method, so the steps form
 * one chain that starts in Start. Stations, tracks and signals are looked up once in Start, and
 * the sensor is captured in the first step; later steps read these shared fields. Time is stopped
 * in the constructor and resumes only in Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Board;
using Game.Board.Build;
using Game.Board.Sensor;
using Game.Contract;
using Game.Hud.Notification;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Train;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;
using Research = Game.ResearchController.Research;

namespace Game.Level
{
    public class StationSelectorTutorial : Level
    {
        public StationSelectorTutorial()
        {
            // The level's whole behaviour lives in the nested Script, which is installed as this
            // level's script here.
            LevelScript = new Script();
        }

        class Script : LevelScript
        {
            /// <summary>
            /// Every localization key starts with this prefix. For example,
            /// PrepareNotificationWithTexts("rule1_step2", ...) looks up
            /// "stationSelectorTutorial_rule1_step2_text", "_status" and "_completed".
            /// </summary>
            private const string localizationKeyPrefix = "stationSelectorTutorial";

            /// <summary>
            /// These are assigned in Start by name lookup and read by later steps for focusing and
            /// for comparing against the player's selections.
            /// </summary>
            private Station southBridge;
            private Station westEnd;
            private Station central;

            /// <summary>
            /// Route targets the player must pick, found in Start by node name through an `as`
            /// cast. If a name is missing or the node is not a Track, the field is null, and the
            /// later GetBoardNode or BoardTrack calls would throw.
            /// </summary>
            private Track westEndTrack;
            private Track centralTrack;
            private Track othersTrack;

            /// <summary>
            /// southBridgeSignal feeds trains toward the sensor in Run. controlledSignal is the
            /// semaphore the sensor must be linked to, and Run counts trains at it.
            /// </summary>
            private Semaphore southBridgeSignal;
            private Semaphore controlledSignal;

            /// <summary>
            /// Null until BuildingStep0 captures the placed sensor. LinkingStep1, Rule1Step2 and
            /// OthersStep1 read its link, routes and others route to check that the player's change
            /// really took effect.
            /// </summary>
            private RoutingSensor routingSensor;

            private bool routingAllowed;

            /// <summary>
            /// Stops time and resets the clock so no train moves while the player configures the
            /// sensor; only Run sets Stopped back to false. AutoRoutingQueue research is completed
            /// before Start runs.
            /// </summary>
            public Script()
            {
                Context.Ctx.Deps.MusicController.PlayByName("By Passage", 5f);
                Context.Ctx.Deps.GameControllers.TimeController.Stopped = true;
                Context.Ctx.Deps.GameControllers.TimeController.TimeZero();
                Context.Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.AutoRoutingQueue);
            }

            /// <summary>
            /// The order matters. Every lookup must finish before BuildingStep0 runs, because the
            /// step callbacks read these fields.
            /// </summary>
            protected override void Start()
            {
                Debug.Log("Starting the StationSelectorTutorial");

                // Setup train lib
                TrainLibray.Setup(Context.Ctx.Deps.StationRepository.GetStationMap());

                Context.Ctx.Deps.ResearchController.GetResearchItem(Research.RoutingSensor);
                // Marks RoutingSensor research complete so the player can build routing sensors.
                Context.Ctx.Deps.ResearchController.CompleteResearch(Research.RoutingSensor);

                southBridge = Context.Ctx.Deps.StationRepository.GetStationByName("South Bridge");
                westEnd = Context.Ctx.Deps.StationRepository.GetStationByName("West End");
                central = Context.Ctx.Deps.StationRepository.GetStationByName("Central");

                westEndTrack = Context.Ctx.Deps.NodeRepository.GetNodeByName("Node:Track:8,11-12,9:0") as Track;
                centralTrack = Context.Ctx.Deps.NodeRepository.GetNodeByName("Node:Track:12,9-14,12:1") as Track;
                othersTrack = Context.Ctx.Deps.NodeRepository.GetNodeByName("Node:Track:11,5-19,5:0") as Track;

                southBridgeSignal = Context.Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:5:5") as Semaphore;
                controlledSignal = Context.Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:10:5") as Semaphore;

                // Buys every track of every station through the buy controller.
                Context.Ctx.Deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values).ForEach(t => Context.Ctx.Deps.GameControllers.BuyController.BuyNode(t, false));

                // The constraint allows only a RoutingSensor, and only in the cell at row 5,
                // column 6. Every other build type, and a routing sensor anywhere else, is
                // refused, so at most the one sensor the tutorial expects can be placed.
                Context.Ctx.Deps.GameControllers.GameGrid.BuildingConstraint =
                    (typeToBuild, gridCell) => typeToBuild == GameGrid.TypeToBuild.RoutingSensor 
                        ? gridCell.Row == 5 && gridCell.Column == 6 
                        : false;

                BuildingStep0();
            }

            /// <summary>
            /// Focuses the cell at (6, 5) and waits for a track accessory to be built there. Each
            /// built accessory that is not a RoutingSensor, or that sits at another grid point,
            /// returns false and leaves the notification up.
            /// </summary>
            private void BuildingStep0()
            {
                var preparedItem = PrepareNotificationWithTexts("building_step0",
                    out var _);
    
                var item = preparedItem.Focus(Context.Ctx.Deps.GameControllers.GameGrid.GetGridCell(6, 5).GetBounds())
                    .OnEventCallback(Context.Ctx.Deps.EventManager.TrackAccessoryBuilt, (item, objects) =>
                    {
                        var sensor = objects[0] as RoutingSensor;
        
                        if (sensor == null)
                            return false;
        
                        if (sensor.GridPoint != new Vector2(6, 5))
                            return false;

                        // The sensor is stored before moving on, because later steps inspect its
                        // Semaphore, its routes and its OthersRoute.
                        routingSensor = sensor;
        
                        item.Dismiss();
                        
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 10);

                        LinkingStep0();
        
                        return true;
                    });
            }

            /// <summary>
            /// Single throws unless the cell holds exactly one BoardRoutingSensor. The building
            /// constraint and the previous step are what put one sensor there.
            /// </summary>
            private void LinkingStep0()
            {
                var sensor = Context.Ctx.Deps.GameControllers.GameGrid.GetGridCell(6, 5).GetBoardTrackAccessories()
                    .OfType<BoardRoutingSensor>().Single();

                var preparedItem = PrepareNotificationWithTexts("linking_step0",
                    out var _);
    
                var item = preparedItem.Focus(sensor.GetBounds())
                    .OnEventCallback(Context.Ctx.Deps.EventManager.TrackAccessoryDetailShown, (item, objects) =>
                    {
                        // This lambda parameter shadows the outer board sensor. It is the
                        // RoutingSensor whose detail panel was just opened, and only the one at
                        // (6, 5) advances the step.
                        var sensor = objects[0] as RoutingSensor;
        
                        if (sensor == null)
                            return false;
        
                        if (sensor.GridPoint != new Vector2(6, 5))
                            return false;
        
                        Context.Ctx.Deps.GameController.HideUiHighlight();
        
                        item.Dismiss();
                        
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 20);
                        
                        LinkingStep1();
        
                        return true;
                    });
            }

            /// <summary>
            /// Keeps the semaphore selector button disabled until the notification's init callback
            /// runs, so the player cannot start selecting before the instructions appear. The
            /// update callback reacts once selection mode begins: it moves the focus to
            /// controlledSignal and shows the "selecting" status. The event callback then waits for
            /// the right semaphore to be chosen.
            /// </summary>
            private void LinkingStep1()
            {
                var semaphoreSelector = Context.Ctx.Deps.GameControllers.DetailPanel.NodeDetailPanel
                    .AutoSignalSensorDetailPanel.SelectSemaphore;

                var selecting =
                    new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference,
                        localizationKeyPrefix + "_linking_step2_status");

                var completed =
                    new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference,
                        localizationKeyPrefix + "_linking_step2_completed");

                semaphoreSelector.Button.interactable = false;

                var preparedItem = PrepareNotificationWithTexts("linking_step1",
                    out var _);
    
                var item = preparedItem.OnInitCallback(() =>
                    {
                        semaphoreSelector.Button.interactable = true;

                        Context.Ctx.Deps.GameController.HighlightUi(semaphoreSelector.transform, 10f);
                    })
                    .OnUpdateCallback(item =>
                    {
                        if (!semaphoreSelector.IsSelecting())
                            return false;

                        Context.Ctx.Deps.GameController.HideUiHighlight();

                        item.Focus(controlledSignal.GetBoardNode().GetBounds());

                        item.Status(selecting);
                        
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 30);

                        return true;
                    })
                    .OnEventCallback(Context.Ctx.Deps.EventManager.SelectObjectSelected, (item, objects) =>
                    {
                        var semaphore = objects[0] as Semaphore;

                        if (semaphore == null)
                            return false;

                        if (semaphore != controlledSignal)
                            return false;

                        // Choosing the right semaphore is not enough. The sensor's own Semaphore
                        // must already equal controlledSignal, so a selection that did not link
                        // the sensor is ignored.
                        if (routingSensor.Semaphore != controlledSignal)
                            return false;

                        Context.Ctx.Deps.GameController.HideUiHighlight();

                        item.Status(completed);

                        item.Dismiss(2);

                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 22);
                        
                        Rule1Step0();

                        return true;
                    });
            }

            /// <summary>
            /// Enables and highlights the add-rule button on init, then polls the sensor panel's
            /// rule list each update. The first row that appears (childCount above zero) advances
            /// the step.
            /// </summary>
            private void Rule1Step0()
            {
                var addButton = Context.Ctx.Deps.GameControllers.DetailPanel.NodeDetailPanel
                    .AutoSignalSensorDetailPanel.AddRoutingItemButton;

                addButton.interactable = false;

                var preparedItem = PrepareNotificationWithTexts("rule1_step0",
                out var _);

                var item = preparedItem.OnInitCallback(() =>
                    {
                        addButton.interactable = true;

                        Context.Ctx.Deps.GameController.HighlightUi(addButton.transform, 10f);
                    })
                    .OnUpdateCallback(item =>
                    {
                        if (Context.Ctx.Deps.GameControllers.DetailPanel.NodeDetailPanel
                                .AutoSignalSensorDetailPanel.RoutingSensorConfigList.ItemList
                                .childCount == 0)
                            return false;

                        Context.Ctx.Deps.GameController.HideUiHighlight();

                        // Dismiss is called here with an extra boolean argument, which no other
                        // step in this file passes.
                        item.Dismiss(0, true);
                        
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 30);

                        // If building the next step throws, the error is only logged and the
                        // callback still returns true. The exception does not escape into the
                        // notification update, but no following notification would appear.
                        try
                        {
                            Rule1Step1();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e);
                        }

                        return true;
                    });
            }

            /// <summary>
            /// Waits for the West End station to be selected. The check uses Equals, not reference
            /// comparison.
            /// </summary>
            private void Rule1Step1()
            {
                var preparedItem = PrepareNotificationWithTexts("rule1_step1",
                    out var _);

                preparedItem
                    .Focus(westEnd.StationSign.GetBounds())
                    .OnEventCallback(Context.Ctx.Deps.EventManager.SelectObjectSelected, (item, objects) =>
                    {
                        var station = objects[0] as Station;

                        if (station == null)
                            return false;

                        if (!station.Equals(westEnd))
                            return false;
                        
                        item.Dismiss();
                        
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 31);

                        Rule1Step2();

                        return true;
                    });
            }

            /// <summary>
            /// Completes only when the player selects westEndTrack and the sensor now contains a
            /// West End rule whose route is that track. Clicking the track without the rule having
            /// been set is ignored.
            /// </summary>
            private void Rule1Step2()
            {
                var preparedItem = PrepareNotificationWithTexts("rule1_step2",
                    out var completed);

                preparedItem
                    .Focus(westEndTrack.GetBoardNode().GetBounds())
                    .OnEventCallback(Context.Ctx.Deps.EventManager.SelectObjectSelected, (item, objects) =>
                    {
                        var track = objects[0] as Track;

                        if (track == null)
                            return false;

                        if (track != westEndTrack)
                            return false;

                        if (!routingSensor.ContainsStation(westEnd))
                            return false;

                        if (routingSensor.GetRoute(westEnd) != westEndTrack)
                            return false;

                        item.Status(completed);

                        item.Dismiss(2);

                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 32);

                        Rule2Step0();

                        return true;
                    });
            }

            /// <summary>
            /// One notification covers three stages. First it waits for a second rule row, then it
            /// waits for Central to be picked, and finally it waits for Central's track to be
            /// picked. The status text and focus change at each stage.
            /// </summary>
            private void Rule2Step0()
            {
                var ruleAdded =
                    new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference,
                        localizationKeyPrefix + "_rule2_step0_rule_added");

                var stationSet =
                    new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference,
                        localizationKeyPrefix + "_rule2_step0_station_set");

                var preparedItem = PrepareNotificationWithTexts("rule2_step0",
                    out var completed);

                preparedItem.OnUpdateCallback(item =>
                    {
                        // At least two rows are required: the West End rule plus the newly added
                        // one. With one row, the update returns false and keeps polling.
                        if (Context.Ctx.Deps.GameControllers.DetailPanel.NodeDetailPanel
                                .AutoSignalSensorDetailPanel.RoutingSensorConfigList.ItemList
                                .childCount < 2)
                            return false;

                        item.Status(ruleAdded);

                        var bounds = central.StationSign.GetBounds();

                        item.Focus(bounds, 4);
                        
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 40);

                        return true;
                    })
                    .OnEventCallback(Context.Ctx.Deps.EventManager.SelectObjectSelected, (item, objects) =>
                    {
                        // The same selected object is tried as both types, so at most one of the
                        // two is non-null. Any other kind of object returns false.
                        var track = objects[0] as Track;
                        var station = objects[0] as Station;

                        if (track == null && station == null)
                            return false;

                        if (station != null)
                        {
                            if (station.Equals(central))
                            {
                                item.Status(stationSet);
                        
                                item.Focus(centralTrack.BoardTrack.GetBounds(), 4);
                                
                                Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 41);
                                
                                // Returning false here keeps the event callback active, so the
                                // next selection (Central's track) is still received by this same
                                // notification.
                                return false;
                            }
                        }

                        if (track != null)
                        {
                            if (track == centralTrack)
                            {
                                item.Status(completed);

                                item.Dismiss(2);
                                
                                Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 42);

                                OthersStep0();

                                return true;
                            }
                        }

                        return false;
                    });
            }

            /// <summary>
            /// Waits for the SelectObjectSelecting event whose first object is the OtherRoute
            /// selector itself. This means selection mode for the others route has begun, not that
            /// a track was chosen.
            /// </summary>
            private void OthersStep0()
            {
                var others = Context.Ctx.Deps.GameControllers.DetailPanel.NodeDetailPanel
                    .AutoSignalSensorDetailPanel.OtherRoute;

                others.Button.interactable = false;

                var preparedItem = PrepareNotificationWithTexts("others_step0",
                    out var _);

                preparedItem.OnInitCallback(() =>
                    {
                        others.Button.interactable = true;

                        Context.Ctx.Deps.GameController.HighlightUi(others.transform, 10f);
                    })
                    .OnEventCallback(Context.Ctx.Deps.EventManager.SelectObjectSelecting, (item, objects) =>
                    {
                        if (objects[0] != others)
                            return false;

                        Context.Ctx.Deps.GameController.HideUiHighlight();

                        item.Dismiss();

                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 50);
                        
                        OthersStep1();

                        return true;
                    });
            }

            /// <summary>
            /// Completes only when othersTrack is selected and the sensor's base configuration now
            /// uses it as OthersRoute.
            /// </summary>
            private void OthersStep1()
            {
                var preparedItem = PrepareNotificationWithTexts("others_step1",
                    out var completed);

                preparedItem.Focus(othersTrack.BoardConnection.GetBounds(), 4)
                    .OnEventCallback(Context.Ctx.Deps.EventManager.SelectObjectSelected, (item, objects) =>
                    {
                        var track = objects[0] as Track;

                        if (track == null)
                            return false;

                        if (track != othersTrack)
                            return false;

                        if (routingSensor.BaseConfiguration.OthersRoute != othersTrack)
                            return false;

                        item.Status(completed);

                        item.Dismiss(2);
                        
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 51);

                        Run();

                        return true;
                    });
            }

            /// <summary>
            /// South Bridge auto-accepts trains, and its signal is set to route perpetually to the
            /// track toward the sensor, so trains keep arriving at controlledSignal. Time is then
            /// un-stopped, so the update callback's "completed" status appears once the time
            /// controller reports running.
            /// </summary>
            private void Run()
            {
                southBridge.AutoAccept = true;

                var southTrack = Context.Ctx.Deps.NodeRepository.GetNodeByName("Node:Track:6,5-10,5:0") as Track;

                southBridgeSignal.PerpetualAutoRouteTo = southTrack;

                // The set counts distinct trains, so a train that passes the controlled signal
                // twice is counted once.
                var passedTrains = new HashSet<global::Game.Train.Train>();

                Context.Ctx.Deps.GameControllers.TimeController.Stopped = false;

                var preparedItem = PrepareNotificationWithTexts("run",
                    out var completed);

                preparedItem.OnUpdateCallback(item =>
                    {
                        if (!Context.Ctx.Deps.GameControllers.TimeController.IsTimeRunning())
                            return false;

                        item.Status(completed);

                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 60);

                        return true;
                    })
                    .OnEventCallback(Context.Ctx.Deps.EventManager.TrainPassedPoint, (item, objects) =>
                    {
                        var train = objects[0] as global::Game.Train.Train;

                        // The second event argument is the point that was passed. Only passes at
                        // controlledSignal count toward finishing.
                        var semaphore = objects[1] as Semaphore;

                        if (semaphore != controlledSignal)
                            return false;

                        passedTrains.Add(train);

                        // Trace: trains A, B, A, C pass the signal. The set size goes 1, 2, 2, 3,
                        // so the level ends on C, the third distinct train.
                        if (passedTrains.Count < 3)
                            return false;

                        item.Dismiss(2);

                        End();
                        
                        Context.Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 70);

                        return true;
                    });
            }

            /// <summary>
            /// LevelCompleted is triggered before the final notification is shown. Clicking that
            /// notification returns to the save. The explicit cast throws InvalidCastException if
            /// the registered controller is not a GameController.
            /// </summary>
            private void End()
            {
                Context.Ctx.Deps.EventManager.TriggerEvent(Context.Ctx.Deps.EventManager.LevelCompleted, Level);

                var preparedItem = PrepareNotificationWithTexts("end", out var _);

                preparedItem.OnInitCallback(() => { Context.Ctx.Deps.OverlayController.ShowOverlay(); })
                    .OnClickCallback(item => GameController.ReturnBackToSave((GameController)Context.Ctx.Deps.GameController));
            }

            /// <summary>
            /// Builds the text, status and completed strings from the prefix, the step key and a
            /// fixed suffix. Only the "completed" string goes back through the out parameter, so a
            /// caller can show it later with Status. CanBeDismissed(false) stops the player from
            /// closing a step's notification themselves.
            /// </summary>
            private Game.Hud.Notification.Notification PrepareNotificationWithTexts(string key,
                out CachedLocalizedString completed)
            {
                var text =
                    new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference,
                            localizationKeyPrefix + "_" + key + "_text");

                var status =
                    new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference,
                            localizationKeyPrefix + "_" + key + "_status");

                completed =
                    new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference,
                            localizationKeyPrefix + "_" + key + "_completed");

                return Context.Ctx.Deps.NotificationController.CreateCentralNotification()
                    .Text(text)
                    .Status(status)
                    .CanBeDismissed(false);
            }

            /// <summary>
            /// Returns null and Load ignores its argument, so this script stores no tutorial
            /// progress in a save.
            /// </summary>
            public override LevelState Save()
            {
                return null;
            }

            public override void Load(LevelState state)
            {
            }
        }
    }
}
