/*
 * Drives a station sign's buttons for trains waiting at the station. Each of the first buttons
 * shows one waiting train, and an extra button shows the next train when more trains wait than
 * there are buttons. Hovering a button shows a schedule popup for that train beside it. Clicking
 * selects the train for spawning through the routing controller, pins the popup and opens the
 * train's details. While a train is selected, hover events leave the popup alone, and each UI
 * update closes it once the routing controller's selection changes. InitStationSignButtons must
 * run first to set the station.
 */
using System.Collections.Generic;
using Game.Controller;
using Game.Hud.Detail.StationPanel;
using Game.Railroad;
using Game.Train;
using UIElements;
using UnityEngine;

namespace Game.Hud {
    public class WaitingTrainDetail : AbstractUiView {
        [Header("Accept buttons")]
        public List<WaitingTrainButton> AcceptTrainButtons;
        public WaitingTrainButton MoreTrainsButton;
        [Header("Popups")]
        public TrainPopup TrainPopup;
        public GameObject TrainSchedulePopup;
        [Header("Configuration")]
        public bool showAcceptButtons;
        public bool showAcceptButtonTimeout;
        [Header("Train schedule")]
        public SimpleDestinations SimpleDestinations;
        
        private Station station;
        private Train.Train trainSelectedToSpawn;
        
        /// <summary>
        /// Binds the station, then refreshes at once so the buttons reflect its waiting trains
        /// without waiting for the next UI update.
        /// </summary>
        public void InitStationSignButtons(Station station) {
            this.station = station;
            showAcceptButtons = true;
            if (!showAcceptButtons) {
                AcceptTrainButtons.ForEach(button => button.Hide());
                MoreTrainsButton.gameObject.SetActiveWithCheck(false);
                TrainPopup.Hide();
                TrainSchedulePopup.SetActiveWithCheck(false);
            }
            OnUiUpdate();
        }

        protected override void OnUiUpdate() {
            if (!showAcceptButtons) {
                return;
            }
            
            
            // With no waiting trains, every accept button and both popups are hidden.
            if (station.WaitingTrains.Count == 0) {
                AcceptTrainButtons.ForEach(button => button.Hide());
                TrainPopup.Hide();
                TrainSchedulePopup.SetActiveWithCheck(false);
            } else {
                // Button i shows waiting train i. For example, 3 buttons and 2 trains show buttons
                // 0 and 1 and hide button 2.
                for (int i = 0; i < AcceptTrainButtons.Count; i++) {
                    if (station.WaitingTrains.Count > i) {
                        AcceptTrainButtons[i].Show();
                        AcceptTrainButtons[i].UpdateInfo(station.WaitingTrains[i], showAcceptButtonTimeout);
                    } else {
                        AcceptTrainButtons[i].Hide();
                    }
                }
            }
            
            // The extra button shows the first train without a button of its own: 3 buttons and 5
            // trains show the train at index 3.
            if (station.WaitingTrains.Count > AcceptTrainButtons.Count) {
                MoreTrainsButton.gameObject.SetActiveWithCheck(true);
                MoreTrainsButton.UpdateInfo(station.WaitingTrains[AcceptTrainButtons.Count], showAcceptButtonTimeout);
            } else {
                MoreTrainsButton.gameObject.SetActiveWithCheck(false);
            }
            
            // Releases the pinned popup once the routing controller has moved to another train or
            // to none.
            if (trainSelectedToSpawn != null && Deps.GameControllers.RoutingController.TrainSelectedToSpawn != trainSelectedToSpawn) {
                TrainSchedulePopup.SetActiveWithCheck(false);
                trainSelectedToSpawn = null;
            }
        }
        
        /// <summary>
        /// Ignored while a train is selected, so the pinned popup keeps showing that train. The
        /// index must be valid for both the buttons and the waiting trains.
        /// </summary>
        public void HoverOverButton(int acceptButtonNumber = 0) {
            if (trainSelectedToSpawn != null) {
                return;
            }

            TrainSchedulePopup.transform.position = GetPopupHoverPosition(acceptButtonNumber);
            TrainSchedulePopup.SetActiveWithCheck(true);
            SimpleDestinations.DisplayTrain(station.WaitingTrains[acceptButtonNumber]);
        }
        
        public void StopHoverOverButton() {
            // A selected train keeps its popup open after the pointer leaves.
            if (trainSelectedToSpawn != null) {
                return;
            }
            HideTrainSchedulePopup();
        }
        
        /// <summary>
        /// Selecting the train here is what stops later hover events from moving or hiding the
        /// popup, until OnUiUpdate sees the selection change.
        /// </summary>
        public void AcceptTrainButtonClicked(int acceptButtonNumber = 0) {
            trainSelectedToSpawn = station.WaitingTrains[acceptButtonNumber];
            Deps.GameControllers.RoutingController.TrainSelectedForSpawn(trainSelectedToSpawn);
            
            TrainSchedulePopup.transform.position = GetPopupHoverPosition(acceptButtonNumber);
            TrainSchedulePopup.SetActiveWithCheck(true);
            
            SimpleDestinations.DisplayTrain(trainSelectedToSpawn);
            
            // Also opens the train in the detail panel, with true passed as the second argument.
            Deps.DetailPanel.ShowTrain(trainSelectedToSpawn, true);
        }

        /// <summary>
        /// Offsets the popup 40 units up and 47 left of the button's world position. For example, a
        /// button at (300, 100) puts the popup at (253, 140).
        /// </summary>
        private Vector2 GetPopupHoverPosition(int acceptButtonNumber) {
            Vector2 position = AcceptTrainButtons[acceptButtonNumber].transform.position;
            position.y += 40f;
            position.x -= 47f;
            return position;
        }
        
        private void HideTrainSchedulePopup() {
            TrainSchedulePopup.SetActiveWithCheck(false);
        }
    }
}
