using System;
using Game.Board;
using Game.Board.Build;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class BuildNodeSubTask : AbstractNarrationSubTask
    {
        private readonly Vector2 cellPointWhereToBuild;
        private readonly GridCell.ContentType nodeTypeToBuild;
        private readonly GridCell cellWhereToBuild;
        
        public override IFocusable GameBoardAreaToTag => cellWhereToBuild;
        public override GameObject UiElementToTag => null;
        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenSuspended => false;

        public BuildNodeSubTask(Vector2 cellPointWhereToBuild, GridCell.ContentType nodeTypeToBuild, 
            string narrationKey = null, string lsKey = null, 
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true) : 
            base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, lsKey)
        {
            this.cellPointWhereToBuild = cellPointWhereToBuild;
            this.nodeTypeToBuild = nodeTypeToBuild;
            // Resolved once here and reused by every evaluation and as the board tag.
            cellWhereToBuild = Context.Ctx.Deps.GameGrid.GetGridCell(cellPointWhereToBuild);
            
            SetDescription();
        }
        
        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            return cellWhereToBuild.Content != nodeTypeToBuild ? SubTaskStatus.ToDo : SubTaskStatus.Fulfilled;
        }
        
        [Serializable]
        public new class BuildNodeSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private int cellPointWhereToBuildRow;
            private int cellPointWhereToBuildColumn;
            private GridCell.ContentType nodeTypeToBuild;
            
            private BuildNodeSubTaskState() : base() { }

            public BuildNodeSubTaskState(BuildNodeSubTask item) : base(item)
            {
                nodeTypeToBuild = item.nodeTypeToBuild;
                // The field named Row holds x and the one named Column holds y. Load passes them
                // back in the same order, so a point (4, 7) is rebuilt as (4, 7). Fractional
                // coordinates are truncated by the int cast.
                cellPointWhereToBuildRow = (int)item.cellPointWhereToBuild.x;
                cellPointWhereToBuildColumn = (int)item.cellPointWhereToBuild.y;
            }
            
            public override SubTask Load()
            {
                var loadedItem =
                    new BuildNodeSubTask(new Vector2(cellPointWhereToBuildRow, cellPointWhereToBuildColumn), nodeTypeToBuild);
                LoadBase(loadedItem);
                return loadedItem;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new BuildNodeSubTaskState(this);
        }
    }
}
