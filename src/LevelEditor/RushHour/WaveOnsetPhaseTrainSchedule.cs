/*
 * Shows one train together with a toggle for its presence in the phase at shownOnsetPhaseIndex,
 * which the owning list sets before SetItem runs. Clicking the toggle writes the new value back to
 * the train's presence list.
 */
using Game.Hud;
using Game.Hud.LeftPanel;
using Game.Train;
using UIElements;
using UnityEngine;

namespace Game.LevelEditor.RushHour
{
    public class WaveOnsetPhaseTrainSchedule :
        AbstractListPanelItem<Train.Train>
    {
        public MultiTargetToggle UseScheduleToggle;
        public WaveDestinations WaveDestinations;
        public TrainButton TrainButton;
        [HideInInspector] public int shownOnsetPhaseIndex;


        public override void SetItem(Train.Train train, bool even)
        {
            base.SetItem(train, even);

            Show();

            // Uses the no-notify setter so filling the row does not fire the click handler. The
            // index must fall within the train's presence list.
            UseScheduleToggle.SetIsOnWithoutNotify(train.WaveOnsetPhasePresence[shownOnsetPhaseIndex]);
            WaveDestinations.DisplayTrain(train);
            TrainButton.SetupButton(train);

        }

        public void UseScheduleToggleClicked()
        {
            Item.WaveOnsetPhasePresence[shownOnsetPhaseIndex] = UseScheduleToggle.isOn;
        }
    }
}
