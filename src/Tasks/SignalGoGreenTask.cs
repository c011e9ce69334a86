/*
 * Defines a tutorial task that asks the player to set one signal to the allocated state. Create
 * adds a single state-change subtask with the "signal_go" narration and places its icon below.
 * When activated, the task runs the base activation and then releases every semaphore in the node
 * repository, so each one, the target included, starts out unallocated. The saved state,
 * SignalsIntroductionTaskState, stores the signal as a node-name reference.
 */
using System;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;
using Node = Game.Railroad.Node;
using static Game.Tasks.SubTasks.SubTask;

namespace Game.Tasks
{
    public class SignalGoGreenTask : Task
    {
        [Serializable]
        public class SignalsIntroductionTaskState : SavedTaskState
        {
            private SavedNodeReference semaphore;
            
            private SignalsIntroductionTaskState() { }
            public SignalsIntroductionTaskState(SignalGoGreenTask item) : base(item)
            {
                semaphore = new SavedNodeNameReference(item.semaphore);
            }
            public override Task Load()
            {
                // A direct cast, so a saved node that is not a Semaphore throws here instead of
                // yielding null.
                var item = new SignalGoGreenTask((Semaphore)semaphore.GetNode(), uuid);
                LoadBase(item);
                return item;
            }
        }
        
        private readonly Semaphore semaphore;
        
        private SignalGoGreenTask(Semaphore semaphore, string uuid = null) : base(uuid)
        {
            this.semaphore = semaphore;
            
            
            CachedLocalizedString descriptionText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_signal_go_text");
            SetDescription(descriptionText);
        }

        public static SignalGoGreenTask Create(Semaphore semaphore)
        {
            var task = new SignalGoGreenTask(semaphore);
            task.AddSubTask(new SignalChangeStateSubTask(semaphore, Node.State.Allocated, "signal_go"));
            task.SubTaskIconPosition(0, TaskIconPlacement.Below);

            return task;
        }

        public override SavedTaskState GetSavedState()
        {
            return new SignalsIntroductionTaskState(this);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // The signals are released after base.OnActivate, so a signal that was allocated
            // before this task ran must be allocated again by the player.
            foreach (var semaphore in Ctx.Deps.NodeRepository.GetSemaphores())
            {
                Ctx.Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(semaphore);
            }
        }
    }
}
