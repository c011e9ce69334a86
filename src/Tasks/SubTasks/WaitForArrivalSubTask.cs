/*
 * Waiting step that completes when a given train has stopped at a given platform. The train's
 * first occupied connection must be a platform of the target's station, and its speed must be
 * exactly zero. Stopping at the target platform gives Done, stopping at another platform of that
 * station gives Erroneous, and both are final. It stays Suspended behind earlier to-do sub-tasks
 * and hides its tag while suspended.
 */
using System.Linq;
using Game.Board;
using Game.Narrations;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Tasks.SubTasks {
    public class WaitForArrivalSubTask : AbstractNarrationSubTask {
        private readonly Train.Train train;
        private readonly Platform platform;
        public override bool HasNarrationStart => true;
        protected override string LsKey => "subtask_wait_for_arrival";

        public WaitForArrivalSubTask(Train.Train train, Platform platform, string narrationKey = "waiting_task1", bool hasNarrationEnd = false) 
            : base(narrationKey, true, false, hasNarrationEnd) {
            SetDescription();
            this.train = train;
            this.platform = platform;
        }

        public override bool RequiresAction => false;
        public override bool SuspendedByPreceding => true;

        public override bool DisplayTagWhenSuspended => false;

        public override IFocusable GameBoardAreaToTag => platform.Connection.BoardConnection;

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo) {
            Connection currentConnection = train.OccupiedNodes.OfType<Connection>().FirstOrDefault();
            if (currentConnection is not Platform currentPlatform)
                return SubTaskStatus.ToDo;

            // A target platform without a station never completes.
            if (Equals(null,platform.Station))
                return SubTaskStatus.ToDo;
            if (!Equals(currentPlatform.Station, platform.Station))
                return SubTaskStatus.ToDo;
            if (train.CurrentSpeed != 0)
                return SubTaskStatus.ToDo;

            // Only the target platform itself gives Done; for example, a train stopped at another
            // platform of the same station yields Erroneous, which ends the sub-task.
            return currentConnection == platform ? SubTaskStatus.Done : SubTaskStatus.Erroneous;
        }

        /// <summary>
        /// When the train already sits on a wrong platform of the target station, the start
        /// narration uses the "&lt;key&gt;_wrong_platform" variant, whatever the train's speed.
        /// </summary>
        protected override NarrationDefinition GetStartNarration() {
            Connection currentConnection = train.OccupiedNodes.OfType<Connection>().FirstOrDefault();
            if (currentConnection is Platform currentPlatform && Equals(currentPlatform.Station,platform.Station) && currentConnection != platform)
                return new NarrationDefinition($"{NarrationKey}_wrong_platform", true);
            return base.GetStartNarration();
        }

        public override SavedSubTaskState GetSavedState() {
            return new WaitForArrivalSubTaskState(this);
        }

        [System.Serializable]
        public class WaitForArrivalSubTaskState : SavedAbstractNarrationSubTaskState {
            private Train.Train.SavedTrainReference train;
            private SavedNodeReference platform;

            private WaitForArrivalSubTaskState() { }

            public WaitForArrivalSubTaskState(WaitForArrivalSubTask item) : base(item) {
                train = new Train.Train.SavedTrainReference(item.train);
                // The platform is saved by node name and cast back to Platform on Load.
                platform = new SavedNodeNameReference(item.platform as Node);
            }

            public override SubTask Load() {
                var item = new WaitForArrivalSubTask(train.Load(), (Platform)platform.GetNode());
                LoadBase(item);
                return item;
            }
        }
    }
}
