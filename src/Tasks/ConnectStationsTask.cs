/*
 * Builds a tutorial task to link two stations with track: open the build menu, pick the track item
 * with speed index 1, connect the two stations, and close the menu. The interlocking is rebuilt on
 * each TrackBuilt event and once on activation, and the goal is met when the interlocking reports
 * the two stations as connected. While active, the task also watches spawned trains and can fail
 * the goal based on semaphores. Both stations are saved by station reference so Load can pass them
 * back to the constructor.
 */
using System.Linq;
using Game.Building.Track;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;
using Random = UnityEngine.Random;
using UnityEngine.Events;

namespace Game.Tasks
{
    public class ConnectStationsTask : Task
    {
        private readonly Station fromStation;
        private readonly Station toStation;

        public static ConnectStationsTask Create(Station fromStation, Station toStation)
        {
            var task = new ConnectStationsTask(fromStation, toStation);
            task.AddSubTask(new OpenBuildMenuSubTask("connect_stations_woc",
                hasNarrationStart: true, hasNarrationRepeat: true, hasNarrationEnd: false));
            // Single throws unless exactly one track item has speed index 1.
            task.AddSubTask(new SelectBuildingItemSubTask(Ctx.Deps.BuildingItemRepository.GetItems<TrackItem>()
                .Single(trackItem => trackItem.TrackSpeedIdx == 1), "", hasNarrationStart: false,
                hasNarrationRepeat: false));
            task.AddSubTask(new ConnectStationsSubTask(fromStation, toStation));
            task.AddSubTask(new CloseBuildMenuSubTask("", false, false, false));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private ConnectStationsTask(Station fromStation, Station toStation, string? uuid = null) : base(uuid)
        {
            this.fromStation = fromStation;
            this.toStation = toStation;
            var taskText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_connect_stations");
            SetDescription(taskText);
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Checking right away means stations that are already connected when the task
            // activates meet the goal without waiting for a new track. Passing null is harmless
            // because the handler never reads args.
            OnTrackBuilt(null);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
        }

        /// <summary>
        /// Because this is async void, control returns to the event manager at the await, and the
        /// connection test runs only once the interlocking build has finished.
        /// </summary>
        private async void OnTrackBuilt(object[] args)
        {
            // The interlocking is rebuilt before the check so the track that was just built is
            // taken into account.
            await new InterlockingBuilder().Build();
            if (Ctx.Deps.GameControllers.Interlocking.AreStationsConnected(fromStation, toStation))
            {
                OnPrincipalGoalFulfilled();
            }
        }

        private void OnTrainSpawned(object[] args)
        {
            var occupiedTrack = ((Train.Train)args[0]).FirstScheduled.Station.Tracks.Values.FirstOrDefault(track => 
                    track.AllocationState == Node.State.Occupied);
            if (occupiedTrack == null)
            {
                return;
            }
            // The goal fails only when no semaphore at the track's connection ends has exactly two
            // connections, which includes having no semaphores at all. There is no fulfil branch
            // here; success comes only from the connection check.
            if (occupiedTrack.Connection.EndPoints
                .Where(endPoint => endPoint is Semaphore).All(endPoint => endPoint.Connections.Count != 2))
            {
                OnPrincipalGoalFailed();
            }
        }

        public override SavedTaskState GetSavedState()
        {
            return new ConnectStationsTaskState(this);
        }

        #region Serialization

        [System.Serializable]
        public class ConnectStationsTaskState : SavedTaskState
        {
            private SavedStationReference fromStation;
            private SavedStationReference toStation;

            private ConnectStationsTaskState()
            {
            }

            public ConnectStationsTaskState(ConnectStationsTask item) : base(item)
            {
                fromStation = new SavedStationReference(item.fromStation);
                toStation = new SavedStationReference(item.toStation);
            }

            public override Task Load()
            {
                // Both stations are resolved before the constructor runs, since the constructor
                // stores them.
                var task = new ConnectStationsTask(fromStation.Load(), toStation.Load(), uuid);
                LoadBase(task);
                return task;
            }
        }

        #endregion
    }
}
