/*
 * Sub-task that asks the player to click a specific grid cell while laying track. It becomes
 * Fulfilled once that cell's point is among the track bend points currently being built. While it
 * is the first pending step, it installs a grid building constraint that only permits track in
 * that cell. Narration is enabled on start, repeat and end.
 */
using System;
using System.Collections.Generic;
using Game.Board;
using Game.Board.Build;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class BuildClickSubTask : AbstractNarrationSubTask
    {
        /// <summary>
        /// Hides the base lsKey, which is passed as null; the LsKey override reads this field
        /// instead, and the saved state stores it separately.
        /// </summary>
        private readonly string lsKey;
        private readonly GridCell cellToBuildIn;
        private readonly Func<GameGrid.TypeToBuild, GridCell, bool> buildingConstraint;
        
        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenSuspended => false;
        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        protected override string LsKey => lsKey;

        public BuildClickSubTask(GridCell cellToBuildIn, string lsKey, string narrationKey = null) : 
            base(narrationKey, hasNarrationStart: true, hasNarrationRepeat: true, hasNarrationEnd: true, lsKey: null)
        {
            this.lsKey = lsKey;
            this.cellToBuildIn = cellToBuildIn;
            this.buildingConstraint = (build, cell) => build == GameGrid.TypeToBuild.Track && cell == cellToBuildIn;
            SetDescription();
            SetActionToDo();
        }
        
        public override IFocusable GameBoardAreaToTag => cellToBuildIn;
        public override GameObject UiElementToTag => null;
        
        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            var status = EvaluateStateInternal();
            if (this.Status == SubTaskStatus.ToDo && !anyPreviousToDo)
            {
                Context.Ctx.Deps.GameGrid.BuildingConstraint = buildingConstraint;
            }
            return status;
        }
        
        private SubTaskStatus EvaluateStateInternal()
        {
            List<Vector2> builtPoints = Context.Ctx.Deps.GameGrid.CurrentlyBuiltTrackBendPoints;
            // A null list (no build in progress) and an empty one both mean the click has not
            // happened yet.
            if (builtPoints == null) return SubTaskStatus.ToDo;
            if (builtPoints.Count == 0) return SubTaskStatus.ToDo;
            if (!builtPoints.Contains(cellToBuildIn.GetPoint())) return SubTaskStatus.ToDo;
            return SubTaskStatus.Fulfilled;
        }
        
        [Serializable]
        public new class BuildEndClickSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private string lsKey;
            private int buildPointColumn;
            private int buildPointRow;

            private BuildEndClickSubTaskState() : base() { }

            public BuildEndClickSubTaskState(BuildClickSubTask item) : base(item)
            {
                lsKey = item.lsKey;
                Vector2 buildPoint = item.cellToBuildIn.GetPoint();
                buildPointColumn = (int) buildPoint.x;
                buildPointRow = (int) buildPoint.y;
            }
            
            public override SubTask Load()
            {
                var loadedItem =
                    new BuildClickSubTask(Context.Ctx.Deps.GameGrid.GetGridCell(buildPointColumn, buildPointRow), lsKey);
                LoadBase(loadedItem);
                return loadedItem;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new BuildEndClickSubTaskState(this);
        }
    }
}
