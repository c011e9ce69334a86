/*
 * Defines a tutorial task that has the player open a station's detail view and then wait for a
 * given time. Create adds the two subtasks in that order and places the first subtask's icon
 * below. The task stores neither the station nor the wait time, so its saved state carries only
 * base-class data and Load rebuilds it from the uuid.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;

namespace Game.Tasks
{
    public class PrepareForNewContractTask : Task
    {
        [Serializable]
        public class PrepareForNewContractTaskState : SavedTaskState
        {
            private PrepareForNewContractTaskState() {}
            
            public PrepareForNewContractTaskState(Task item) : base(item) {}
            
            public override Task Load()
            {
                var task = new PrepareForNewContractTask(uuid);
                LoadBase(task);
                return task;
            }
        }
        
        private PrepareForNewContractTask(string uuid = null) : base(uuid)
        {
            var descriptionText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_prepare_for_new_contract_text");
            
            SetDescription(descriptionText);
        }

        public static PrepareForNewContractTask Create(Station acceptTo, TimeSpan timeToWaitFor)
        {
            PrepareForNewContractTask task = new PrepareForNewContractTask();
            task.AddSubTask(new OpenStationDetailSubTask(acceptTo));
            // The time span is passed to the wait subtask unchanged.
            task.AddSubTask(new WaitForTimeSubTask(timeToWaitFor));
            // Index 0 is the station-detail subtask because it was added first.
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Below);
            return task;
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new PrepareForNewContractTaskState(this);
        }
    }
}
