/*
 * Defines a one-subtask tutorial task that introduces signals and places the subtask's icon above
 * it. The task has no fields of its own, so its saved state carries only base-class data.
 */
using System;
using Game.Context;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class SignalIntroductionTask : Task
    {
        [Serializable]
        public class SignalIntroductionTaskState : SavedTaskState
        {
            private SignalIntroductionTaskState() { }
            public SignalIntroductionTaskState(Task item) : base(item) { }
            public override Task Load()
            {
                // The saved uuid keeps the loaded task's identity, and the description key is
                // fixed, so nothing else needs saving before LoadBase restores the base state.
                var item = new SignalIntroductionTask(uuid);
                LoadBase(item);
                return item;
            }
        }
        
        private SignalIntroductionTask(string uuid = null) : base(uuid)
        {
            var descriptionText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_signal_introduction");
            SetDescription(descriptionText);
        }

        public static SignalIntroductionTask Create()
        {
            var task = new SignalIntroductionTask();
            // The subtask takes no arguments, so it is built the same way every time Create runs.
            task.AddSubTask(new SignalIntroductionSubtask());
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new SignalIntroductionTaskState(this);
        }
    }
}
