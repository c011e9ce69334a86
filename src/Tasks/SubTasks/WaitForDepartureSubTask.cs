/*
 * Waiting step that completes once a train has departed from a given station visit. The visit's
 * position in the train's scheduled visits is matched against the same position in its actual
 * visits. It waits as Suspended behind earlier to-do sub-tasks, hides its tag meanwhile, and
 * points the highlight at that visit's platform.
 */
using Game.Board;
using Game.Narrations;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game.Tasks.SubTasks {
    public class WaitForDepartureSubTask : AbstractNarrationSubTask {
        private readonly Train.Train train;
        private readonly StationVisit departFrom;

        protected override string LsKey => "subtask_wait_for_departure";

        public WaitForDepartureSubTask(Train.Train train, StationVisit departFrom, string narrationKey = "waiting_departure_task") 
            : base(narrationKey, true, false, true) {
            SetDescription();
            this.train = train;
            this.departFrom = departFrom;
        }

        public override bool RequiresAction => false;
        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenSuspended => false;
        public override IFocusable GameBoardAreaToTag => departFrom.Platform.Connection.BoardConnection;
        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo) {
            // Expects departFrom to be one of the train's scheduled visits. For example, at index
            // 2 at least three actual visits must exist and the third must be marked Departed.
            var index = train.ScheduledVisits.IndexOf(departFrom);
            if (train.ActualVisits.Count < index +1)
                return SubTaskStatus.ToDo; // The visit did not take place
            if (!train.ActualVisits[index].Departed )
                return SubTaskStatus.ToDo;// The train did not depart
            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState() {
            return new WaitForDepartureSubTaskState(this);
        }

        [System.Serializable]
        public class WaitForDepartureSubTaskState : SavedAbstractNarrationSubTaskState {
            private Train.Train.SavedTrainReference train;
            private StationVisit.SavedStationVisit departFrom;

            private WaitForDepartureSubTaskState() { }

            /// <summary>
            /// Train and visit are stored as saved references and rebuilt by Load before the
            /// sub-task is reconstructed.
            /// </summary>
            public WaitForDepartureSubTaskState(WaitForDepartureSubTask item) : base(item) {
                train = new Train.Train.SavedTrainReference(item.train);
                departFrom = new StationVisit.SavedStationVisit(item.departFrom);
            }

            public override SubTask Load() {
                var item = new WaitForDepartureSubTask(train.Load(), departFrom.Load());
                LoadBase(item);
                return item;
            }
        }
    }
}
