/*
 * Defines a tutorial task that asks the player to return one signal to the free state. Create adds
 * a single state-change subtask with the "signal_stop" narration and places its icon below, unless
 * the caller chooses another placement. The signal is saved as a node-name reference and, on load,
 * restored with a cast to Semaphore before LoadBase restores the base state.
 */
using System;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class SignalGoRedTask : Task
    {
        [Serializable]
        public class SignalGoRedTaskState : SavedTaskState
        {
            private SavedNodeReference semaphore;

            private SignalGoRedTaskState() { }
            public SignalGoRedTaskState(SignalGoRedTask item) : base(item)
            {
                semaphore = new SavedNodeNameReference(item.semaphore);
            }
            public override Task Load()
            {
                // A direct cast, so a restored node that is not a Semaphore throws instead of
                // giving null.
                var item = new SignalGoRedTask((Semaphore)semaphore.GetNode(), uuid);
                LoadBase(item);
                return item;
            }
        }
        
        private Semaphore semaphore;
        
        private SignalGoRedTask(Semaphore semaphore, string uuid = null) : base(uuid)
        {
            this.semaphore = semaphore;
            
            var descriptionText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_signal_stop_text");
            SetDescription(descriptionText);
        }

        public static SignalGoRedTask Create(Semaphore semaphore, SubTask.TaskIconPlacement taskIconPlacement = SubTask.TaskIconPlacement.Below)
        {
            var task = new SignalGoRedTask(semaphore);
            // Free is the target state, the reverse of the Allocated state that SignalGoGreenTask
            // asks for.
            task.AddSubTask(new SignalChangeStateSubTask(semaphore, Node.State.Free, "signal_stop"));
            task.SubTaskIconPosition(0, taskIconPlacement);
            
            return task;
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new SignalGoRedTaskState(this);
        }
    }
}
