/*
 * Asks the player to open the detail panel of a train that is still waiting, tagging the sign of
 * the train's first scheduled station. It extends the parent's panel check with an earlier exit:
 * once the train is on board, the step is Done no matter what the panel shows. The saved state
 * reuses the parent's train reference and rebuilds through the public constructor.
 */
using System;
using Game.Context;

namespace Game.Tasks.SubTasks
{
    public class OpenWaitingTrainDetailSubTask : OpenTrainDetailSubTask
    {
        protected override string LsKey => "subtask_open_waiting_train_detail";

        public override bool HasNarrationStart => true;
        public override bool HasNarrationRepeat => true;
        public override bool HasNarrationEnd => true;

        public override string NarrationKey => "open_station";

        public OpenWaitingTrainDetailSubTask(Train.Train train) : base(train)
        {
            SetDescription(train);
            SetActionToDo(train);
        }
        /// <summary>
        /// Null when there is no train or the first scheduled stop has no station, and then nothing
        /// is tagged.
        /// </summary>
        public override Game.Board.IFocusable GameBoardAreaToTag => train?.FirstScheduled.Station?.StationSign;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Checked before the panel, so a train that boarded without the player opening its
            // panel still completes the step.
            if (train.OnBoard) return SubTaskStatus.Done;
            return base.EvaluateState(anyPreviousToDo);
        }

        public override SavedSubTaskState GetSavedState() => new OpenWaitingTrainDetailSubTaskState(this);

        [Serializable]
        public class OpenWaitingTrainDetailSubTaskState : OpenTrainDetailSubTaskState
        {
            private OpenWaitingTrainDetailSubTaskState()
            {
            }

            public OpenWaitingTrainDetailSubTaskState(OpenWaitingTrainDetailSubTask item) : base(item)
            {
            }

            public override SubTask Load()
            {
                OpenWaitingTrainDetailSubTask subTask = new OpenWaitingTrainDetailSubTask(train.Load());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
