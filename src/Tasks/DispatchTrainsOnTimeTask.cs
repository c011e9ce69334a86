/*
 * Builds a tutorial task with one subtask per train that must be dispatched on time. Each subtask
 * is given its 1-based position, the total count and the shared start time. The description takes
 * the total as its format argument. The task listens to no events, so its state is only the base
 * data restored by LoadBase.
 */
using System;
using Game.Context;
using Game.Tasks.SubTasks;
using Utils;
using UnityEngine.Events;

namespace Game.Tasks
{
    public class DispatchTrainsOnTimeTask : Task
    {
        public static DispatchTrainsOnTimeTask Create(int totalCount, TimeSpan startTime)
        {
            var task = new DispatchTrainsOnTimeTask();

            var taskText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_dispatch_trains_on_time");
            task.SetDescription(taskText, totalCount);

            // With totalCount 3 this adds subtasks numbered 1, 2 and 3, each given 3 as the total.
            // With 0 or less, no subtask is added.
            for (var i = 0; i < totalCount; i++)
            {
                task.AddSubTask(i + 1 == totalCount
                    ? new DispatchTrainOnTimeSubTask(i + 1, totalCount, startTime, null, false)
                    : new DispatchTrainOnTimeSubTask(i + 1, totalCount, startTime, null, false));
            }

            return task;
        }

        private DispatchTrainsOnTimeTask(string? uuid = null) : base(uuid)
        {
        }

        public override SavedTaskState GetSavedState()
        {
            return new DispatchTrainsOnTimeTaskState(this);
        }

        #region Serialization

        [Serializable]
        public class DispatchTrainsOnTimeTaskState : SavedTaskState
        {
            private DispatchTrainsOnTimeTaskState()
            {
            }

            public DispatchTrainsOnTimeTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var task = new DispatchTrainsOnTimeTask(uuid);
                LoadBase(task);
                return task;
            }
        }

        #endregion
    }
}
