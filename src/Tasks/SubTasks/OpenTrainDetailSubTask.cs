/*
 * Abstract base for the steps that ask the player to open a train's detail panel. It holds the
 * train and decides the status from the train detail panel, while subclasses supply narration,
 * description and the board tag. Its nested state class stores the train reference that each
 * subclass state resolves in its own Load.
 */
using System;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public abstract class OpenTrainDetailSubTask : SubTask
    {
        protected readonly Train.Train train;

        protected OpenTrainDetailSubTask(Train.Train train)
        {
            this.train = train;
        }

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            var trainPanel = Ctx.Deps.DetailPanel.TrainDetail;
            // Compares by reference, so the panel must show this same train object. The result is
            // Fulfilled rather than Done, so completion depends on each subclass's settings.
            if (!trainPanel.IsShown() || trainPanel.Train != train) return SubTaskStatus.ToDo;
            return SubTaskStatus.Fulfilled;
        }

        [Serializable]
        public abstract class OpenTrainDetailSubTaskState : SavedSubTaskState
        {
            /// <summary>
            /// Protected so subclass states can call Load on it when rebuilding their subtask.
            /// </summary>
            protected Train.Train.SavedTrainReference train;

            protected OpenTrainDetailSubTaskState()
            {
            }

            public OpenTrainDetailSubTaskState(OpenTrainDetailSubTask item) : base(item)
            {
                train = new Train.Train.SavedTrainReference(item.train);
            }
        }
    }
}
