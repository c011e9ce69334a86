/*
 * Defines a tutorial task that walks the player through setting two switches and then allocating a
 * signal, with the subtasks added in that order. The same string is both the description key and
 * the uuid handed to the base class. A loaded task therefore rebuilds its description from its
 * saved uuid.
 */
using System;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;
using static Game.Tasks.SubTasks.SignalChangeStateSubTask;
using static Game.Tasks.SubTasks.SubTask;

namespace Game.Tasks
{
    public class LearnRoutingTask : Task
    {
        [Serializable]
        public class LearnRoutingTaskState : SavedTaskState
        {
            private LearnRoutingTaskState() { }
            public LearnRoutingTaskState(Task item) : base(item) { }
            public override Task Load()
            {
                var item = new LearnRoutingTask(uuid);
                LoadBase(item);
                return item;
            }
        }
        
        private LearnRoutingTask(string uuid = null) : base(uuid)
        {
            var descriptionText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, uuid);
            SetDescription(descriptionText);
        }

        public static LearnRoutingTask Create(Switch devijceSwitch, Switch bubnySwitch, Railroad.Semaphore signal, string switchNarration, string signalNarration, string localizationString = "task_learn_routing1", TaskIconPlacement taskIconPlacement = TaskIconPlacement.Above)
        {
            LearnRoutingTask task1 = new LearnRoutingTask(localizationString);
            // Both switch subtasks ask for connection 0 to be joined to connection 2. The final
            // flag is true only when the key is the default "task_learn_routing1", while the
            // second switch always passes false.
            task1.AddSubTask(new SetSwitchSubTask(devijceSwitch, devijceSwitch.Connections[0], devijceSwitch.Connections[2], switchNarration, localizationString.Equals("task_learn_routing1")));
            task1.AddSubTask(new SetSwitchSubTask(bubnySwitch, bubnySwitch.Connections[0], bubnySwitch.Connections[2], switchNarration, false));
            task1.AddSubTask(new SignalChangeStateSubTask(signal, Node.State.Allocated, signalNarration));
            // The icon placement applies only to the first subtask, the first switch.
            task1.SubTaskIconPosition(0, taskIconPlacement);
                       
            return task1;
        }
        public override SavedTaskState GetSavedState()
        {
            return new LearnRoutingTaskState(this);
        }
    }
}
