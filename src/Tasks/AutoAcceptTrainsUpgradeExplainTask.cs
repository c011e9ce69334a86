/*
 * Builds a three-step tutorial task about automatic train acceptance: open the given station's
 * panel, notice the auto-accept checkbox, then enable it on the station. Create adds the subtasks
 * in that order and puts the first step's icon above. The task itself subscribes to no events and
 * overrides no activation or destroy hook. The private constructor only sets the localized
 * description, which lets the saved state rebuild the task through LoadBase.
 */
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;
using UnityEngine.Events;

namespace Game.Tasks
{
    public class AutoAcceptTrainsUpgradeExplainTask : Task
    {
        public static AutoAcceptTrainsUpgradeExplainTask Create(Station station)
        {
            var task = new AutoAcceptTrainsUpgradeExplainTask();
            // The station is passed only to the first subtask and the task keeps no reference to
            // it, so the saved state stores nothing beyond the base data.
            task.AddSubTask(new OpenStationPanelSubtask(station));
            task.AddSubTask(new NoticeAutoAcceptTrainsCheckboxSubtask());
            task.AddSubTask(new EnableAutoAcceptTrainsOnStationSubtask());
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private AutoAcceptTrainsUpgradeExplainTask(string? uuid = null) : base(uuid)
        {
            var text = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_Auto_Accept_Trains_Upgrade_Explain");
            SetDescription(text);
        }


        public override SavedTaskState GetSavedState()
        {
            return new AutoAcceptTrainsUpgradeExplainTaskState(this);
        }

        #region Serialization

        [System.Serializable]
        public class AutoAcceptTrainsUpgradeExplainTaskState : SavedTaskState
        {
            private AutoAcceptTrainsUpgradeExplainTaskState()
            {
            }

            public AutoAcceptTrainsUpgradeExplainTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var task = new AutoAcceptTrainsUpgradeExplainTask(uuid);
                LoadBase(task);
                return task;
            }
        }

        #endregion
    }
}
