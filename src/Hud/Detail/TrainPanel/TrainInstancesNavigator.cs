/*
 * Previous and next buttons step through the trains of one contract in order of OrdinalInContract.
 * Each UI update it follows the train shown by TrainDetail and refreshes the buttons when that
 * train changes. While enabled it also refreshes when a train of the same contract is added.
 * Stepping calls TrainDetail.DisplayTrain, and if the visit editor was open it reopens it on the
 * visit at the same schedule index.
 */
using System.Linq;
using Game.Controller;
using Game.Context;
using Game.Train;
using UIElements;
using UnityEngine.UI;
using Game.Schedule;

namespace Game.Hud.Detail.TrainPanel {
    public class TrainInstancesNavigator : AbstractUiView {
        public MultiTargetButton PreviousInstance;
        public Tooltip HasPreviousInstance;
        public Tooltip HasNotPreviousInstance;
        public MultiTargetButton NextInstance;
        public Tooltip HasNextInstance;
        public Tooltip HasNotNextInstance;
        
        private Train.Train displayedTrain;
        /// <summary>
        /// A null train or null ordinal compares as false, so there is no previous instance.
        /// </summary>
        private bool hasPreviousInstance => displayedTrain?.OrdinalInContract > 0;
        /// <summary>
        /// Any later ordinal in the contract enables next. For example, with ordinals 0 to 3, train
        /// 3 has no next.
        /// </summary>
        private bool hasNextInstance => displayedTrain != null && Deps.TrainRepository.GetTrainsByContract(displayedTrain.Contract).Any(t => t.OrdinalInContract > displayedTrain.OrdinalInContract);

        void OnEnable() {
            Deps.EventManager.TrainAdded += TrainAdded;
            // Refreshes on enable because TrainAdded events are not received while the component
            // is disabled.
            RefreshUI();
        }
        
        void OnDisable() {
            Deps.EventManager.TrainAdded -= TrainAdded;
        }
        
        protected override void OnUiUpdate() {
            if (Ctx.Deps.DetailPanel.TrainDetail.Train == displayedTrain)
                return;
            displayedTrain = Ctx.Deps.DetailPanel.TrainDetail.Train;
            RefreshUI();
        }
        
        private void TrainAdded(Train.Train train) {
            // Trains from other contracts are ignored, since they cannot change this contract's
            // previous or next state.
            if (!Equals(train.Contract, displayedTrain?.Contract))
                return;
            RefreshUI();
        }
        
        private void RefreshUI() {
            bool hasContract = displayedTrain?.Contract != null;
            PreviousInstance.gameObject.SetActive(hasContract);
            NextInstance.gameObject.SetActive(hasContract);

            // Without a contract both buttons are hidden and their tooltips are left untouched.
            if (!hasContract)
                return;
            
            bool hasPrevious = hasPreviousInstance;
            PreviousInstance.interactable = hasPrevious;
            HasPreviousInstance.enabled = hasPrevious;
            HasNotPreviousInstance.enabled = !hasPrevious;
            
            bool hasNext = hasNextInstance;
            NextInstance.interactable = hasNext;
            HasNextInstance.enabled = hasNext;
            HasNotNextInstance.enabled = !hasNext;
        }

        public void PreviousInstanceClicked() {
            if (!hasPreviousInstance)
                return;
            if (!displayedTrain.OrdinalInContract.HasValue)
                return;
            // Steps to the adjacent ordinal. For example, ordinal 3 looks up the train with
            // ordinal exactly 2.
            Train.Train trainToShow = ContractTrain(displayedTrain.OrdinalInContract.Value - 1);
            DisplayTrain(trainToShow);
        }

        public void NextInstanceClicked() {
            if (!hasNextInstance)
                return;
            if (!displayedTrain.OrdinalInContract.HasValue)
                return;
            Train.Train trainToShow = ContractTrain(displayedTrain.OrdinalInContract.Value + 1);
            DisplayTrain(trainToShow);
        }

        /// <summary>
        /// First needs a train whose ordinal matches exactly.
        /// </summary>
        private Train.Train ContractTrain(int ordinalInContract) => Deps.TrainRepository.GetTrainsByContract(displayedTrain.Contract).First(t => t.OrdinalInContract == ordinalInContract);

        private void DisplayTrain(Train.Train trainToDisplay) {
            // Captured before DisplayTrain, because DisplayTrain hides the editor and resets its
            // state.
            bool visitEditorPanelWasShown = Ctx.Deps.DetailPanel.TrainDetail.VisitEditorPanel.IsShown();
            StationVisit stationVisitWithOpenVisitEditorPanel = Ctx.Deps.DetailPanel.TrainDetail.VisitEditorPanel.StationVisit;
            
            Ctx.Deps.DetailPanel.TrainDetail.DisplayTrain(trainToDisplay);
            
            // Original train's visit editor panel was shown, show it for the instance trains as well
            if (!visitEditorPanelWasShown)
                return;
            
            // displayedTrain still holds the previous train here, as it is updated only in
            // OnUiUpdate. The index comes from the schedule that was being edited.
            int index = displayedTrain.ScheduledVisits.IndexOf(stationVisitWithOpenVisitEditorPanel);

            // The toggle is set on as well, so it matches the reopened editor.
            Ctx.Deps.DetailPanel.TrainDetail.AdjustTimetable.isOn = true;
            Ctx.Deps.DetailPanel.TrainDetail.VisitEditorPanel.Show();
            
            // If the edited visit is not found in the old schedule, the editor stays open with
            // nothing selected.
            if (index == -1)
                return;
            
            StationVisit stationVisitToEdit = trainToDisplay.ScheduledVisits[index];
            Ctx.Deps.DetailPanel.TrainDetail.VisitEditorPanel.SetCurrentlyEditing(stationVisitToEdit);
        }
    }
}
