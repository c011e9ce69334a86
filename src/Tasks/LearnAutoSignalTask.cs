/*
 * Defines a tutorial task whose goal is met when a path is created that starts at a given
 * automatic signal. The goal fails when a manual signal is built on that signal's grid point.
 * Create builds the task with a click subtask and a routing subtask. The private constructor,
 * which Load also calls, subscribes to the path-created and signal-built events, and OnDestroy
 * removes both subscriptions. A flag kept in the saved state lets a path that already exists
 * fulfil the goal as soon as the task is active.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;
using static IEventManager;

namespace Game.Tasks
{
    public class LearnAutoSignalTask : Task
    {
        /// <summary>
        /// Saved form of the task, holding the signal as a node-name reference plus the
        /// already-created flag; the uuid and the rest of the base state are restored through
        /// LoadBase.
        /// </summary>
        [Serializable]
        public class LearnAutoSignalTaskState : SavedTaskState
        {
            private SavedNodeReference autoSignal;
            private bool pathAlreadyCreated;

            private LearnAutoSignalTaskState()
            {
            }

            public LearnAutoSignalTaskState(LearnAutoSignalTask item) : base(item)
            {
                // A null signal leaves the reference null, and Load then passes null back through
                // the null-conditional call.
                if (item.autoSignal != null)
                {
                    autoSignal = new SavedNodeNameReference(item.autoSignal);
                }

                pathAlreadyCreated = item.pathAlreadyCreated;
            }

            public override Task Load()
            {
                // A restored node that is not a Semaphore becomes null through the as cast rather
                // than throwing.
                var item = new LearnAutoSignalTask(autoSignal?.GetNode() as Semaphore, pathAlreadyCreated, uuid);
                LoadBase(item);
                return item;
            }
        }
        
        private readonly Semaphore autoSignal;
        private readonly bool pathAlreadyCreated;
        
        
        private LearnAutoSignalTask(Semaphore autoSignal, bool pathAlreadyCreated, string uuid = null) : base(uuid)
        {
            CachedLocalizedString descriptionText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_learn_auto_signal");
            this.autoSignal = autoSignal;
            this.pathAlreadyCreated = pathAlreadyCreated;

            SetDescription(descriptionText);
            
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
            Ctx.Deps.EventManager.SemaphoreBuilt += OnSemaphoreBuilt;
        }

        /// <summary>
        /// The routeAlreadyCreated argument becomes the pathAlreadyCreated flag, and only the first
        /// subtask, the click, gets an icon placed above it.
        /// </summary>
        public static LearnAutoSignalTask Create(Semaphore autoSignal, bool routeAlreadyCreated)
        {
            var task = new LearnAutoSignalTask(autoSignal, routeAlreadyCreated);
            task.AddSubTask(new LeftClickAutoSignalSubTask(autoSignal, "click_auto_signal"));
            task.AddSubTask(new RouteUsingAutoSignalSubTask(autoSignal));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }
        
        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            // Runs after the base step, so a task created or saved with the flag set completes on
            // its next activation or load without waiting for a PathCreated event.
            if (pathAlreadyCreated)
            {
                OnPrincipalGoalFulfilled();
            }
        }
        
        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
            Ctx.Deps.EventManager.SemaphoreBuilt -= OnSemaphoreBuilt;
        }

        private void OnSemaphoreBuilt(Semaphore semaphore)
        {
            // A manual signal built at the same grid point means the player replaced the automatic
            // signal, so the goal can no longer be reached. A task without its signal has no point.
            if (autoSignal != null && semaphore.GridPoint.Equals(autoSignal.GridPoint) && semaphore.Type == Semaphore.SemaphoreType.Manual)
            {
                OnPrincipalGoalFailed();
            }
        }
        
        private void OnPathCreated(object[] args)
        {
            // An argument that is not a Path gives a null origin, which matches only when
            // autoSignal is also null.
            if ((args[0] as Path)?.Origin == autoSignal)
            {
                OnPrincipalGoalFulfilled();
            }
        }

        public override SavedTaskState GetSavedState()
        {
            return new LearnAutoSignalTaskState(this);
        }
    }
}
