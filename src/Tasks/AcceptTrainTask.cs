/*
 * Builds a tutorial task asking the player to accept a train at its first scheduled platform:
 * click the train circle at that station, then select the platform. The public constructor fills
 * the description with the station name and platform number and adds both subtasks. The private
 * constructor is used only by the saved state's Load, which leaves the rest to LoadBase. The goal
 * is met on the first TrainSpawned event that carries a non-null train, and that event is only
 * listened to while the task is active.
 */
using System;
using Game.Context;
using Game.Tasks.SubTasks;
using Game.Train;
using UnityEngine.Events;
using Utils;

namespace Game.Tasks
{
    public class AcceptTrainTask : Task
    {
        public AcceptTrainTask(Train.Train train) : base(null)
        {
            var taskText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_accept_train_text");
            // Only the first scheduled stop is used; the rest of the train's schedule has no
            // effect on the text or the subtasks.
            var platform = train.FirstScheduled.Platform;
            var argsDict = new object[]
            {
                platform.Station.Name,
                platform.StationNumber
            };
            SetDescription(taskText, argsDict);
            var clickCircleTask =
                new ClickTrainCircleSubTask(platform.Station, "click_train_circle");
            var acceptTrainTask = new SelectPlatformSubTask(platform.Station, "select_platform");
            AddSubTask(clickCircleTask);
            AddSubTask(acceptTrainTask);

            // Index 1 is the second subtask added, SelectPlatformSubTask, so its icon is placed
            // below.
            SubTaskIconPosition(1, SubTask.TaskIconPlacement.Below);
        }

        private AcceptTrainTask(string? uuid = null) : base(uuid)
        {
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
        }

        private void OnTrainSpawned(object[] args)
        {
            // The spawned train is not compared with the train given to the constructor, so any
            // non-null train meets the goal.
            if ((Train.Train)args[0] == null)
            {
                return;
            }
            OnPrincipalGoalFulfilled();
        }

        public override SavedTaskState GetSavedState()
        {
            return new AcceptTrainTaskState(this);
        }
        #region Serialization

        [Serializable]
        public class AcceptTrainTaskState : SavedTaskState
        {
            private AcceptTrainTaskState()
            {
            }

            public AcceptTrainTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var task = new AcceptTrainTask(uuid);
                LoadBase(task);
                return task;
            }
        }

        #endregion
    }
}
