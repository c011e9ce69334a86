/*
 * Defines a tutorial task that is fulfilled when a path is created starting at a given auto
 * signal. Create adds a click subtask and a routing subtask for that Semaphore. The constructor
 * registers OnPathCreated with the generic PathCreated event, and OnDestroy removes it. The nested
 * state saves the signal by node name and resolves it again on load.
 */
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class UseAutoSignalWocTask : Task
    {
        private readonly Semaphore autoSignal;

        public static UseAutoSignalWocTask Create(Semaphore autoSignal)
        {
            var task = new UseAutoSignalWocTask(autoSignal);

            task.AddSubTask(new LeftClickAutoSignalSubTask(autoSignal, "click_auto_signal_woc", true, false, false));
            task.AddSubTask(new RouteUsingAutoSignalSubTask(autoSignal));

            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }

        private UseAutoSignalWocTask(Semaphore autoSignal, string uuid = null) : base(uuid)
        {
            var descr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_use_auto_signal_woc");
            this.autoSignal = autoSignal;
            SetDescription(descr);
            
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
        }

        private void OnPathCreated(object[] args)
        {
            // The event passes an object array; only a Path in slot 0 whose Origin is this same
            // Semaphore counts.
            if ((args[0] as Path)?.Origin == autoSignal)
            {
                OnPrincipalGoalFulfilled();
            }
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new UseAutoSignalWocTaskState(this);
        }

        [System.Serializable]
        public class UseAutoSignalWocTaskState : SavedTaskState
        {
            private SavedNodeReference autoSignal;
            
            private UseAutoSignalWocTaskState()
            {
            }

            public UseAutoSignalWocTaskState(UseAutoSignalWocTask item) : base(item)
            {
                // A null signal leaves the reference unset, and Load then passes null.
                if (item.autoSignal != null)
                    autoSignal = new SavedNodeNameReference(item.autoSignal);
            }

            public override Task Load()
            {
                // The resolved node is cast with as, so a node that is not a Semaphore also gives
                // null.
                var task = new UseAutoSignalWocTask(autoSignal?.GetNode() as Semaphore, uuid);
                LoadBase(task);
                return task;
            }
            
        }

    }
}
