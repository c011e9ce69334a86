/*
 * Specialises the train-detail step for a train already on the board. The parent class decides the
 * status by whether the train panel shows this exact train. This class adds narration settings, a
 * description and a board tag on the train's board object, and sets DoneWhenPrincipalGoalFulfilled
 * to true for the parent's Fulfilled result. The saved state reuses the train reference held by
 * the parent state class.
 */
using Game.Train;
using System;

namespace Game.Tasks.SubTasks
{
    public class OpenOnBoardTrainDetailSubTask : OpenTrainDetailSubTask
    {
        protected override string LsKey => "subtask_open_onboard_train_detail";

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override string NarrationKey => "open_station2";

        public override bool HasNarrationStart => true;
        public override bool HasNarrationRepeat => true;

        public OpenOnBoardTrainDetailSubTask(Train.Train train) : base(train)
        {
            SetDescription();
            SetActionToDo();
        }
        
        /// <summary>
        /// Null when the subtask has no train, so nothing on the board is tagged.
        /// </summary>
        public override Game.Board.IFocusable GameBoardAreaToTag => train?.BoardTrain;

        public override SavedSubTaskState GetSavedState() => new OpenOnBoardTrainDetailSubTaskState(this);

        [Serializable]
        public class OpenOnBoardTrainDetailSubTaskState : OpenTrainDetailSubTaskState
        {
            private OpenOnBoardTrainDetailSubTaskState()
            {
            }

            public OpenOnBoardTrainDetailSubTaskState(OpenOnBoardTrainDetailSubTask item) : base(item)
            {
            }

            public override SubTask Load()
            {
                // train is the reference stored by OpenTrainDetailSubTaskState, resolved back to a
                // live train here.
                OpenOnBoardTrainDetailSubTask subTask = new OpenOnBoardTrainDetailSubTask(train.Load());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
