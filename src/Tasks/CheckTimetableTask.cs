/*
 * Builds a two-step tutorial task: open the given station's detail view, then check its timetable.
 * Create adds the subtasks in that order and puts the first step's icon above. The task listens to
 * no events and keeps no station reference. Its saved state therefore holds only base data, and
 * Load rebuilds it through the private constructor, which sets the localized description, followed
 * by LoadBase.
 */
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;
using UnityEngine.Events;

namespace Game.Tasks
{
    public class CheckTimetableTask : Task
    {
        public static CheckTimetableTask Create(Station station)
        {
            var task = new CheckTimetableTask();
            task.AddSubTask(new OpenStationDetailSubTask(station));
            task.AddSubTask(new CheckTimetableSubtask(station));

            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private CheckTimetableTask(string? uuid = null) : base(uuid)
        {
            var text = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_check_timetable_text");
            SetDescription(text);
        }

        public override SavedTaskState GetSavedState()
        {
            return new CheckTimetableTaskState(this);
        }

        #region Serialization

        [System.Serializable]
        public class CheckTimetableTaskState : SavedTaskState
        {
            private CheckTimetableTaskState()
            {
            }

            public CheckTimetableTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var task = new CheckTimetableTask(uuid);
                LoadBase(task);
                return task;
            }
        }

        #endregion
    }
}
