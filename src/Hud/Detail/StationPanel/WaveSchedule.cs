/*
 * Shows one station row in a wave: a representative train, its destinations, buttons for every
 * train that shares its station sequence, and a handled/total counter. WaveSchedules fills
 * trainsWithSchedule before calling SetItem, and SetItem reads it, so that order is required.
 * OnUiUpdate keeps the counter current.
 */
using Game.Train;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Game.Hud.Detail.StationPanel
{
    public class WaveSchedule : LeftPanel.AbstractListPanelItem<Train.Train>
    {
        /// <summary>
        /// 1 / 3 -> the current trains in station / the trains that are expected for the whole wave at this station
        /// </summary>
        public TextMeshProUGUI ScheduleAmountText;
        public WaveDestinations WaveDestinations;
        public GameObject TrainButtonsHolder;
        public TrainButton TrainButtonPrefab;

        private List<GameObject> trainButtons = new List<GameObject>();

        /// <summary>
        /// the count of trains must be given by the wave schedules
        /// </summary>
        [HideInInspector] public List<Train.Train> trainsWithSchedule;
    

        public override void SetItem(Train.Train train, bool even)
        {
            base.SetItem(train, even);

            Show();
            UpdateTrainsHandled();

            WaveDestinations.DisplayTrain(train);
            
            
            // The buttons are destroyed and rebuilt on each SetItem, so a reused row never shows
            // the previous train's buttons.
            trainButtons.ForEach(button => { Destroy(button);});
            trainButtons.Clear();

            trainsWithSchedule.ForEach(a =>
            {
                var train = Instantiate(TrainButtonPrefab.gameObject, TrainButtonsHolder.transform);
                train.GetComponent<TrainButton>().SetupButton(a);
                trainButtons.Add(train);
            });

        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            if (Item == null) return;
            UpdateTrainsHandled();
        }


        private void UpdateTrainsHandled()
        {
            // A train counts as handled once it has finished its schedule or has made its first
            // visit. Example: of 3 trains, one finished and one at its first station gives "2 /
            // 3".
            var trainsHandled = trainsWithSchedule.Where(train =>
            {
                return train.FinishedSchedule || train.FirstVisited != null;
            }).ToList();

            ScheduleAmountText.text = $"{trainsHandled.Count} / {trainsWithSchedule.Count}";
        }
    }
}
