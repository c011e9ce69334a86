/*
 * Defines a one-subtask tutorial task that asks the player to play the Wakefield map. The task has
 * no fields of its own, so its saved state carries only base-class data.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;

namespace Game.Tasks
{
    public class PlayWakefieldMapTask : Task
    {
        [Serializable]
        public class PlayWakefieldMapTaskState : SavedTaskState
        {
            private PlayWakefieldMapTaskState() { }
            public PlayWakefieldMapTaskState(Task item) : base(item) { }
            public override Task Load()
            {
                // The saved uuid goes through the constructor so the rebuilt task keeps its
                // identity, and LoadBase then restores the rest of the base state; the description
                // key is fixed, so it needs no saving.
                var item = new PlayWakefieldMapTask(uuid);
                LoadBase(item);
                return item;
            }
        }
        
        private PlayWakefieldMapTask(string uuid = null) : base(uuid)
        {
            var descriptionText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_play_wakefield_map");
            SetDescription(descriptionText);
        }

        public static PlayWakefieldMapTask Create()
        {
            var task = new PlayWakefieldMapTask();
            // No icon placement is set for this subtask.
            task.AddSubTask(new PlayWakefieldMapSubTask());
            
            return task;
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new PlayWakefieldMapTaskState(this);
        }
    }
}
