/*
 * Points the player at one stop in a train's schedule as shown in the train detail panel. While
 * that panel shows this train, UiElementToTag picks the enabled Destination entry at the given
 * ordinal; otherwise nothing is tagged. The task counts as Done once the base class holds a start
 * narration, and the saved state stores a train reference and the ordinal for Load.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Hud;
using Game.Train;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class InspectScheduleSubTask : SubTask
    {
        private readonly Train.Train train;
        /// <summary>
        /// Zero-based position among the enabled Destination entries.
        /// </summary>
        private readonly int stationVisitOrdinal;

        private static readonly TimeSpan displayTime = TimeSpan.FromSeconds(15);

        protected override string LsKey => "subtask_inspect_schedule";
        
        public InspectScheduleSubTask(Train.Train train, int stationVisitOrdinal)
        {
            SetDescription();
            SetActionToDo();
            this.train = train;
            this.stationVisitOrdinal = stationVisitOrdinal;
        }

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag
        {
            get
            {
                // Take(ordinal + 1).Last() yields the entry at that zero-based position among
                // enabled destinations: ordinal 2 takes three entries and returns the third; with
                // fewer enabled entries it returns the last one.
                return Ctx.Deps.DetailPanel.TrainDetail.Train == train ?
                    Ctx.Deps.DetailPanel.TrainDetail.Destinations.DestinationHolder.gameObject
                        .GetComponentsInChildren<Destination>()
                        .Where(destination => destination.enabled).Take(stationVisitOrdinal + 1).Last().gameObject : 
                    null;
            }
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Depends only on startNarration being set, not on any player action in the panel.
            return startNarration != null ? SubTaskStatus.Done : SubTaskStatus.ToDo;
        }

        [Serializable]
        public class InspectScheduleSubTaskState : SavedSubTaskState
        {
            private readonly Train.Train.SavedTrainReference train;
            private readonly int stationVisitOrdinal;

            private InspectScheduleSubTaskState() { }

            public InspectScheduleSubTaskState(InspectScheduleSubTask item) : base(item)
            {
                this.train = new Train.Train.SavedTrainReference(item.train);
                this.stationVisitOrdinal = item.stationVisitOrdinal;
            }
            
            public override SubTask Load()
            {
                InspectScheduleSubTask loaded = new InspectScheduleSubTask(train.Load(), stationVisitOrdinal);

                LoadBase(loaded);
                return loaded;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new InspectScheduleSubTaskState(this);
        }
    }
}
