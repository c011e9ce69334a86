/*
 * Asks the player to flip one signal: the constructor records the signal's grid direction, and
 * EvaluateState reports Fulfilled as soon as the current direction differs from that recorded one.
 * The signal's board node is what gets tagged on the game board. The saved state keeps only a
 * name-based node reference to the signal, and Load looks the node up again and casts it to
 * Semaphore.
 */
using System;
using Game.Board.Build;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class FlipSignalSubTask : AbstractNarrationSubTask
    {
        private readonly Semaphore signalToFlip;
        /// <summary>
        /// Baseline for the flip check; it stays at the enum default when no signal is given.
        /// </summary>
        private readonly GridDirection previousSignalDirection;

        protected override string LsKey => "subtask_flip_signal";

        public override Game.Board.IFocusable GameBoardAreaToTag => signalToFlip.GetBoardNode();

        public override GameObject UiElementToTag => null;

        public override bool SuspendedByPreceding => true;

        public FlipSignalSubTask(Semaphore signalToFlip, string narrationKey = null,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true) : 
            base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.signalToFlip = signalToFlip;
            if (signalToFlip != null)
            {
                previousSignalDirection = signalToFlip.GridDirection;
            }

            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (signalToFlip.GridDirection == previousSignalDirection)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        [Serializable]
        public class FlipSignalSubTaskState : SavedSubTaskState
        {
            private SavedNodeReference signalToFlip;

            private FlipSignalSubTaskState() { }

            public FlipSignalSubTaskState(FlipSignalSubTask item) : base(item)
            {
                if (item.signalToFlip != null)
                {
                    signalToFlip = new SavedNodeNameReference(item.signalToFlip);
                }
            }
            public override SubTask Load()
            {
                // If no reference was saved or the node found is not a Semaphore, the task is
                // built with a null signal.
                FlipSignalSubTask loaded = new FlipSignalSubTask(signalToFlip?.GetNode() as Semaphore);

                LoadBase(loaded);
                return loaded;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new FlipSignalSubTaskState(this);
        }
    }
}
