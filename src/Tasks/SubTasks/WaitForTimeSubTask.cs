using System;
using Game.Board;
using Game.Context;
using Utils;
using UnityEngine;

namespace Game.Tasks.SubTasks {
    /// <summary>
    /// Step that waits until the game clock reaches the given time of day. It stops at Fulfilled,
    /// so it only becomes Done through the principal goal.
    /// </summary>
    public class WaitForTimeSubTask : SubTask {
        private readonly TimeSpan timeToWaitFor;

        protected override string LsKey => "subtask_wait_for_time";
        public override string NarrationKey => "wait_for_time";
        public override bool HasNarrationStart => true;
        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        public override bool RequiresAction => false;

        public WaitForTimeSubTask(TimeSpan timeToWaitFor) {
            this.timeToWaitFor = timeToWaitFor;

            SetDescription();
            // Fills the to-do text with the target as HH:MM. For example, 9 hours 5 minutes
            // becomes "09:05".
            SetActionToDo(StringUtils.TimeHHMM(timeToWaitFor));
        }

        public override IFocusable GameBoardAreaToTag => null;
        public override GameObject UiElementToTag => Context.Ctx.Deps.DetailPanel.StationDetail.Timeline.gameObject;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo) {
            // The comparison is with the absolute current time, so a target that has already
            // passed is Fulfilled on the first check.
            if (Context.Ctx.Deps.GameControllers.TimeController.CurrentTime < timeToWaitFor)
                return SubTaskStatus.ToDo;
            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState() {
            return new WaitForTimeSubTaskState(this);
        }

        [System.Serializable]
        public class WaitForTimeSubTaskState : SavedSubTaskState {
            private TimeSpan timeToWaitFor;

            private WaitForTimeSubTaskState() { }

            public WaitForTimeSubTaskState(WaitForTimeSubTask item) : base(item) {
                timeToWaitFor = item.timeToWaitFor;
            }

            public override SubTask Load() {
                var item = new WaitForTimeSubTask(timeToWaitFor);
                LoadBase(item);
                return item;
            }
        }
    }
}
