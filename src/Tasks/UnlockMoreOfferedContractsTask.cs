/*
 * Defines a tutorial task that cannot be skipped and is met once an OfferedContracts research
 * completes. Create builds three subtasks around the research item that GetResearchItem returns
 * for OfferedContracts and 5. Activation or load subscribes to ResearchCompleted and also checks
 * that item at once. The nested state saves the task and rebuilds it under the same uuid.
 */
using Game.Context;
using Game.Tasks.SubTasks;
using Utils;

namespace Game.Tasks
{
    public class UnlockMoreOfferedContractsTask : Task
    {
        public override bool SkipAble => false;

        public static UnlockMoreOfferedContractsTask Create()
        {
            var task = new UnlockMoreOfferedContractsTask();

            // The same item is fetched again in AfterActivationOrLoadAsActive, and both upgrade
            // subtasks below are bound to this one instance.
            var r = Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.OfferedContracts, 5);

            task.AddSubTask(new GainResearchGreenPointsSubtask(2, "gain_green_points_more_offered_contracts", true, true, true, 30f));
            task.AddSubTask(new SelectUpgradeSubtask(r, "click_upgrade_button_more_offered_contracts", true, false, false));
            task.AddSubTask(new ClickUpgradeButtonSubtask(r, "click_upgrade_button_more_offered_contracts", false, true, true, 10f));

            // Index 0 gets Above placement, which TaskBoardIcon turns into an upward offset of the
            // board marker.
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }

        private UnlockMoreOfferedContractsTask(string uuid = null) : base(uuid)
        {
            var descr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_unlock_more_offered_contracts");
            SetDescription(descr);
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;

            // The immediate check is needed because research finished before activation or before
            // a reload raises no further event, so the goal would otherwise never be met.
            if (Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.OfferedContracts, 5)
                .Researched)
                OnPrincipalGoalFulfilled();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Detaches the handler so the event manager stops calling into a destroyed task.
            Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
        }

        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            // Only the Research kind is compared, so any completed OfferedContracts item fulfils
            // the goal.
            if (researchItem.Research == ResearchController.Research.OfferedContracts)
            {
                OnPrincipalGoalFulfilled();
            }
        }

        public override SavedTaskState GetSavedState()
        {
            return new UnlockMoreOfferedContractsTaskState(this);
        }

        [System.Serializable]
        public class UnlockMoreOfferedContractsTaskState : SavedTaskState
        {
            private UnlockMoreOfferedContractsTaskState()
            {
            }

            public UnlockMoreOfferedContractsTaskState(UnlockMoreOfferedContractsTask item) : base(item)
            {
            }

            public override Task Load()
            {
                // Rebuilds through the private constructor with the saved uuid, then passes the
                // task to LoadBase before returning it.
                var task = new UnlockMoreOfferedContractsTask(uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
