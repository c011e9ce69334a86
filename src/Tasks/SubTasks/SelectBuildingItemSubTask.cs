using System;
using Game.Building;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class SelectBuildingItemSubTask : AbstractNarrationSubTask
    {
        private readonly IBuildingItem buildingItem;
        private readonly Game.Hud.Menu.GameButton buildingButton;

        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenSuspended => false;
        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        protected override string LsKey => "subtask_select_building_item";

        public SelectBuildingItemSubTask(IBuildingItem buildingItem, string narrationKey = null,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = false) : base(narrationKey, hasNarrationStart,
            hasNarrationRepeat, hasNarrationEnd)
        {
            this.buildingItem = buildingItem;

            // Resolved once at construction, so a build button created later for the same item is
            // not picked up.
            buildingButton = Ctx.Deps.GameButtons.BuildButtons.GetButtonFor(buildingItem).gameObject
                .GetComponent<Game.Hud.Menu.GameButton>();
            
            SetDescription(buildingItem.Name.ToString());
            SetActionToDo();
        }

        public override Game.Board.IFocusable GameBoardAreaToTag => null;

        /// <summary>
        /// Tags the parent of the badge holder rather than the GameButton object itself.
        /// </summary>
        public override GameObject UiElementToTag => buildingButton.BadgeHolder.transform.parent.gameObject;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Reference comparison, so the grid must hold the exact item instance the repository
            // returned.
            if (Ctx.Deps.GameGrid.CurrentBuildingItem != buildingItem)
                return SubTaskStatus.ToDo;

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState() => new SelectBuildingItemSubTaskState(this);

        [Serializable]
        public class SelectBuildingItemSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private string buildingItemId;

            private SelectBuildingItemSubTaskState()
            {
            }

            public SelectBuildingItemSubTaskState(SelectBuildingItemSubTask item) : base(item)
            {
                // Only the Id is saved; the item instance is looked up again on load.
                buildingItemId = item.buildingItem.Id;
            }

            public override SubTask Load()
            {
                // Uses the default narration arguments of the constructor, so end narration is off
                // unless LoadBase changes it.
                SelectBuildingItemSubTask subTask =
                    new SelectBuildingItemSubTask(Ctx.Deps.BuildingItemRepository.GetItem(buildingItemId));
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
