/*
 * Prompts the player to click a station, tagging its sign, and completes once the station detail
 * panel is open on that station. The status check matches the one in OpenStationDetailSubTask, but
 * this step has start and repeat narration with its own gap between repeats, and it is marked as
 * suspended by the preceding step. The saved state stores only the station reference and rebuilds
 * the subtask through the public constructor.
 */
using System;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class OpenStationPanelSubtask : SubTask
    {
        private readonly Station station;

        public override bool HasNarrationStart => true;
        public override bool HasNarrationRepeat => true;
        /// <summary>
        /// Overrides the default gap between repeat narrations with 10.
        /// </summary>
        protected override float TimeBetweenRepeatNarrations => 10;
        public override string NarrationKey => "click_station";
        protected override string LsKey => "subtask_click_station";

        public override bool SuspendedByPreceding => true;

        public OpenStationPanelSubtask(Station station)
        {
            this.station = station;

            SetDescription();
            SetActionToDo();
        }

        public override Game.Board.IFocusable GameBoardAreaToTag => station.StationSign;

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            var stationPanel = Ctx.Deps.DetailPanel.StationDetail;
            if (!stationPanel.gameObject.activeInHierarchy || !Equals(stationPanel.Station, station))
                return SubTaskStatus.ToDo;
            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState() => new OpenStationPanelSubtaskState(this);

        [Serializable]
        public class OpenStationPanelSubtaskState : SavedSubTaskState
        {
            private readonly SavedStationReference station;

            private OpenStationPanelSubtaskState()
            {
            }

            public OpenStationPanelSubtaskState(OpenStationPanelSubtask item) : base(item)
            {
                station = new SavedStationReference(item.station);
            }

            public override SubTask Load()
            {
                OpenStationPanelSubtask subTask = new OpenStationPanelSubtask(station.Load());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
