using System;
using System.Linq;
using Game.Board;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class AcceptTrainToPlatformSubTask : SubTask
    {
        private readonly Train.Train train;
        private readonly Platform platform;

        public override bool HasNarrationRepeat => true;
        public override bool HasNarrationEnd => true;
        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag
        {
            get 
            { 
                var detail = Context.Ctx.Deps.DetailPanel.TrainDetail;
                // TrackButtons is indexed from zero while StationNumber is treated as starting at
                // 1, so platform 2 maps to button index 1. When the detail panel shows any other
                // train, nothing is tagged.
                return detail.Train != train ? null : detail.TrainEnterPanel.TrackSelector.TrackButtons[platform.StationNumber - 1].gameObject;
            }
        }
        public override string NarrationKey => "accept_train";
        protected override string LsKey => "subtask_accept_train_to_platform";

        public AcceptTrainToPlatformSubTask(Train.Train train, Platform platform)
        {
            // SetActionToDo receives the platform number as an argument, because the train and
            // platform fields are only assigned after these calls.
            SetDescription();
            SetActionToDo(platform.StationNumber);
            this.train = train;
            this.platform = platform;
        }
        
        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!train.OnBoard) return SubTaskStatus.ToDo;
            return !train.OccupiedNodes.Contains(platform as Connection) ? SubTaskStatus.Erroneous : SubTaskStatus.Done;
        }
        
        
        [Serializable]
        public new class AcceptTrainToPlatformSubTaskState : SavedSubTaskState
        {
            private Train.Train.SavedTrainReference train;
            private SavedNodeReference platform;

            private AcceptTrainToPlatformSubTaskState() : base() { }

            public AcceptTrainToPlatformSubTaskState(AcceptTrainToPlatformSubTask item) : base(item)
            {
                train = new Train.Train.SavedTrainReference(item.train);
                // The platform is saved by its connection's node name; on load, the node found
                // must be a Platform, or the cast throws.
                platform = new SavedNodeNameReference(item.platform.Connection);
            }
            
            public override SubTask Load()
            {
                var loadedItem =
                    new AcceptTrainToPlatformSubTask(train.Load(), (Platform) platform.GetNode());
                LoadBase(loadedItem);
                return loadedItem;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new AcceptTrainToPlatformSubTaskState(this);
        }
    }
}
