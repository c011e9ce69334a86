/*
 * Runs a scripted tutorial on one map: the player places a departure sensor on the South Bridge
 * track, makes its signal automatic, adds two station-to-track routing rules and an "others"
 * route, then lets time run until three distinct trains pass that signal. Start resolves stations,
 * tracks and the signal by name, buys every station track and limits building to the sensor spot.
 * Each step method then opens one central notification whose callback checks the player's action,
 * reports an analytics step number and calls the next step. A step only starts from the previous
 * step's callback, and later steps rely on fields set earlier, notably departureSensor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Hud.Notification;
using Game.Level;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Schedule;
using Game.Train;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;
using Utils;

namespace Game.Level
{
    /// <summary>
    /// Level with no logic of its own; all behaviour lives in the nested Script, installed as
    /// LevelScript when the level is constructed.
    /// </summary>
    public class StationSensorTutorial : Level
    {
        public StationSensorTutorial()
        {
            this.LevelScript = new Script();
        }

        /// <summary>
        /// Holds the tutorial's shared state: references resolved in Start plus the sensor captured
        /// in BuildingStep0, read by every later step.
        /// </summary>
        private class Script : LevelScript
        {
            /// <summary>
            /// Prefix for the tutorial-table keys; PrepareNotificationWithTexts builds keys such as
            /// stationSensorTutorial_{key}_text from it.
            /// </summary>
            private const string localizationKeyPrefix = "stationSensorTutorial";

            /// <summary>
            /// Resolved by name in Start; the step callbacks compare the player's selections
            /// against these exact instances.
            /// </summary>
            private Station southBridge;
            private Station westEnd;
            private Station central;
            private Track southBridgeTrack;
            private Track westEndTrack;
            private Track centralTrack;
            private Track othersTrack;
            private Semaphore southBridgeSignal;
            /// <summary>
            /// Null until the player builds the sensor in BuildingStep0; ConfigStep0 and every
            /// later step dereference it.
            /// </summary>
            private DepartureSensor departureSensor;

            private bool routingAllowed;

            /// <summary>
            /// Runs when the level object is created, before Start; stopping time and resetting it
            /// to zero keeps trains still while the player builds and configures, and only Run
            /// starts time again.
            /// </summary>
            public Script()
            {
                Ctx.Deps.MusicController.PlayByName("By Passage", 5f);
                Ctx.Deps.GameControllers.TimeController.Stopped = true;
                Ctx.Deps.GameControllers.TimeController.TimeZero();
                Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.AutoRoutingQueue);
            }

            protected override void Start()
            {
                Debug.Log("Starting the StationSensorTutorial");

                // Fills TrainLibray's static station fields from this map; its train factories
                // read those fields, so this has to happen before any of them is called.
                TrainLibray.Setup(Ctx.Deps.StationRepository.GetStationMap());

                Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.DepartureSensor);
                // The steps ask for a departure sensor and automatic routing, so both research
                // items are marked complete here regardless of the player's progress.
                Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.DepartureSensor);
                Ctx.Deps.ResearchController.CompleteResearch(ResearchController.Research.AutomaticRouting);

                this.southBridge = Ctx.Deps.StationRepository.GetStationByName("South Bridge");
                this.westEnd = Ctx.Deps.StationRepository.GetStationByName("West End");
                this.central = Ctx.Deps.StationRepository.GetStationByName("Central");
                // Nodes are looked up by their generated names; each is the object a later step
                // focuses on and checks the player's selection against.
                this.southBridgeTrack = Ctx.Deps.NodeRepository.GetNodeByName("Node:Track:0,5-5,5:0") as Track;
                this.westEndTrack = Ctx.Deps.NodeRepository.GetNodeByName("Node:Track:8,11-12,9:0") as Track;
                this.centralTrack = Ctx.Deps.NodeRepository.GetNodeByName("Node:Track:12,9-14,12:1") as Track;
                this.othersTrack = Ctx.Deps.NodeRepository.GetNodeByName("Node:Track:11,5-19,5:0") as Track;

                this.southBridgeSignal = Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:5:5") as Semaphore;

                #region Prebuild

                // Every track of every station is bought up front, so the player's only building
                // work is the sensor and the signal.
                Ctx.Deps.StationRepository.GetStations().SelectMany(s => s.Tracks.Values)
                    .ForEach(t => { Ctx.Deps.GameControllers.BuyController.BuyNode(t); });

                // Build filter for the first step: it allows only a departure sensor, and only on
                // a grid cell whose board tracks include South Bridge's track; any other type or
                // cell is refused until BuildingStep1 replaces the filter.
                Ctx.Deps.GameControllers.GameGrid.BuildingConstraint = (typeToBuild, gridCell) =>
                {
                    return typeToBuild == GameGrid.TypeToBuild.DepartureSensor &&
                           gridCell.GetBoardTracks().Contains(southBridgeTrack.BoardTrack);
                };

                #endregion

                // Starts the step chain; from here each step is started only by the previous
                // step's callback.
                this.BuildingStep0();
            }

            #region Building

            /// <summary>
            /// Waits for a TrackAccessoryBuilt event whose first object is a DepartureSensor and
            /// keeps that sensor for the configuration and routing steps.
            /// </summary>
            void BuildingStep0()
            {
                var notification = this.PrepareNotificationWithTexts("building_step0", out var completed);
                notification.Focus(this.southBridgeTrack.BoardTrack.GetBounds());
                notification.OnEventCallback(Ctx.Deps.EventManager.TrackAccessoryBuilt, (item, objects) =>
                {
                    // Any other accessory, or a null first object, fails the pattern match and
                    // returns false, so the step keeps waiting.
                    if (!(objects[0] is DepartureSensor departureSensor)) return false;

                    this.departureSensor = departureSensor;

                    item.Dismiss();
                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 10);
                    this.BuildingStep1();
                    return true;
                });
            }

            /// <summary>
            /// Switches the build filter so the only allowed action is making South Bridge's
            /// semaphore automatic, then polls until it is.
            /// </summary>
            void BuildingStep1()
            {
                var notification = this.PrepareNotificationWithTexts("building_step1", out var completed);
                // The filter is replaced only when the notification initialises, so the
                // sensor-only filter from Start stays in force until then.
                notification.OnInitCallback(() =>
                {
                    Ctx.Deps.GameControllers.GameGrid.BuildingConstraint = (typeToBuild, gridCell) =>
                    {
                        return typeToBuild == GameGrid.TypeToBuild.AutoSemaphore &&
                               gridCell.GetBoardSemaphore() == this.southBridgeSignal.BoardSemaphore;
                    };
                });
                notification.Focus(this.southBridgeSignal.BoardSemaphore.GetBounds());
                // Polled repeatedly; it returns false while the semaphore's type is anything but
                // Auto, and on Auto it moves on to ConfigStep0.
                notification.OnUpdateCallback(item =>
                {
                    if (this.southBridgeSignal.Type != Semaphore.SemaphoreType.Auto) return false;

                    item.Dismiss();
                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 10);
                    this.ConfigStep0();
                    return true;
                });
            }

            /// <summary>
            /// Waits for the detail panel of the sensor to be shown; a detail view of a
            /// DepartureSensor whose Station is not South Bridge is ignored.
            /// </summary>
            void ConfigStep0()
            {
                var notification = this.PrepareNotificationWithTexts("config_step0", out var completed);
                notification.Focus(this.departureSensor.BoardRoutingSensor.GetBounds());
                notification.OnEventCallback(Ctx.Deps.EventManager.TrackAccessoryDetailShown, (item, objects) =>
                {
                    if (!(objects[0] is DepartureSensor sensor)) return false;
                    if (!Equals(sensor.Station, this.southBridge)) return false;

                    // Clears any UI highlight before Rule1Step0 sets its own on the add button.
                    Ctx.Deps.GameController.HideUiHighlight();

                    item.Dismiss();
                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 20);
                    this.Rule1Step0();
                    return true;
                });
            }

            #endregion

            #region Rule 1

            /// <summary>
            /// Guides adding the first rule row: the add button is disabled at once, enabled and
            /// highlighted when the notification initialises, and the step completes once the
            /// sensor panel's config list has at least one child.
            /// </summary>
            void Rule1Step0()
            {
                var addButton = Ctx.Deps.GameControllers.DetailPanel.NodeDetailPanel
                    .AutoSignalSensorDetailPanel.AddRoutingItemButton;
                // Disabled before the notification exists so no row can be added before the
                // instruction is on screen.
                addButton.interactable = false;
                var notification = this.PrepareNotificationWithTexts("rule1_step0", out var completed);
                notification.OnInitCallback(() =>
                {
                    addButton.interactable = true;
                    Ctx.Deps.GameController.HighlightUi(addButton.transform, 10);
                });
                notification.OnUpdateCallback(item =>
                {
                    // Counts child objects of the config list's ItemList; zero means no row has
                    // been added yet.
                    if (Ctx.Deps.GameControllers.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel
                        .RoutingSensorConfigList.ItemList.childCount == 0) return false;

                    Ctx.Deps.GameController.HideUiHighlight();

                    item.Dismiss();
                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 30);
                    // An exception while starting the next step is logged instead of propagating,
                    // so this callback still returns true.
                    try
                    {
                        this.Rule1Step1();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }

                    return true;
                });
            }

            /// <summary>
            /// Waits for the West End station to be selected as the station side of the first rule;
            /// other objects and other stations return false.
            /// </summary>
            void Rule1Step1()
            {
                var notification = this.PrepareNotificationWithTexts("rule1_step1", out var completed);
                notification.Focus(this.westEnd.StationSign.GetBounds());
                notification.OnEventCallback(Ctx.Deps.EventManager.SelectObjectSelected, (item, objects) =>
                {
                    if (!(objects[0] is Station station)) return false;
                    if (!Equals(station, this.westEnd)) return false;

                    item.Dismiss();
                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 31);
                    this.Rule1Step2();
                    return true;
                });
            }

            /// <summary>
            /// Completes only when westEndTrack is selected and the sensor already maps West End to
            /// that track.
            /// </summary>
            void Rule1Step2()
            {
                var notification = this.PrepareNotificationWithTexts("rule1_step2", out var completed);
                notification.Focus(this.westEndTrack.GetBoardNode().GetBounds());
                notification.OnEventCallback(Ctx.Deps.EventManager.SelectObjectSelected, (item, objects) =>
                {
                    if (!(objects[0] is Track track)) return false;
                    if (track != this.westEndTrack) return false;
                    // The selection alone is not enough: if the sensor has no entry for West End,
                    // or its route is another track, the step keeps waiting.
                    if (!this.departureSensor.ContainsStation(this.westEnd)) return false;

                    if (this.departureSensor.GetRoute(this.westEnd) != this.westEndTrack) return false;

                    // The completed text is shown before dismissing; Dismiss(2) is the form every
                    // step that shows a completed status uses.
                    item.Status(completed);
                    item.Dismiss(2);
                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 32);

                    this.Rule2Step0();
                    return true;
                });
            }

            #endregion

            #region Rule 2

            /// <summary>
            /// Handles the second rule in one notification with two callbacks: the update callback
            /// notices a second row, reports step 40 and moves focus to Central's sign; the
            /// selection callback reports step 41 when Central is picked and finishes with step 42
            /// when centralTrack is picked.
            /// </summary>
            void Rule2Step0()
            {
                var notification = this.PrepareNotificationWithTexts("rule2_step0", out var completed);
                // Status texts for the intermediate stages, fetched by their full keys because
                // PrepareNotificationWithTexts only supplies text, status and completed.
                var ruleAdded = new CachedLocalizedString(
                    (string)Ctx.Deps.LocalizationController.TutorialTableReference,
                    "stationSensorTutorial_rule2_step0_rule_added"
                );
                var stationSet = new CachedLocalizedString(
                    (string)Ctx.Deps.LocalizationController.TutorialTableReference,
                    "stationSensorTutorial_rule2_step0_station_set"
                );
                notification.OnUpdateCallback(item =>
                {
                    // A count of at least 2 means a row beyond the West End rule exists.
                    if (Ctx.Deps.GameControllers.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel
                        .RoutingSensorConfigList.ItemList.childCount < 2) return false;

                    item.Status(ruleAdded);

                    var centralBounds = this.central.StationSign.GetBounds();
                    item.Focus(centralBounds, 4);

                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 40);

                    return true;
                });
                notification.OnEventCallback(Ctx.Deps.EventManager.SelectObjectSelected, (item, objects) =>
                {
                    // The first object is read as both types; at most one cast succeeds, and any
                    // other object returns false.
                    var track = objects[0] as Track;
                    var station = objects[0] as Station;
                    if (track == null && station == null) return false;

                    // Picking Central only moves the hint to its track and returns false, so the
                    // callback keeps listening for the track selection.
                    if (station != null && Equals(station, this.central))
                    {
                        item.Status(stationSet);
                        item.Focus(this.centralTrack.BoardTrack.GetBounds(), 4);

                        Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 41);

                        return false;
                    }

                    // track is null here when a station other than Central was picked.
                    if (track == null || track != this.centralTrack) return false;

                    item.Status(completed);
                    item.Dismiss(2);

                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 42);

                    this.OthersStep0();
                    return true;
                });
            }

            #endregion

            #region Others

            /// <summary>
            /// Same disable-then-highlight pattern as Rule1Step0, for the OtherRoute button; it
            /// finishes on a SelectObjectSelecting event whose first object is that OtherRoute
            /// instance.
            /// </summary>
            void OthersStep0()
            {
                var others = Ctx.Deps.GameControllers.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel
                    .OtherRoute;
                others.Button.interactable = false;
                var notification = this.PrepareNotificationWithTexts("others_step0", out var completed);
                notification.OnInitCallback(() =>
                {
                    others.Button.interactable = true;
                    Ctx.Deps.GameController.HighlightUi(others.transform, 10);
                });
                notification.OnEventCallback(Ctx.Deps.EventManager.SelectObjectSelecting, (item, objects) =>
                {
                    // Casting to object makes this a reference comparison with the OtherRoute
                    // component.
                    if (objects[0] != (object)others) return false;

                    Ctx.Deps.GameController.HideUiHighlight();

                    item.Dismiss();
                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 50);
                    this.OthersStep1();
                    return true;
                });
            }

            /// <summary>
            /// Completes when othersTrack is selected and the sensor's base configuration holds it
            /// as OthersRoute, then starts the run phase.
            /// </summary>
            void OthersStep1()
            {
                var notification = this.PrepareNotificationWithTexts("others_step1", out var completed);
                notification.Focus(this.othersTrack.BoardConnection.GetBounds(), 4);
                notification.OnEventCallback(Ctx.Deps.EventManager.SelectObjectSelected, (item, objects) =>
                {
                    if (!(objects[0] is Track track)) return false;
                    if (track != this.othersTrack) return false;
                    // As in Rule1Step2, selecting the track before the sensor stores it as the
                    // others route leaves the step waiting.
                    if (this.departureSensor.BaseConfiguration.OthersRoute != this.othersTrack) return false;

                    item.Status(completed);
                    item.Dismiss(2);

                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 51);
                    this.Run();
                    return true;
                });
            }

            #endregion

            #region Run

            /// <summary>
            /// Turns on AutoAccept at South Bridge and restarts time, then counts trains passing
            /// South Bridge's signal; the third distinct train ends the tutorial.
            /// </summary>
            void Run()
            {
                this.southBridge.AutoAccept = true;
                // A set, so a train that passes the signal again is counted once.
                HashSet<Train.Train> passedTrains = new HashSet<Train.Train>();
                Ctx.Deps.GameControllers.TimeController.Stopped = false;
                var notification = this.PrepareNotificationWithTexts("run", out var completed);
                // Shows the completed status and reports step 60 once time is running; the
                // notification stays open until the trains are counted.
                notification.OnUpdateCallback(item =>
                {
                    if (!Ctx.Deps.GameControllers.TimeController.IsTimeRunning()) return false;

                    item.Status(completed);
                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 60);

                    return true;
                });
                notification.OnEventCallback(Ctx.Deps.EventManager.TrainPassedPoint, (item, objects) =>
                {
                    var train = objects[0] as Train.Train;
                    // The second object is the passed point; only South Bridge's semaphore counts.
                    if (!(objects[1] is Semaphore semaphore) || semaphore != this.southBridgeSignal) return false;

                    passedTrains.Add(train);

                    // Counted after adding, so for trains A, B, A, C the set sizes are 1, 2, 2, 3
                    // and C's passage ends the run.
                    if (passedTrains.Count < 3) return false;

                    item.Dismiss(2);

                    this.End();

                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 70);
                    return true;
                });
            }

            /// <summary>
            /// Fires LevelCompleted with this level, shows a final notification with the overlay,
            /// and calls GameController.ReturnBackToSave when the notification is clicked.
            /// </summary>
            void End()
            {
                Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelCompleted, this.Level);
                var notification = this.PrepareNotificationWithTexts("end", out var completed);
                notification.OnInitCallback(() => { Ctx.Deps.OverlayController.ShowOverlay(); });
                notification.OnClickCallback(item => { GameController.ReturnBackToSave((GameController)Ctx.Deps.GameController); });
            }

            #endregion


            #region Util

            /// <summary>
            /// Builds a step's three tutorial-table strings: key "run" gives
            /// stationSensorTutorial_run_text, _run_status and _run_completed. Text and status go
            /// on a new central notification set with CanBeDismissed(false), which the steps close
            /// with their own Dismiss calls; completed is handed back for the caller to show later.
            /// </summary>
            private Notification PrepareNotificationWithTexts(string key, out CachedLocalizedString completed)
            {
                var text = new CachedLocalizedString(
                    (string)Ctx.Deps.LocalizationController.TutorialTableReference,
                    $"{localizationKeyPrefix}_{key}_text"
                );
                var status = new CachedLocalizedString(
                    (string)Ctx.Deps.LocalizationController.TutorialTableReference,
                    $"{localizationKeyPrefix}_{key}_status"
                );
                completed = new CachedLocalizedString(
                    (string)Ctx.Deps.LocalizationController.TutorialTableReference,
                    $"{localizationKeyPrefix}_{key}_completed"
                );
                return Ctx.Deps.NotificationController.CreateCentralNotification()
                    .Text(text)
                    .Status(status)
                    .CanBeDismissed(false);
            }

            #endregion

            /// <summary>
            /// Returns null: the tutorial keeps no saved state, and Load below does nothing with
            /// the value it is given.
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
