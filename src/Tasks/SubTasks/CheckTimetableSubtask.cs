/*
 * Informational sub-task (RequiresAction is false) tied to one station. It points at the timetable
 * in the station detail panel and counts as Fulfilled as soon as that station has at least one
 * waiting train. Its saved state stores a station reference that is loaded back into a new
 * instance.
 */
using System;
using Game.Board;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class CheckTimetableSubtask : SubTask
    {
        private readonly Station station;
        
        public override bool RequiresAction => false;
        public override bool HasNarrationStart => true;
        public override string NarrationKey => "check_timetable";
        protected override string LsKey => "check_timetable_subtask";
        public override bool SuspendedByPreceding => true;

        public CheckTimetableSubtask(Station station)
        {
            this.station = station;
            SetDescription();
            SetActionToDo();
        }
        
        public override IFocusable GameBoardAreaToTag => null;
        /// <summary>
        /// The tag points at the shared station detail timeline, whichever station the panel
        /// currently shows.
        /// </summary>
        public override GameObject UiElementToTag => Ctx.Deps.DetailPanel.StationDetail.Timeline.gameObject;


        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            return station.WaitingTrains.Count > 0 ? SubTaskStatus.Fulfilled : SubTaskStatus.ToDo;
        }
        
        
        [Serializable]
        public new class CheckTimetableSubtaskState : SavedSubTaskState
        {
            public SavedStationReference station;
            
            private CheckTimetableSubtaskState() : base() { }

            public CheckTimetableSubtaskState(CheckTimetableSubtask item) : base(item)
            {
                station = new SavedStationReference(item.station);
            }
            
            public override SubTask Load()
            {
                var loadedItem =
                    new CheckTimetableSubtask(station.Load());
                LoadBase(loadedItem);
                return loadedItem;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new CheckTimetableSubtaskState(this);
        }
    }
}
