/*
 * Moves a visit's arrival earlier. The move is blocked when the shifted arrival would lie in the
 * past, or when it would leave no gap after the previous visit's departure.
 */
using System;
using Game.Schedule;

namespace Game.Hud.Detail.TrainPanel
{
    public class ArriveEarlierButton : ShiftScheduleButton
    {
        protected override TimeSpan ArrivalAdjustment => minusOneMinute;
        protected override TimeSpan DepartureAdjustment => TimeSpan.Zero;

        protected override bool WouldUpdatePast() => WillVisitBeInPast(EditedStationVisit.From, ArrivalAdjustment);
        protected override bool WouldCauseConflict() => !CanArriveEarlier();

        /// <summary>
        /// The first visit has no predecessor and always passes. Otherwise, arrival minus one
        /// minute must stay strictly after the previous departure. Example: with a previous
        /// departure of 10:03, an arrival of 10:05 leaves one minute and passes, while 10:04 leaves
        /// zero and fails. A null visit counts as a conflict.
        /// </summary>
        private bool CanArriveEarlier()
        {
            if (EditedStationVisit == null)
            {
                return false;
            }

            var visitOrdinal = EditedTrain.ScheduledVisitOrdinal(EditedStationVisit);

            if (visitOrdinal == 0)
            {
                return true;
            }

            var timeBetween = (EditedStationVisit.From - TimeSpan.FromMinutes(value: 1)) -
                              EditedTrain.ScheduledVisits[visitOrdinal - 1].To;
            return timeBetween > TimeSpan.Zero;
        }
    }
}
