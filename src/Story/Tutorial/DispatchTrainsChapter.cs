/*
 * Sets up recurring commuter and freight contracts on activation, then reacts to game events with
 * one-shot tutorial narrations and three tasks: a timetable check, a dispatch-on-time task once
 * that check is fulfilled, and a track-building task. Building is blocked from registration until
 * the build task exists. The build task starts in two stages: InitBuildTrackTaskIfPossible starts
 * the construction narration, and NarrationStopped adds the task when that narration ends.
 * AfterActivationOrLoadAsActive subscribes every handler and OnDestroy removes the same set and
 * clears the build and routing constraints. The one-shot flags, startTime and references to the
 * waiting train and pending narration go into DispatchTrainChapterState so that a reloaded chapter
 * does not replay narrations.
 */
using System;
using System.Linq;
using Game.Achievements;
using Game.Board;
using Game.Board.Build;
using Game.Contract;
using Game.Context;
using Game.Hud.Modals;
using Game.Level;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks;
using Game.Time;
using Game.Train;
using UnityEngine;
using Utils;
using Switch = Game.Railroad.Switch;

namespace Game.Story.Tutorial
{
    public class DispatchTrainsChapter : Chapter
    {
        /// <summary>
        /// Unconditionally true, so activation of this chapter depends on no game state.
        /// </summary>
        public override bool ShouldActivate => true;

        /// <summary>
        /// Cells (44,33) and (44,35) are the ends of the build task and must both be free before it
        /// starts. They are resolved in the field initializers, so the chapter created in Load
        /// resolves them again.
        /// </summary>
        private readonly GridCell buildStartCell = Ctx.Deps.GameGrid.GetGridCell(44, 33);
        private readonly GridCell buildEndCell = Ctx.Deps.GameGrid.GetGridCell(44, 35);
        /// <summary>
        /// Handle of the playing construction_start narration. While it is non-null,
        /// InitBuildTrackTaskIfPossible returns early, and NarrationStopped matches it by reference
        /// to create the build task.
        /// </summary>
        private Narration buildingIntroNarration;
        private bool buildTaskCreated = false;
        private bool firstStartNarrationPlayed = false;
        private bool firstEndNarrationPlayed = false;
        /// <summary>
        /// Computed by AddAcceptedContracts as the first commuter departure. TrainScheduleFinished
        /// ignores trains that finish before it, and the on-time task is created with it.
        /// </summary>
        private TimeSpan startTime;
        private bool trainEnterReminderWasPlayed;
        /// <summary>
        /// Last train reported by TrainWaiting. OnFixedUpdateCall watches it for the accept hint.
        /// </summary>
        private Train.Train waitingTrain;
        private bool trainAcceptHintWasPlayed;
        private bool shortcutNoteWasPlayed;
        private bool rightClickTrainNarrationPlayed;

        public override void OnRegister()
        {
            // Checked only at registration, so a chapter whose flag is already true installs no
            // build block.
            if (!buildTaskCreated)
            {
                // Building constraint disallow to build anything before the task is created
                Ctx.Deps.GameGrid.BuildingConstraint = (build, cell) => false;
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // When this narration stops, NarrationStopped adds the CheckTimetableTask, which in
            // turn leads to the on-time task.
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("dispatch_trains").Immediately());
            AddAcceptedContracts();
        }

