/*
 * A sub task asking the player to bring a semaphore into a required allocation state, Allocated by
 * default. The required state also chooses the localisation key: Allocated uses the proceed key
 * and any other state uses the stop key. EvaluateState treats an Occupied semaphore as a train
 * having reached it. That gives Done when no earlier sub task is still to do, and Erroneous
 * otherwise. Saving keeps the semaphore by node name and the required state.
 */
using System;
using Game.Board;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class SignalChangeStateSubTask : AbstractNarrationSubTask
    {
        private readonly Semaphore semaphore;
        private readonly Node.State requiredState;
        
        protected override string LsKey => requiredState == Node.State.Allocated ? LsKeyGreen : LsKeyRed;
        protected string LsKeyGreen => "subtask_signal_proceed";
        protected string LsKeyRed => "subtask_signal_stop";
        
        public SignalChangeStateSubTask(Semaphore semaphore, Node.State requiredState = Node.State.Allocated,
            string narrationKey = null, bool hasNarrationStart = false, bool hasNarrationRepeat = false,
            bool hasNarrationEnd = false) : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            // requiredState is assigned before SetDescription and SetActionToDo, so LsKey already
            // gives the matching key while the constructor runs.
            this.requiredState = requiredState;

            SetDescription();
            SetActionToDo();
            this.semaphore = semaphore;
        }

        public override bool SuspendedByPreceding => true;
        public override IFocusable GameBoardAreaToTag => semaphore.GetBoardNode();

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Occupied is checked before the required state. If requiredState is itself Occupied,
            // this branch answers first and Fulfilled is never returned.
            if (semaphore.AllocationState == Node.State.Occupied)
            {
                if (!anyPreviousToDo)
                    return SubTaskStatus.Done;
                return SubTaskStatus.Erroneous;
            }
            if (semaphore.AllocationState != requiredState)
                return SubTaskStatus.ToDo;
            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState() => new SignalChangeStateSubTaskState(this);

        [Serializable]
        public class SignalChangeStateSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private readonly SavedNodeReference semaphore;
            private readonly Node.State requiredState;

            private SignalChangeStateSubTaskState()
            { }

            public SignalChangeStateSubTaskState(SignalChangeStateSubTask item) : base(item)
            {
                semaphore = new SavedNodeNameReference(item.semaphore);
                requiredState = item.requiredState;
            }

            public override SubTask Load()
            {
                // Narration arguments are not passed, so the constructor defaults of null key and
                // no narration are used here.
                var item = new SignalChangeStateSubTask((Semaphore) semaphore.GetNode(), requiredState);
                LoadBase(item);
                return item;
            }
        }
    }
}
