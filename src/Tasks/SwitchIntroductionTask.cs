/*
 * Defines a one-subtask tutorial task that introduces switches and places the subtask's icon above
 * it. The task has no fields of its own, so its saved state carries only base-class data.
 */
using System;
using Game.Context;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class SwitchIntroductionTask : Task
    {
        [Serializable]
        public class SwitchIntroductionTaskState : SavedTaskState
        {
            private SwitchIntroductionTaskState() { }
            public SwitchIntroductionTaskState(Task item) : base(item) { }
            public override Task Load()
            {
                // The saved uuid keeps the loaded task's identity, and the description key is
                // fixed, so nothing else needs saving before LoadBase restores the base state.
                var item = new SwitchIntroductionTask(uuid);
                LoadBase(item);
                return item;
            }
        }
        
        private SwitchIntroductionTask(string uuid = null) : base(uuid)
        {
            var descriptionText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_switch_introduction");
            SetDescription(descriptionText);
        }

        public static SwitchIntroductionTask Create()
        {
            var task = new SwitchIntroductionTask();
            // The subtask takes no arguments, so it is built the same way every time Create runs.
            task.AddSubTask(new SwitchIntroductionSubtask());
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            
            return task;
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new SwitchIntroductionTaskState(this);
        }
    }
}
