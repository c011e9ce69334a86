using System;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class RunTrailTrainSubTask : SubTask
    {
        private readonly Train.Train train;

        public override bool HasNarrationStart => true;
        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        public override string NarrationKey => "trial_train";
        protected override string LsKey => "subtask_run_trail_train";

        public override Game.Board.IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => null;


        public RunTrailTrainSubTask(Train.Train train)
        {
            this.train = train;
            SetDescription();
        }
        
        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Checked before the disposal test, so a train that reached a platform at its last
            // scheduled station counts as a success even if it was disposed afterwards.
            if (train.LastStationBySchedule() != null && train.LastStationBySchedule().Platform != null)
                return SubTaskStatus.Fulfilled;
            
            if (train.Disposed && train.NextStationVisit() != null)
                return SubTaskStatus.Erroneous;

            return SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState() => new RunTrailTrainSubTaskState(this);

        [Serializable]
        public class RunTrailTrainSubTaskState : SavedSubTaskState
        {
            private Train.Train.SavedTrainReference train;

            private RunTrailTrainSubTaskState()
            {
            }

            public RunTrailTrainSubTaskState(RunTrailTrainSubTask item) : base(item)
            {
                train = new Train.Train.SavedTrainReference(item.train);
            }
            
            public override SubTask Load()
            {
                RunTrailTrainSubTask subTask = new RunTrailTrainSubTask(train.Load());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
