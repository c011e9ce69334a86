/*
 * Builds a tutorial task in which the player earns a set amount of money, opens the shop and buys
 * an autoblock. The goal is tied to two fixed grid cells, (29, 41) and (29, 40). It is met when an
 * AutoblockBought event reports the autoblock on either cell. It is also met at activation or load
 * if either of those blocks is already active. The constructor subscribes to the event and
 * OnDestroy unsubscribes.
 */
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Utils;
using UnityEngine.Events;

namespace Game.Tasks
{
    public class BuyAutoblocksTask : Task
    {
        public static BuyAutoblocksTask Create(int moneyToGet)
        {
            var task = new BuyAutoblocksTask();
            // The money step has an empty narration key and all three narration flags false.
            task.AddSubTask(new GetMoneySubTask(moneyToGet, "", false, false, false));
            task.AddSubTask(new ClickShopButtonSubTask(null, "buy_autoblock", true, false, false));
            task.AddSubTask(new ClickBuyAutoblockButtonSubTask());
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }
        
        private BuyAutoblocksTask(string? uuid = null) : base(uuid)
        {
            var taskText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_buy_autoblocks");
            SetDescription(taskText);
            Ctx.Deps.EventManager.AutoblockBought += OnAutoblockBought;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();

            // Checking on activation covers a block bought before the task became active, or
            // before a save was loaded, when the purchase event could not have been seen.
            if (Ctx.Deps.GameGrid.GetGridCell(29, 41).GetBoardAutoBlock().AutoBlock.Active ||
                Ctx.Deps.GameGrid.GetGridCell(29, 40).GetBoardAutoBlock().AutoBlock.Active)
            {
                OnPrincipalGoalFulfilled();
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.AutoblockBought -= OnAutoblockBought;
        }
        
        private void OnAutoblockBought(AutoBlock autoBlock)
        {
            // This is a reference comparison, so an autoblock bought on any other cell does not
            // count.
            if (autoBlock == Ctx.Deps.GameGrid.GetGridCell(29, 41).GetBoardAutoBlock().AutoBlock ||
                autoBlock == Ctx.Deps.GameGrid.GetGridCell(29, 40).GetBoardAutoBlock().AutoBlock)
            {
                OnPrincipalGoalFulfilled();
            }
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new BuyAutoblocksTaskState(this);
        }
        
        #region Serialization

        [System.Serializable]
        public class BuyAutoblocksTaskState : SavedTaskState
        {
            private BuyAutoblocksTaskState()
            {
            }

            public BuyAutoblocksTaskState(BuyAutoblocksTask item) : base(item)
            {
            }

            public override Task Load()
            {
                var task = new BuyAutoblocksTask(uuid);
                LoadBase(task);
                return task;
            }
        }

        #endregion
    }
}
