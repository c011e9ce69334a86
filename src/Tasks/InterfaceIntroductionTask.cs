/*
 * Builds the interface introduction task from two camera subtasks, a move followed by a zoom, with
 * a localized description set in the private constructor. It overrides no activation or destroy
 * hook and subscribes to nothing. The saved state therefore carries only base data, and Load
 * recreates the task by uuid before LoadBase restores the rest.
 */
using Game.Context;
using Game.Tasks.SubTasks;
using Utils;
using UnityEngine.Events;

namespace Game.Tasks
{
    public class InterfaceIntroductionTask : Task
    {
        public static InterfaceIntroductionTask Create()
        {
            var task = new InterfaceIntroductionTask();
            task.AddSubTask(new CameraMoveSubTask());
            task.AddSubTask(new CameraZoomSubTask());
            return task;
        }

        private InterfaceIntroductionTask(string? uuid = null) : base(uuid)
        {
            var text = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_interface_introduction_text");
            SetDescription(text);
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new InterfaceIntroductionTaskState(this);
        }
        
        #region Serialization
        [System.Serializable]
        public class InterfaceIntroductionTaskState : SavedTaskState
        {
            private InterfaceIntroductionTaskState() { }
            public InterfaceIntroductionTaskState(Task item) : base(item) { }

            public override Task Load()
            {
                var task = new InterfaceIntroductionTask(uuid);
                LoadBase(task);
                return task;
            }
        }
        #endregion
    }
}
