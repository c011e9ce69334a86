/*
 * Builds a tutorial task that has the player upgrade one manual signal to an automatic one. The
 * steps are: hold enough money, open the build menu, pick the auto signal item, then build it at
 * the manual signal's grid point. The task remembers that manual signal, and the goal is met when
 * a semaphore is built at the same grid point. The constructor subscribes to SemaphoreBuilt, so
 * the handler is live from creation or load until OnDestroy. The saved state stores the signal by
 * a name reference so Load can find it again.
 */
using Game.Board.Build;
using Game.Building.Signal;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;
using UnityEngine.Events;

namespace Game.Tasks
{
    public class BuildAutoSignalTask : Task
    {
        /// <summary>
        /// Only its GridPoint is used to decide the goal; this field is also what the saved state
        /// records.
        /// </summary>
        private readonly Semaphore manualSignal;

        public static BuildAutoSignalTask Create(int amountOfMoneyToHave, Semaphore manualSignal)
        {
            var task = new BuildAutoSignalTask(manualSignal);
            
            task.AddSubTask(new GetMoneySubTask(amountOfMoneyToHave, "get_money_auto_signal"));
            
            task.AddSubTask(new OpenBuildMenuSubTask("click_build_button_automatic_routing2",
                hasNarrationStart: true, hasNarrationRepeat: true, hasNarrationEnd: false));
            
            task.AddSubTask(new SelectBuildingItemSubTask(Ctx.Deps.BuildingItemRepository.GetItem<AutoSignalItem>(),
                "click_auto_signal_button"));
            
            // The auto signal's side follows the manual signal's direction: east when it faces
            // east, west otherwise.
            task.AddSubTask(new BuildNodeSubTask(manualSignal.GridPoint,
                manualSignal.GridDirection.IsEast ? GridCell.ContentType.AutoSemaphoreEast :
                GridCell.ContentType.AutoSemaphoreWest, "upgrade_manual_signal", "subtask_build_auto_signal"));

            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private BuildAutoSignalTask(Semaphore manualSignal, string? uuid = null) : base(uuid)
        {
            var taskText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_build_auto_signal");
            SetDescription(taskText);

            this.manualSignal = manualSignal;

            Ctx.Deps.EventManager.SemaphoreBuilt += OnSemaphoreBuilt;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.SemaphoreBuilt -= OnSemaphoreBuilt;
        }

        private void OnSemaphoreBuilt(Semaphore semaphore)
        {
            // The match is by grid position only, so the built semaphore's kind or facing does not
            // matter.
            if (semaphore.GridPoint == manualSignal.GridPoint)
            {
                OnPrincipalGoalFulfilled();
            }
        }

        public override SavedTaskState GetSavedState()
        {
            return new BuildAutoSignalTaskState(this);
        }

        #region Serialization

        [System.Serializable]
        public class BuildAutoSignalTaskState : SavedTaskState
        {
            private SavedNodeReference? manualSignal;

            private BuildAutoSignalTaskState()
            {
            }

            public BuildAutoSignalTaskState(BuildAutoSignalTask item) : base(item)
            {
                // The signal is saved by name. On Load it is resolved through GetNode, and the as
                // cast gives null if the node found is not a Semaphore.
                manualSignal = new SavedNodeNameReference(item.manualSignal);
            }

            public override Task Load()
            {
                var task = new BuildAutoSignalTask(manualSignal!.GetNode() as Semaphore, uuid);
                LoadBase(task);
                return task;
            }
        }

        #endregion
    }
}
