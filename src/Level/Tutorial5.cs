/*
 * Runs a scripted tutorial in which train Com1050 must spawn and stop at Central platform 2. The
 * player then clicks the platform's exit semaphore and East End track 1 to set a route, and
 * watches the train reach East End, change direction and come back to Central. Each stage is a
 * non-dismissible central notification that completes when a matching game event arrives. Step0
 * subscribes Step1, Step1 subscribes Step2, and Step2 subscribes both TrainStopped and End. A
 * wrong train, platform or route opens a failure dialog whose only button restarts the level, and
 * a matching final platform completes the level.
 */
using System.Linq;
using DG.Tweening;
using Game.Context;
using Game.Hud.Notification;
using Game.Railroad;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms.Impl;

namespace Game.Level
{
    /// <summary>
    /// Only installs its nested script; all board logic lives in Tutorial5Script.
    /// </summary>
    public class Tutorial5 : Level
    {
        public Tutorial5()
        {
            LevelScript = new Tutorial5Script();
        }

        /* Script first - script from the outside will be allowed to link inside */
        private class Tutorial5Script : LevelScript
        {
            /* First define the objects */
            private Track centralTrack1;
            /// <summary>
            /// These fields are assigned in Start after Step0 has already run; Step0 and its spawn
            /// callback read none of them, while Step1 and the later steps rely on them being set.
            /// </summary>
            private Track centralTrack2;
            /// <summary>
            /// The end point at index 1 of Central track 2, taken with a direct cast, so Start
            /// throws InvalidCastException if that end point is not a Semaphore; Step2 checks it as
            /// the route origin and the step 2 notification waits for a click on it.
            /// </summary>
            private Semaphore central2Semaphore;
            /// <summary>
            /// Index 1 of East End's tracks: the route destination checked in Step2, the node the
            /// step 3 notification waits for, and the track TrainStopped waits for.
            /// </summary>
            private Track eastEnd1Track;

            // helper for Step 3, used to allow routing to East End only after step 2
            private bool routingAllowed;

            // Steps
            public Utils.CachedLocalizedString LsStep1Text;
            public Utils.CachedLocalizedString LsStep1Status;
            public Utils.CachedLocalizedString LsStep1Completed;
            public Utils.CachedLocalizedString LsStep2Text;
            public Utils.CachedLocalizedString LsStep2Status;
            public Utils.CachedLocalizedString LsStep2Completed;
            public Utils.CachedLocalizedString LsStep3Text;
            public Utils.CachedLocalizedString LsStep3Status;
            public Utils.CachedLocalizedString LsStep3Completed;
            public Utils.CachedLocalizedString LsStep4Text;
            public Utils.CachedLocalizedString LsStep4Status;
            public Utils.CachedLocalizedString LsStep4Completed;
            public Utils.CachedLocalizedString LsStep5Text;
            public Utils.CachedLocalizedString LsStep5Status;
            public Utils.CachedLocalizedString LsStep5Completed;
            public Utils.CachedLocalizedString LsStep6Text;
            public Utils.CachedLocalizedString LsStep6Status;
            public Utils.CachedLocalizedString LsStep6Completed;
            /// <summary>
            /// Shown instead of LsStep6Completed when the train is logged at a Central platform
            /// other than 1.
            /// </summary>
            public Utils.CachedLocalizedString LsStep6CompletedWrong;
            
            // General
            public Utils.CachedLocalizedString LsTutorialCompleted;
            public Utils.CachedLocalizedString LsTutorialCompletedFinish;
            public Utils.CachedLocalizedString LsTutorialFailed;
            public Utils.CachedLocalizedString LsTutorialRestart;
            public Utils.CachedLocalizedString LsTutorialBadSchedule;
            public Utils.CachedLocalizedString LsTutorialFailedRoute1;
            public Utils.CachedLocalizedString LsTutorialFailedRoute2;
            public Utils.CachedLocalizedString LsTutorialFailedBadTrain;
            /// <summary>
            /// Used by both Step1 and End, which each fill its Arguments as the actual platform
            /// followed by the expected one.
            /// </summary>
            public Utils.CachedLocalizedString LsTutorialFailedBadPlatform;

