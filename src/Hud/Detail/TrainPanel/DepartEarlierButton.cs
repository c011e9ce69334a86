/*
 * Moves a visit's departure earlier. The move is blocked when the shifted departure would lie in
 * the past or when the stop-shortening check fails; with no visit, the past check passes.
 */
using System;
using Game.Schedule;

namespace Game.Hud.Detail.TrainPanel
{
    public class DepartEarlierButton : ShiftScheduleButton
    {
        protected override TimeSpan ArrivalAdjustment => TimeSpan.Zero;
        protected override TimeSpan DepartureAdjustment => minusOneMinute;

        protected override bool WouldUpdatePast()
        {
            if (EditedStationVisit == null)
            {
                return false;
            }

            return WillVisitBeInPast(EditedStationVisit.To, DepartureAdjustment);
        }

        protected override bool WouldCauseConflict() => !CanShortenStop();
    }
}
