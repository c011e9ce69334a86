/*
 * Defines a tutorial task in which the player practises routing on their own with one switch and
 * two signals. Create hands all three to a single subtask and places that subtask's icon above.
 * The task itself keeps no reference to them, so its saved state holds only base-class data and
 * Load rebuilds it from the uuid.
 */
using System;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class PracticeRouteIndependentlyTask : Task
    {
        [Serializable]
        public class PracticeRouteIndependentlyTaskState : SavedTaskState
        {
            private PracticeRouteIndependentlyTaskState() { }
            public PracticeRouteIndependentlyTaskState(Task item) : base(item) { }
            public override Task Load()
            {
                var item = new PracticeRouteIndependentlyTask(uuid);
                LoadBase(item);
                return item;
            }
        }
        
        private PracticeRouteIndependentlyTask(string uuid = null) : base(uuid)
        {
            var descriptionText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_practice_routing_independently");
            SetDescription(descriptionText);
        }

        public static PracticeRouteIndependentlyTask Create(Switch bubnySwitch, Semaphore bubnySignal, Semaphore docksSignal)
        {
            var task = new PracticeRouteIndependentlyTask();
            // The argument order differs from Create's: the two signals come first and the switch
            // comes last.
            task.AddSubTask(new PracticeRoutingIndependentlySubtask(bubnySignal, docksSignal, bubnySwitch));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new PracticeRouteIndependentlyTaskState(this);
        }
    }
}
