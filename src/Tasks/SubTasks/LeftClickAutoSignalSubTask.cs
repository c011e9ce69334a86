/*
 * Asks the player to left-click a given automatic signal, whose board node is tagged on the board.
 * EvaluateState accepts either of two conditions: the signal's node is allocated, or its
 * BoardSemaphore shows the Selected visual state. The saved state stores a name-based reference to
 * the signal, and Load resolves it back to a Semaphore.
 */
using System;
using Game.Board;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class LeftClickAutoSignalSubTask : AbstractNarrationSubTask
    {
        private readonly Semaphore autoSignal;

        protected override string LsKey => "subtask_left_click_auto_signal";

        public override IFocusable GameBoardAreaToTag => autoSignal.GetBoardNode();

        public override GameObject UiElementToTag => null;

        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        
        public LeftClickAutoSignalSubTask(Semaphore autoSignal,
            string narrationKey = null, bool hasNarrationStart = true,
            bool hasNarrationRepeat = true, bool hasNarrationEnd = true) : 
            base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.autoSignal = autoSignal;
            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // An allocated signal counts as fulfilled without checking the visual selection.
            if (autoSignal.AllocationState == Node.State.Allocated)
            {
                return SubTaskStatus.Fulfilled;
            }

            // The board node is cast to BoardSemaphore, so the signal's board node must be of that
            // type for this check.
            return ((BoardSemaphore)autoSignal.GetBoardNode()).State != VisualState.Selected ? SubTaskStatus.ToDo : 
                SubTaskStatus.Fulfilled;
        }

        [Serializable]
        public class LeftClickAutoSignalSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private SavedNodeReference autoSignal;

            private LeftClickAutoSignalSubTaskState() { }

            public LeftClickAutoSignalSubTaskState(LeftClickAutoSignalSubTask item) : base(item)
            {
                if (item.autoSignal != null)
                {
                    autoSignal = new SavedNodeNameReference(item.autoSignal);
                }
            }
            public override SubTask Load()
            {
                // A missing reference, or a node that is not a Semaphore, gives a task with a null
                // signal.
                LeftClickAutoSignalSubTask loaded = new LeftClickAutoSignalSubTask(autoSignal?.GetNode() as Semaphore);

                LoadBase(loaded);
                return loaded;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new LeftClickAutoSignalSubTaskState(this);
        }
    }
}
