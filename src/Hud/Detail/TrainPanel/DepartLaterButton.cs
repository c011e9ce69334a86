/*
 * Moves a visit's departure later. The move is blocked when the current departure is already past
 * or when the next visit's arrival leaves no room.
 */
using System;
using Game.Schedule;

namespace Game.Hud.Detail.TrainPanel
{
    public class DepartLaterButton : ShiftScheduleButton
    {
        protected override TimeSpan ArrivalAdjustment => TimeSpan.Zero;
        protected override TimeSpan DepartureAdjustment => plusOneMinute;

        protected override bool WouldUpdatePast()
        {
            if (EditedStationVisit == null)
            {
                return false;
            }

            return IsInPast(EditedStationVisit.To);
        }
        protected override bool WouldCauseConflict() => !CanDepartLater();

        /// <summary>
        /// The last visit has nothing after it and always passes. Otherwise, the next arrival minus
        /// (departure + 1 minute) must be positive. Example: a departure of 10:10 with the next
        /// arrival at 10:12 passes, while a next arrival of 10:11 fails. A null visit counts as a
        /// conflict.
        /// </summary>
        private bool CanDepartLater()
        {
            if (EditedStationVisit == null)
            {
                return false;
            }

            var visitOrdinal = EditedTrain.ScheduledVisitOrdinal(EditedStationVisit);

            if (visitOrdinal == EditedTrain.ScheduledVisits.Count - 1)
            {
                return true;
            }
            var timeBetween = EditedTrain.ScheduledVisits[visitOrdinal + 1].From -
                              (EditedStationVisit.To + TimeSpan.FromMinutes(value: 1));
            return timeBetween > TimeSpan.Zero;
        }
    }
}
