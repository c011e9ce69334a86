/*
 * Builds a tutorial task in which the player accepts a train coming from a given station. The
 * steps are to click the train circle there, with opening narration, and then select a platform
 * with all narration off. The private constructor sets the description and subscribes to
 * TrainSpawned, so the listener is attached both for tasks made by Create and for tasks rebuilt
 * from a save, active or not. OnDestroy removes the listener. Each spawned train is judged by how
 * the occupied track at its first scheduled station is connected.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;
using UnityEngine.Events;

namespace Game.Tasks
{
    public class AcceptTrainWocTask : Task
    {
        public static AcceptTrainWocTask Create(Station fromStation)
        {
            var task = new AcceptTrainWocTask();
            task.AddSubTask(new ClickTrainCircleSubTask(fromStation, "accept_train_woc",
                hasNarrationStart: true, hasNarrationRepeat: false, hasNarrationEnd: false));
            // The empty narration key goes with every narration flag set to false.
            task.AddSubTask(new SelectPlatformSubTask(fromStation, "",
                hasNarrationStart: false, hasNarrationRepeat: false, hasNarrationEnd: false, true));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private AcceptTrainWocTask(string? uuid = null) : base(uuid)
        {
            var taskText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_accept_train_woc");
            SetDescription(taskText);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
        }

        private void OnTrainSpawned(object[] args)
        {
            // Finds the first occupied track at the train's first scheduled station. If none of
            // the semaphores at the ends of its connection has exactly two connections, the step
            // fails. If no track is occupied, nothing is decided.
            var occupiedTrack = ((Train.Train)args[0]).FirstScheduled.Station.Tracks.Values.FirstOrDefault(track => 
                        track.AllocationState == Node.State.Occupied);
            if (occupiedTrack == null)
            {
                return;
            }
            // Example: take endpoints that are one semaphore with 3 connections plus a
            // non-semaphore node. The only semaphore fails the Count == 2 test, so the goal fails.
            // If any one semaphore has exactly 2 connections, the goal is fulfilled instead. With
            // no semaphore endpoints at all, All returns true on the empty set and the goal fails.
            if (occupiedTrack.Connection.EndPoints
                    .Where(endPoint => endPoint is Semaphore).All(endPoint => endPoint.Connections.Count != 2))
            {
                OnPrincipalGoalFailed();
                return;
            }
            OnPrincipalGoalFulfilled();
        }

        public override SavedTaskState GetSavedState()
        {
            return new AcceptTrainWocTaskState(this);
        }
        
        #region Serialization

        [Serializable]
        public class AcceptTrainWocTaskState : SavedTaskState
        {
            private AcceptTrainWocTaskState()
            {
            }

            public AcceptTrainWocTaskState(AcceptTrainWocTask item) : base(item)
            {
            }

            public override Task Load()
            {
                var task = new AcceptTrainWocTask(uuid);
                LoadBase(task);
                return task;
            }
        }

        #endregion
    }
}
