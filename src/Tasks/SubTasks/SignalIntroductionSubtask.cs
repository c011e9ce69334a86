/*
 * A fixed tutorial step with narration key "learn_signal". It is done once the semaphore named
 * "Node:Semaphore:31:33" is in the Allocated state. Both the board tag and the evaluation look
 * that node up by name in the node repository on each call. The class keeps no fields of its own,
 * so its save data is only the base sub task state.
 */
using System;
using Game.Board;
using Game.Context;
using Game.Railroad;

namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Shows the player how to controll a signal and explains that a train has to wait in front of one.
    /// </summary>
    public class SignalIntroductionSubtask : SubTask
    {
        public override bool HasNarrationStart => true;
        public override bool HasNarrationRepeat => true;
        public override bool HasNarrationEnd => true;
        public override string NarrationKey => "learn_signal";
        protected override string LsKey => "subtask_signal_introduction";

        public SignalIntroductionSubtask()
        {
            SetDescription(); // empty description as we have narration
            SetActionToDo();
        }

        public override IFocusable GameBoardAreaToTag => Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:33").GetBoardNode();
        public override UnityEngine.GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // The cast requires the named node to be a Semaphore. The result goes straight to
            // Done, skipping Fulfilled, and anyPreviousToDo is not consulted.
            var semaphore = (Semaphore) Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:33");
            if (semaphore.AllocationState != Node.State.Allocated) return SubTaskStatus.ToDo;
            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new SignalIntroductionSubtaskState(this);
        }

        [Serializable]
        public class SignalIntroductionSubtaskState : SavedSubTaskState
        {
            private SignalIntroductionSubtaskState()
            { }

            /// <summary>
            /// Nothing beyond the base state is stored, since the constructor takes no arguments.
            /// </summary>
            public SignalIntroductionSubtaskState(SignalIntroductionSubtask item) : base(item)
            { }

            /// <summary>
            /// A fresh instance is built, and then LoadBase applies the saved base state to it.
            /// </summary>
            public override SubTask Load()
            {
                var item = new SignalIntroductionSubtask();
                LoadBase(item);
                return item;
            }
        }
    }
}
