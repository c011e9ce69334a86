using System;
using Game.Context;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class ReverseTrainSubTask : SubTask
    {
        private readonly Train.Train train;
        private readonly Point headTo;
        protected override string LsKey => "subtask_reverse_train";

        public override bool SuspendedByPreceding => true;
        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override string NarrationKey => "reverse";
        public override bool HasNarrationStart => true;
        public override bool HasNarrationRepeat => true;

        /// <summary>
        /// The destination argument is not used by this constructor.
        /// </summary>
        public ReverseTrainSubTask(Train.Train train, Point headTo, Station destination)
        {
            SetDescription();
            SetActionToDo();
            this.train = train;
            this.headTo = headTo;
        }
        
        /// <summary>
        /// Used only by Load; unlike the public constructor it does not call SetDescription or
        /// SetActionToDo.
        /// </summary>
        private ReverseTrainSubTask(Train.Train train, Point headTo)
        {
            this.train = train;
            this.headTo = headTo;
        }

        public override Game.Board.IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag
        {
            get
            {
                Game.Hud.Detail.TrainPanel.TrainDetail trainPanel = Ctx.Deps.DetailPanel.TrainDetail;
                // Returns null, so nothing is tagged, while the panel is closed on another train
                // or shows none.
                if (trainPanel.Train != train)
                    return null;

                return trainPanel.ReverseToggle.gameObject;
            }
        }


        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // A reference comparison, so the train must head towards the same Point object that
            // Load resolves from the saved node name.
            if (train.HeadsTowards != headTo)
                return SubTaskStatus.ToDo;

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState() => new ReverseTrainSubTaskState(this);

        [Serializable]
        public class ReverseTrainSubTaskState : SavedSubTaskState
        {
            private Train.Train.SavedTrainReference train;
            private SavedNodeReference headTo;

            private ReverseTrainSubTaskState()
            {
            }

            public ReverseTrainSubTaskState(ReverseTrainSubTask item) : base(item)
            {
                train = new Train.Train.SavedTrainReference(item.train);
                headTo = new SavedNodeNameReference(item.headTo);
            }

            public override SubTask Load()
            {
                // The cast throws if the saved name resolves to a node that is not a Point.
                ReverseTrainSubTask subTask = new ReverseTrainSubTask(train.Load(), (Point) headTo.GetNode());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
