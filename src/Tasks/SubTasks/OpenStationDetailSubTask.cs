/*
 * Asks the player to open the detail panel of one station and tags that station's sign on the
 * board. The status comes only from the station detail panel: it must be active in the hierarchy
 * and showing this station, and then the step is Done. The nested state class keeps a station
 * reference so a loaded game rebuilds the same subtask through the public constructor.
 */
using System;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class OpenStationDetailSubTask : SubTask
    {
        private readonly Station station;

        protected override string LsKey => "subtask_open_station_detail";

        public override string NarrationKey => "open_station_detail";

        public override bool HasNarrationRepeat => true;

        public OpenStationDetailSubTask(Station station)
        {
            this.station = station;

            SetDescription();
            SetActionToDo();
        }

        public override Game.Board.IFocusable GameBoardAreaToTag => station.StationSign;

        public override GameObject UiElementToTag => null;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            var stationPanel = Ctx.Deps.DetailPanel.StationDetail;
            // Both conditions are needed because a deactivated panel can still hold the last
            // station shown. The static object.Equals makes a panel with a null station fail the
            // match instead of throwing.
            if (!stationPanel.gameObject.activeInHierarchy || !Equals(stationPanel.Station, station))
                return SubTaskStatus.ToDo;
            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState() => new OpenStationDetailSubTaskState(this);

        [Serializable]
        public class OpenStationDetailSubTaskState : SavedSubTaskState
        {
            /// <summary>
            /// Saved form of the station, which Load resolves back to a Station.
            /// </summary>
            private readonly SavedStationReference station;

            private OpenStationDetailSubTaskState()
            {
            }

            public OpenStationDetailSubTaskState(OpenStationDetailSubTask item) : base(item)
            {
                station = new SavedStationReference(item.station);
            }

            public override SubTask Load()
            {
                OpenStationDetailSubTask subTask = new OpenStationDetailSubTask(station.Load());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
