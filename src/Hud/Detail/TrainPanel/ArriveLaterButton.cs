/*
 * Moves a visit's arrival later while the departure stays fixed, so conflicts are judged by the
 * stop-shortening check. The move is blocked when the current arrival is already past; with no
 * visit, the past check passes.
 */
using System;

namespace Game.Hud.Detail.TrainPanel
{
    public class ArriveLaterButton : ShiftScheduleButton
    {
        protected override TimeSpan ArrivalAdjustment => plusOneMinute;
        protected override TimeSpan DepartureAdjustment => TimeSpan.Zero;

        protected override bool WouldUpdatePast()
        {
            if (EditedStationVisit == null)
            {
                return false;
            }

            return IsInPast(EditedStationVisit.From);
        }

        protected override bool WouldCauseConflict() => !CanShortenStop();
    }
}