        public override void OnFixedUpdateCall()
        {
            base.OnFixedUpdateCall();

            // The hint plays at most once per waiting train. TrainWaiting sets a new train and
            // clears the flag.
            if (waitingTrain == null || trainAcceptHintWasPlayed)
            {
                return;
            }

            // Fires from 50 seconds before the waiting train's first scheduled time while that
            // train is in the repository, not on board and not disposed. Example: if it is
            // scheduled for 08:03:00, the hint is due from 08:02:10.
            if (Ctx.Deps.GameControllers.TimeController.CurrentTime >= waitingTrain.FirstScheduled.From.Subtract(TimeSpan.FromSeconds(50)) && Ctx.Deps.TrainRepository.Trains.Any(train => !train.OnBoard && !train.Disposed && train == waitingTrain))
            {
                // Set before PlayIfSilence, so if other narration blocks the hint, it is not
                // retried for this train.
                trainAcceptHintWasPlayed = true;
                Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("train_accept_hint").Immediately());
            }
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            Ctx.Deps.MusicController.ClearIntensityOverride();
            // Three events feed the same check, so building is retried whenever a train spawns, a
            // train passes a point or a node is right-clicked. InitBuildTrackTaskIfPossible
            // removes these three subscriptions once it starts the intro. TrainPassedPoint also
            // has a second handler below.
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainSpawned, InitBuildTrackTaskIfPossible);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainPassedPoint, InitBuildTrackTaskIfPossible);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeRightClicked, InitBuildTrackTaskIfPossible);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, TrainScheduleFinished);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainStoppedAtSemaphore, TrainStoppedAtSemaphore);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, NodeClicked);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainPassedPoint, OnTrainPassedPoint);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainDirectionChanged, OnTrainDirectionChanged);
            // Plain C# events use +=; each one must be removed with -= in OnDestroy.
            Ctx.Deps.EventManager.NarrationStopped += NarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;
            Ctx.Deps.EventManager.TrainWaiting += TrainWaiting;
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
        }

        /// <summary>
        /// OnNarrationStarted sets the flag only when the note really starts. If PlayIfSilence
        /// skips it, the next direction change tries again.
        /// </summary>
        private void OnTrainDirectionChanged(object[] args)
        {
            // This can be called repeatedly when holding the right mouse button with train focused. Therefore add narration only once.
            if (rightClickTrainNarrationPlayed)
            {
                return;
            }
            
            Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("train_reverse_right_click_note").Immediately());
        }

        private void OnTaskFulfilled(Task task)
        {
            if (task is CheckTimetableTask)
            {
                // Created with 4 and startTime only after the timetable check is fulfilled, and
                // kept in the inherited lastTask field.
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(DispatchTrainsOnTimeTask.Create(4, startTime));
            }
            else if (task is Tasks.BuildTrackTask)
            {
                Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryTrackBuilder);
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainSpawned, InitBuildTrackTaskIfPossible);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, InitBuildTrackTaskIfPossible);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeRightClicked, InitBuildTrackTaskIfPossible);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished, TrainScheduleFinished);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainStoppedAtSemaphore, TrainStoppedAtSemaphore);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, NodeClicked);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, OnTrainPassedPoint);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainDirectionChanged, OnTrainDirectionChanged);
            Ctx.Deps.EventManager.NarrationStopped -= NarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
            Ctx.Deps.EventManager.TrainWaiting -= TrainWaiting;
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
            // Clears the build block from OnRegister and the routing rule from
            // InitBuildTrackTaskIfPossible, so neither outlives the chapter.
            Ctx.Deps.GameGrid.BuildingConstraint = null;

            Ctx.Deps.GameControllers.ManualRoutingController.RoutingConstraint = null;
        }

        private void OnNarrationStarted(Narration narration)
        {
            // Matching is by voiceover key, so the flag is set no matter which handler queued the
            // note.
            if (narration.Voiceover.Equals("train_reverse_right_click_note"))
            {
                rightClickTrainNarrationPlayed = true;
            }
        }

        private void TrainScheduleFinished(object[] args)
        {
            Train.Train train = (Train.Train)args[0];
            // Trains that finish before startTime get no narration either way.
            if (Ctx.Deps.GameControllers.TimeController.CurrentTime >= startTime)
            {
                if (train.AllVisitsOnTime)
                {
                    // The success line plays only for the first on-time train. The delay line
                    // plays for every late train.
                    if (!firstEndNarrationPlayed)
                    {
                        firstEndNarrationPlayed = true;
                        Ctx.Deps.NarrationController.Play(new NarrationDefinition("train_on_time_end").Immediately());
                    }
                }
                else
                {
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("train_on_time_delay").Immediately());
                }
            }
        }

        private void TrainWaiting(Train.Train train)
        {
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
            // The reminder needs the start narration to have already played. The check runs before
            // that narration sets its flag, so commuter 102's first wait triggers only the start
            // narration, and a later wait triggers the reminder once.
            if (!trainEnterReminderWasPlayed && firstStartNarrationPlayed)
            {
                trainEnterReminderWasPlayed = true;
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("train_enter_reminder").Immediately());
            }

            waitingTrain = train;
            trainAcceptHintWasPlayed = false;

            // Contract 102 is the first commuter contract from AddAcceptedContracts (101 + index,
            // with index 1).
            if (!firstStartNarrationPlayed && train.TrainType == TrainType.COMMUTER && train.Contract.ContractNumber == 102)
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("train_on_time_start").Immediately());
                firstStartNarrationPlayed = true;
            }
        }

        /// <summary>
        /// Serializable snapshot of the chapter. Load copies the flags back through an object
        /// initializer and resolves the saved train and narration references only when they were
        /// present.
        /// </summary>
        [Serializable]
        public class DispatchTrainChapterState : SavedChapterState
        {
            private readonly bool buildTaskCreated;
            private readonly Narration.SavedNarrationReference buildingIntroNarration;
            /// <summary>
            /// Holds the chapter's firstStartNarrationPlayed under a different name.
            /// </summary>
            private readonly bool firstNarrationPlayed;
            private readonly bool firstEndNarrationPlayed;
            private readonly TimeSpan startTime;
            private readonly bool trainEnterReminderWasPlayed;
            private readonly Train.Train.SavedTrainReference waitingTrain;
            private readonly bool trainAcceptHintWasPlayed;
            private readonly bool shortcutNoteWasPlayed;
            private readonly bool rightClickTrainNarrationPlayed;

            // Used for serialization
            // ReSharper disable once UnusedMember.Local
            private DispatchTrainChapterState()
            {
            }

            public DispatchTrainChapterState(DispatchTrainsChapter item) : base(item)
            {
                buildTaskCreated = item.buildTaskCreated;
                firstNarrationPlayed = item.firstStartNarrationPlayed;
                firstEndNarrationPlayed = item.firstEndNarrationPlayed;
                startTime = item.startTime;
                trainEnterReminderWasPlayed = item.trainEnterReminderWasPlayed;
                trainAcceptHintWasPlayed = item.trainAcceptHintWasPlayed;
                shortcutNoteWasPlayed = item.shortcutNoteWasPlayed;
                rightClickTrainNarrationPlayed = item.rightClickTrainNarrationPlayed;
                // A null train or narration stays null in the state, which tells Load to leave the
                // chapter field null.
                if (item.waitingTrain != null)
                {
                    waitingTrain = new Train.Train.SavedTrainReference(item.waitingTrain);
                }
                if (item.buildingIntroNarration != null)
                {
                    buildingIntroNarration = new Narration.SavedNarrationReference(item.buildingIntroNarration);
                }
            }

            public override Chapter Load()
            {
                DispatchTrainsChapter chapter = new()
                {
                    buildTaskCreated = buildTaskCreated, firstStartNarrationPlayed = firstNarrationPlayed,
                    firstEndNarrationPlayed = firstEndNarrationPlayed, startTime = startTime,
                    trainEnterReminderWasPlayed = trainEnterReminderWasPlayed,
                    trainAcceptHintWasPlayed = trainAcceptHintWasPlayed,
                    shortcutNoteWasPlayed = shortcutNoteWasPlayed,
                    rightClickTrainNarrationPlayed = rightClickTrainNarrationPlayed
                };
                // The base state is restored after the initializer and before the references are
                // resolved.
                LoadBase(chapter);
                if (waitingTrain != null)
                {
                    chapter.waitingTrain = waitingTrain.Load();
                }
                if (buildingIntroNarration != null)
                {
                    chapter.buildingIntroNarration = buildingIntroNarration.Load();
                }

                return chapter;
            }
        }

        /// <summary>
        /// Tries to start the build stage. It requires no intro in progress, no task yet, freight
        /// 2021 on board and both build cells free; each failing check leaves it for the next
        /// subscribed event.
        /// </summary>
        private void InitBuildTrackTaskIfPossible(object[] arg0)
        {
            if (buildingIntroNarration != null)
            {
                return;
            }

            if (buildTaskCreated)
            {
                return;
            }

            // Wait until the train enters the scene
            if (!Ctx.Deps.TrainRepository.GetTrainByTypeAndNumber(TrainType.FREIGHT, 2021).OnBoard)
            {
                return;
            }

            // Deallocate any semaphore next to the Dejvice station
            Ctx.Deps.GameControllers.ManualRoutingController.DeallocateAllocatedManualSemaphores(
                Ctx.Deps.NodeRepository.GetSemaphores().Where(semaphore =>
                    semaphore.GetNeighbours().OfType<Track>().Any(t => t.Station?.Name == "Dejvice")));

            // If both cells are free, start the task
            if (buildStartCell.GetBoardTracks().Any(t => t.Track.AllocationState != Track.State.Free))
            {
                // Any non-free track on either cell stops this attempt. The semaphore release
                // above has already run and repeats on every retry.
                return;
            }
            
            if (buildEndCell.GetBoardTracks().Any(t => t.Track.AllocationState != Track.State.Free))
            {
                return;
            }

            // The time speed constraint of 1 is applied for this narration. The returned handle
            // both blocks re-entry and identifies the narration in NarrationStopped.
            buildingIntroNarration = Ctx.Deps.NarrationController
                .Play(new NarrationDefinition("construction_start").Immediately().WithTimeSpeedConstraint(1));
            // Freight train should be routed through the construction site
            Ctx.Deps.GameControllers.ManualRoutingController.RoutingConstraint =
                semaphore => !(semaphore.GetNeighbours().OfType<Track>().Any(t => t.Station?.Name == "Dejvice"));
            
            // The retry triggers are no longer needed once the intro plays. Until the task exists,
            // the non-null handle is what blocks re-entry.
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainSpawned, InitBuildTrackTaskIfPossible);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, InitBuildTrackTaskIfPossible);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeRightClicked, InitBuildTrackTaskIfPossible);
        }

        private void OnTrainPassedPoint(object[] args)
        {
            // Move freight train to the dedicate schedule (using shortcut) to further reduce delays for passengers
            if (shortcutNoteWasPlayed)
            {
                return;
            }

            Train.Train train = (Train.Train)args[0];
            // args[1] is compared by reference with the node looked up under this name.
            Node p71 = Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:45:34");
            // Plays once, for the first freight train that passes this switch after the build task
            // exists.
            if (buildTaskCreated && train.TrainType == TrainType.FREIGHT && args[1] == p71)
            {
                shortcutNoteWasPlayed = true;
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("short_route_note").Immediately());
            }
        }
        
        private void NarrationStopped(Narration narration)
        {
            // The three voiceover checks are independent. Only the construction intro goes past
            // the return below.
            if (narration.Voiceover == "stretch1")
            {
                Ctx.Deps.MusicController.IncreaseIntensity();
            }

            if (narration.Voiceover == "dispatch_trains")
            {
                Station station = Ctx.Deps.StationRepository.GetStationByName("Dejvice");
                Ctx.Deps.GameControllers.TasksController.AddTask(CheckTimetableTask.Create(station));
            }

            if (narration != buildingIntroNarration)
            {
                return;
            }

            // The handle is cleared and buildTaskCreated is set, so both guards in
            // InitBuildTrackTaskIfPossible block any further start.
            buildingIntroNarration = null;
            Ctx.Deps.GameControllers.TasksController.AddTask(Tasks.BuildTrackTask.Create(buildStartCell, buildEndCell));
            buildTaskCreated = true;
        }

        private void TrainStoppedAtSemaphore(object[] arg0)
        {
            Semaphore semaphore = (Semaphore)arg0[1];
            // Only stops at semaphores with a single connection trigger the reminder.
            if (semaphore.Connections.Count > 1)
            {
                return;
            }
            
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
            Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("reverse_reminder"));
        }

        private void NodeClicked(object[] arg0)
        {
            object node = arg0[0];
            if (node is Switch)
            {
                // Clicks on a switch trigger the note only when the event's state argument is
                // Allocated.
                if (arg0[1] is Node.State && (Node.State)arg0[1] == Node.State.Allocated)
                {
                    Ctx.Deps.GameControllers.TimeController.TimeNormal();
                    Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("switch_locked_note"));
                }
            }
            else if (node is Semaphore semaphore)
            {
                if (semaphore.Type == Semaphore.SemaphoreType.Manual)
                {
                    if (arg0[1] is Node.State && (Node.State)arg0[1] == Node.State.Allocated)
                    {
                        Ctx.Deps.GameControllers.TimeController.TimeNormal();
                        Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("signal_stop_reminder"));
                    }
                    else if (!semaphore.IsActing)
                    {
                        Ctx.Deps.GameControllers.TimeController.TimeNormal();
                        Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("signal_not_clickable_note"));
                    }
                }
            }
        }

        public override void OnSkip()
        {
            // Skipping still creates the contracts and sets startTime.
            base.OnSkip();
            AddAcceptedContracts();
        }

        private void AddAcceptedContracts()
        {
            // Rounded up with CeilToNextMinute using a 3-minute argument. Every departure below is
            // offset from this value.
            startTime = TimeController.CeilToNextMinute(Ctx.Deps.GameControllers.TimeController.CurrentTime, TimeSpan.FromMinutes(3));
            for (int i = 0; i < 3; i++)
            {
                // For i = 0, 1, 2, index is 1 to 3. Commuters are named Com1020, Com1030 and
                // Com1040 and depart at startTime +0, +20 and +40 minutes. Freight trains Fr1020
                // to Fr1040 leave 12 minutes after each commuter, under contracts 202 to 204
                // against commuter contracts 102 to 104.
                TimeSpan offset = TimeSpan.FromMinutes(i * 20);
                int index = i + 1;
                Train.Train comTrain = TrainLibray.DejviceBubnyDejvice($"Com10{index + 1}0", startTime + offset);
                Train.Train froTrain = TrainLibray.DejviceToPort($"Fr10{index + 1}0", startTime + TimeSpan.FromMinutes(10) + offset + TimeSpan.FromMinutes(2));
                
                Ctx.Deps.GameControllers.ContractController.CreateAcceptedContractFromSchedule(comTrain, TrainType.COMMUTER, ReuseMode.ARRIVE_EXIT, 101 + index, true, TimeSpan.FromHours(1), 3, null, 4000, 400, 100, primaryResearchPoints: 1, secondaryResearchPoints: 0, type: ContractType.Recurrent);
                Ctx.Deps.GameControllers.ContractController.CreateAcceptedContractFromSchedule(froTrain, TrainType.FREIGHT, ReuseMode.ARRIVE_EXIT, 201 + index, true, TimeSpan.FromHours(1), 3, null, 2000, 100, 1000, primaryResearchPoints: 1, secondaryResearchPoints: 0, type: ContractType.Recurrent);
            }
        }

        public override SavedChapterState GetSavedState()
        {
            return new DispatchTrainChapterState(this);
        }
    }
}