            /* Than start and init the baord (optional) */
            public Tutorial5Script()
            {
                Ctx.Deps.MusicController.DoNotStopOnClear = true;
                Ctx.Deps.MusicController.PlayByName("By Passage",5f);
                // All texts come from the tutorial table; the step texts use tutorial5 keys, while
                // the completed, failed and restart texts use generic tutorial_ keys.
                LsStep1Text = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step1_text");
                LsStep1Status = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step1_status");
                LsStep1Completed = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step1_completed");
                LsStep2Text = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step2_text");
                LsStep2Status = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step2_status");
                LsStep2Completed = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step2_completed");
                LsStep3Text = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step3_text");
                LsStep3Status = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step3_status");
                LsStep3Completed = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step3_completed");
                LsStep4Text = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step4_text");
                LsStep4Status = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step4_status");
                LsStep4Completed = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step4_completed");
                LsStep5Text = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step5_text");
                LsStep5Status = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step5_status");
                LsStep5Completed = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step5_completed");
                LsStep6Text = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step6_text");
                LsStep6Status = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step6_status");
                LsStep6Completed = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step6_completed");
                LsStep6CompletedWrong = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_step6_completed_wrong");
                
                LsTutorialCompleted = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial_custom_completed");
                LsTutorialCompletedFinish = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial_custom_completed_finish");
                LsTutorialFailed = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial_failed");
                LsTutorialRestart = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial_restart");
                LsTutorialBadSchedule = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_failed_bad_schedule");
                LsTutorialFailedRoute1 = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_failed_route");
                LsTutorialFailedRoute2 = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_failed_route2");
                LsTutorialFailedBadTrain = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_failed_bad_train");
                LsTutorialFailedBadPlatform = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "tutorial5_failed_bad_platform");
            }

            protected override void Start()
            {
                Debug.Log("Starting the tutorial5");
                // Set up from the current station map before any step starts listening for trains.
                TrainLibray.Setup(Ctx.Deps.StationRepository.GetStationMap());
                // Runs before the track and semaphore fields below are assigned; this order works
                // because Step0 only looks up Central by name.
                Step0();
                
                // Setups
                centralTrack1 = Ctx.Deps.StationRepository.GetStationByName("Central").Tracks[1];
                centralTrack2 = Ctx.Deps.StationRepository.GetStationByName("Central").Tracks[2];
                eastEnd1Track = Ctx.Deps.StationRepository.GetStationByName("East End").Tracks[1];
                central2Semaphore = (Semaphore) centralTrack2.EndPoints[1];

                // Routes
                var route = Ctx.Deps.GameControllers.Interlocking.GetPath(central2Semaphore, eastEnd1Track, false, false);

                // Reversing switches
                for (var i = 1; i < route.Route.Count - 2; i++)
                {
                    // The loop covers indices 1 to Count - 3, so each checked entry has a
                    // neighbour on both sides and the last two route entries are never treated as
                    // the switch; for example, a 6-entry route checks indices 1, 2 and 3.
                    var reversingSwitch = route.Route[i] as Switch;
                    var from = route.Route[i - 1] as Track;
                    var to = route.Route[i + 1] as Track;
                    // Only switches whose current setting already leads from the previous track to
                    // the next one have their forward connection changed; other switches and
                    // non-switch entries are left as they are.
                    if (reversingSwitch != null && from != null && to != null && reversingSwitch.GetNextInPath(from) == to)
                    {
                        reversingSwitch.ChangeConnectionForward();
                    }
                }
                
            }

