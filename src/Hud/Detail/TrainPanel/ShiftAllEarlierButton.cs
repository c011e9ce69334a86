/*
 * Moves every visit earlier by the same arrival and departure adjustment, so gaps between visits
 * are unchanged and no conflict is reported. The shift is refused if any shifted time would lie in
 * the past; an empty schedule always passes.
 */
using System;

namespace Game.Hud.Detail.TrainPanel
{
    public class ShiftAllEarlierButton : ShiftScheduleButton
    {
        protected override TimeSpan ArrivalAdjustment => minusOneMinute;
        protected override TimeSpan DepartureAdjustment => minusOneMinute;

        protected override bool WouldUpdatePast() => !CanShiftAllEarlier();
        protected override bool WouldCauseConflict() => false;

        private bool CanShiftAllEarlier()
        {
            foreach (var visit in EditedTrain.ScheduledVisits)
            {
                if (WillVisitBeInPast(visit.From, ArrivalAdjustment) ||
                    WillVisitBeInPast(visit.To, DepartureAdjustment))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
