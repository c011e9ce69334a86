/*
 * Moves every visit later by the same adjustment, so gaps are unchanged and no conflict is
 * reported. The shift is refused when any current arrival or departure is already in the past; an
 * empty schedule always passes.
 */
using System;

namespace Game.Hud.Detail.TrainPanel
{
    public class ShiftAllLaterButton : ShiftScheduleButton
    {
        protected override TimeSpan ArrivalAdjustment => plusOneMinute;
        protected override TimeSpan DepartureAdjustment => plusOneMinute;

        protected override bool WouldUpdatePast() => !CanShiftAllLater();
        protected override bool WouldCauseConflict() => false;

        private bool CanShiftAllLater()
        {
            foreach (var visit in EditedTrain.ScheduledVisits)
            {
                if (IsInPast(visit.From) || IsInPast(visit.To))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