            private void Step0()
            {
                // The player cannot dismiss this notification; the callback dismisses it once
                // Com1050 spawns, and at that point it also sends analytics step 1 and switches
                // time with Time15.
                Ctx.Deps.NotificationController.CreateCentralNotification()
                        .Text(LsStep1Text)
                        .Status(LsStep1Status)
                        .CanBeDismissed(false)
                        .Focus(Ctx.Deps.StationRepository.GetStationByName("Central").StationSign.GetBounds())
                        .OnEventCallback(
                                Ctx.Deps.EventManager.TrainSpawned, (item, objects) =>
                                {
                                    // For other spawned trains the callback returns false without
                                    // touching the notification.
                                    if (((Train.Train) objects[0]).ReportingNumber != "Com1050")
                                    {
                                        return false;
                                    }
                                    item.Status(LsStep1Completed);
                                    item.Dismiss();
                                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 1);
                                    Ctx.Deps.GameControllers.TimeController.Time15();
                                    return true;
                                });
                // This subscription happens right away, not from the spawn callback, so the first
                // TrainPassedPoint event from any train reaches Step1.
                Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainPassedPoint, Step1);
            }

            private void Step1(object[] args)
            {
                // Unsubscribing first means only the first TrainPassedPoint event is judged, and a
                // wrong train or platform there ends in a failure dialog with no second chance.
                Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, Step1);
                // Restores normal time, which the spawn callback changed with Time15.
                Ctx.Deps.GameControllers.TimeController.TimeNormal();
                var train = (Train.Train) args[0];
                if (train.ReportingNumber != "Com1050")
                {
                    Ctx.Deps.NotificationController.Clear();
                    // The message arguments are the actual reporting number followed by the
                    // expected one.
                    LsTutorialFailedBadTrain.Arguments = new object[]{train.ReportingNumber, "Com1050"};
                    Ctx.Deps.GameControllers.ModalDialog.Create()
                        .WithTitle(LsTutorialFailed)
                        .WithText(LsTutorialFailedBadTrain)
                        .WithButton(LsTutorialRestart, Ctx.Deps.GameController.RestartLevel)
                        .Show();
                    return;
                }
                // Single needs exactly one Track among the occupied nodes and throws otherwise,
                // for example when the train spans two tracks; that track's StationNumber is the
                // platform compared with 2.
                var stationNumber = train.OccupiedNodes.OfType<Track>().Single().StationNumber;
                if (stationNumber != 2)
                {
                    Ctx.Deps.NotificationController.Clear();
                    LsTutorialFailedBadPlatform.Arguments = new object[]{stationNumber, "2"};
                    Ctx.Deps.GameControllers.ModalDialog.Create()
                        .WithTitle(LsTutorialFailed)
                        .WithText(LsTutorialFailedBadPlatform)
                        .WithButton(LsTutorialRestart, Ctx.Deps.GameController.RestartLevel)
                        .Show();
                    return;
                }

                Ctx.Deps.GameControllers.TimeController.TimeNormal();
                // Steps 2 and 3 are queued together. Only the step 3 notification's init callback
                // sets routingAllowed, so a path built before that notification initializes fails
                // in Step2.
                Ctx.Deps.NotificationController.CreateCentralNotification()
                        .Text(LsStep2Text)
                        .Status(LsStep2Status)
                        .CanBeDismissed(false)
                        .Focus(central2Semaphore.GetBoardNode().GetBounds())
                        .OnEventCallback(
                                Ctx.Deps.EventManager.NodeClicked, (item, objects) =>
                                {
                                    // The as-cast gives null for nodes that are not semaphores, so
                                    // any click other than the Central track 2 semaphore is
                                    // ignored.
                                    if (objects[0] as Semaphore != central2Semaphore)
                                    {
                                        return false;
                                    }
                                    item.Status(LsStep2Completed);
                                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 2);
                                    item.Dismiss();
                                    return true;
                                });
                Ctx.Deps.NotificationController.CreateCentralNotification()
                        .Text(LsStep3Text)
                        .Status(LsStep3Status)
                        .CanBeDismissed(false)
                        .Focus(eastEnd1Track.GetBoardNode().GetBounds())
                        .OnInitCallback(() => { routingAllowed = true; })
                        .OnEventCallback(
                                Ctx.Deps.EventManager.NodeClicked, (item, objects) =>
                                {
                                    if (objects[0] as Track != eastEnd1Track)
                                    {
                                        return false;
                                    }
                                    item.Status(LsStep3Completed);
                                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 3);
                                    item.Dismiss(2);
                                    return true;
                                });
                // This subscription is made while the notifications are queued, so the first path
                // the player creates goes to Step2 even if the step 3 notification has not started
                // yet.
                Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.PathCreated, Step2);
            }

            private void Step2(object[] args)
            {
                // Only the first created path is judged: it must run from central2Semaphore to
                // eastEnd1Track and must come after routingAllowed was set, or the matching
                // failure dialog is shown.
                Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.PathCreated, Step2);
                var path = (Path) args[0];
                if (path.Origin != central2Semaphore || path.Destination != eastEnd1Track)
                {
                    Ctx.Deps.NotificationController.Clear();
                    Ctx.Deps.GameControllers.ModalDialog.Create()
                        .WithTitle(LsTutorialFailed)
                        .WithText(LsTutorialFailedRoute1)
                        .WithButton(LsTutorialRestart, Ctx.Deps.GameController.RestartLevel)
                        .Show();
                    return;
                }
                if (!routingAllowed)
                {
                    Ctx.Deps.NotificationController.Clear();
                    Ctx.Deps.GameControllers.ModalDialog.Create()
                        .WithTitle(LsTutorialFailed)
                        .WithText(LsTutorialFailedRoute2)
                        .WithButton(LsTutorialRestart, Ctx.Deps.GameController.RestartLevel)
                        .Show();
                    return;
                }

                Ctx.Deps.GameControllers.TimeController.TimeNormal();
                // Steps 4 to 6 are queued at once: step 4 completes on a station visit logged at
                // East End, step 5 on a train direction change, and step 6 on a visit logged at
                // Central.
                Ctx.Deps.NotificationController.CreateCentralNotification()
                        .Text(LsStep4Text)
                        .Status(LsStep4Status)
                        .CanBeDismissed(false)
                        .OnEventCallback(
                                Ctx.Deps.EventManager.StationVisitLogged, (item, objects) =>
                                {
                                    // Compared by reference with the station fetched by name on
                                    // every event.
                                    if (((Train.Train) objects[0]).LastVisited.Station !=
                                        Ctx.Deps.StationRepository.GetStationByName("East End"))
                                    {
                                        return false;
                                    }
                                    item.Status(LsStep4Completed);
                                    item.Dismiss();
                                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 4);
                                    return true;
                                });
                Ctx.Deps.NotificationController.CreateCentralNotification()
                        .Text(LsStep5Text)
                        .Status(LsStep5Status)
                        .CanBeDismissed(false)
                        .OnInitCallback(() => Ctx.Deps.GameControllers.TimeController.TimeNormal())
                        .OnEventCallback(
                                Ctx.Deps.EventManager.TrainDirectionChanged, (item, objects) =>
                                {
                                    // There is no filter here, so the first TrainDirectionChanged
                                    // event this callback receives completes step 5.
                                    item.Status(LsStep5Completed);
                                    item.Dismiss();
                                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 5);
                                    return true;
                                });
                Ctx.Deps.NotificationController.CreateCentralNotification()
                        .Text(LsStep6Text)
                        .Status(LsStep6Status)
                        .CanBeDismissed(false)
                        .Focus(centralTrack1.GetBoardNode().GetBounds())
                        .OnEventCallback(
                                Ctx.Deps.EventManager.StationVisitLogged, (item, objects) =>
                                {
                                    var train = (Train.Train) objects[0];
                                    if (train.LastVisited.Station !=
                                        Ctx.Deps.StationRepository.GetStationByName("Central"))
                                    {
                                        return false;
                                    }
                                    // Platform 1 completes and dismisses step 6. Any other Central
                                    // platform swaps in the wrong-platform text and refocuses on
                                    // Central track 2 without dismissing. In both cases analytics
                                    // step 6 is sent and true is returned.
                                    if (train.LastVisited.Platform.StationNumber == 1)
                                    {
                                        item.Status(LsStep6Completed);
                                        item.Dismiss();
                                    }
                                    else
                                    {
                                        item.Status(LsStep6CompletedWrong);
                                        item.Focus(centralTrack2.GetBoardNode().GetBounds(), 4);
                                    }
                                    Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 6);
                                    return true;
                                })
                        .OnClickCallback(notification => { notification.Destroyed = true; });
                // TrainStopped and End are subscribed only after a valid route, so station visits
                // and finished schedules before that point never reach them.
                Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.StationVisitLogged, TrainStopped);
                Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, End);
            }

            private void TrainStopped(object[] args)
            {
                // Unlike the notification callbacks, this handler reads the track from args[1]; a
                // visit to any other track leaves it subscribed.
                var track = (Track) args[1];
                if (track != eastEnd1Track)
                {
                    return;
                }
                // Unsubscribes on the first visit to East End track 1 and restores normal time.
                Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.StationVisitLogged, TrainStopped);
                Ctx.Deps.GameControllers.TimeController.TimeNormal();
                
            }
            /// <summary>
            /// End never unsubscribes, so it runs for every TrainScheduleFinished event from here
            /// on, and each run compares the last scheduled platform number with the last visited
            /// one.
            /// </summary>
            private void End(object[] args)
            {
                var train = (Train.Train) args[0];
                var scheduled = train.LastScheduled.Platform.StationNumber;
                var visited = train.LastVisited.Platform.StationNumber;
                if (scheduled != visited)
                {
                    Ctx.Deps.NotificationController.Clear();
                    // Step1 may already have given this string arguments, so its cache is cleared
                    // before new ones are set.
                    LsTutorialFailedBadPlatform.ClearCache();
                    // Arguments are visited then scheduled; for example, a train scheduled for
                    // platform 1 that stopped at 2 gives {2, 1}.
                    LsTutorialFailedBadPlatform.Arguments = new object[] {visited, scheduled};
                    Ctx.Deps.GameControllers.ModalDialog.Create()
                        .WithTitle(LsTutorialFailed)
                        .WithText(LsTutorialFailedBadPlatform)
                        .WithButton(LsTutorialRestart, Ctx.Deps.GameController.RestartLevel)
                        .Show();
                    return;
                }
                
                // On a match the level is reported complete with this script's Level and an
                // overlay is shown; the final notification can only be left by a click, which
                // calls ReturnBackToSave.
                Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelCompleted, Level);
                Ctx.Deps.OverlayController.ShowOverlay();
                Ctx.Deps.NotificationController.CreateCentralNotification()
                    .Text(LsTutorialCompleted)
                    .Status(LsTutorialCompletedFinish)
                    .CanBeDismissed(false)
                    .OnClickCallback(notification =>
                        {
                            GameController.ReturnBackToSave((GameController)Ctx.Deps.GameController);
                        });
                Ctx.Deps.AnalyticsController.SendTutorialStep(uuid, 7);
            }

            /// <summary>
            /// No LevelState is produced, and Load below restores nothing, so tutorial progress
            /// such as routingAllowed is not carried in a save.
            /// </summary>
            public override LevelState Save()
            {
                return null;
            }

            /* This gets called when a game is loaded. You need to do the same thing as in start, only later afte the save is loaded */
            public override void Load(LevelState state)
            {
            }
        }
    }
}
