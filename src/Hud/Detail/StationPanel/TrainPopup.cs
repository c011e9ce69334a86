/*
 * Popup showing the reporting number of the train under the pointer. Display activates it and sets
 * the text, and Hide deactivates it. Each UI update rewrites the text only when the owning
 * StationDetail has a station and the train differs from the one last refreshed.
 */
using Game.Context;
using Game.Controller;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using TMPro;
using UnityEngine;

namespace Game.Hud.Detail.StationPanel {
    public class TrainPopup : AbstractUiView {
        public StationDetail StationDetail;
        public TextMeshProUGUI TrainReportingNumber;
        /// <summary>
        /// Null when StationDetail is unassigned, which makes OnUiUpdate return early.
        /// </summary>
        private Station Station => StationDetail?.Station;

        private Train.Train train;
        private Train.Train lastTrain;

        public void Display(Train.Train train) {
            UpdateInfo(train);
        }

        private void UpdateInfo(Train.Train train) {
            gameObject.SetActive(true);
            this.train = train;
            TrainReportingNumber.text = train.ReportingNumber;
        }

        protected override void OnUiUpdate() {
            base.OnUiUpdate();
            if (Station == null) {
                return;
            }

            if (train == null || train.Equals(lastTrain)) {
                return;
            }

            // Recording the refreshed train limits the rewrite to once per change.
            lastTrain = train;
            TrainReportingNumber.text = train.ReportingNumber;
        }

        public void Hide() {
            gameObject.SetActive(false);
        }
    }
}
