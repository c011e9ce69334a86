/*
 * Detail panel for the selected train. DisplayTrain stores the train and resets the destination,
 * visit-editor and enter sub-panels. Each UI update refreshes the name and icons when the train
 * differs from lastTrain, then refreshes the buttons, tooltips, hints and state text from the live
 * train and level. lastTrain is updated only at the end of that refresh, and the refresh also
 * keeps the train's board representation selected. Click handlers forward to the train,
 * TrainController, the camera controller or the visit editor. Reset clears everything and hides
 * the panel, and hiding deselects the last shown train.
 */
using System;
using System.Linq;
using Game.Controller;
using Game.Context;
using Game.Contract;
using Game.Hud.Menu;
using Game.Train;
using Game.Time;
using TMPro;
using UnityEngine.UI;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace Game.Hud.Detail.TrainPanel {
    public class TrainDetail : AbstractUiView {
        public TrainController TrainController;
        public ITimeController TimeController;
        public GameController GameController;
        public GameButtons GameButtons;

        public DetailPanel DetailPanel;

        [Header("Buttons")] 
        public Toggle ReverseToggle;
        public Tooltip ReverseTooltip;
        public Toggle StopAndReverseToggle;
        public Tooltip StopAndReverseTooltip;
        public Button Detach;
        public Toggle Shunting;
        public Button ShowContract;
        public Toggle AdjustTimetable;
        
        public Toggle FocusToggle;
        
        [Header("About Train")] 
        public TextMeshProUGUI TrainName;
        public TrainSpeed TrainSpeed;
        public GameObject TrialIcon; // Attribute
        public GameObject BrakingPenaltyIcon; // Attribute
        public TextMeshProUGUI State;
        public Destinations Destinations;
        public GameObject AdHocTrainInfo;

        [Header("UI panels")]
        public TrainInstancesNavigator TrainInstancesNavigator;
        public TrainEnterPanel TrainEnterPanel;
        public VisitEditorPanel VisitEditorPanel;
        public AllDestinationsSelector AllDestinationsSelector;
        public GameObject TrainReuseHint;
        public GameObject TrainStableHint;
        public GameObject TrainAcceptableHint;

        [Header("Localisations")]
        public CachedLocalizedString LsReverseInProgress;
        public CachedLocalizedString LsReverseToBePerformed;
        public CachedLocalizedString LsReverseTrain;
        public CachedLocalizedString LsReverseTrainNotAvailable;
        public CachedLocalizedString LsStopAndReverse;
        public CachedLocalizedString LsStopAndReverseNotAvailable;
        public CachedLocalizedString LsStopAndReverseInProgress;
        public CachedLocalizedString LsTrainWaitingToArrive;
        public CachedLocalizedString LsTrainWaitingForReuse;
        public CachedLocalizedString LsTrainStateContract;
        public CachedLocalizedString LsTrainStateStopping;
        public CachedLocalizedString LsTrainStateStopped;
        public CachedLocalizedString LsTrainStateAtSemaphore;
        public CachedLocalizedString LsTrainStateAtStation;
        public CachedLocalizedString LsTrainStateJoinTrains;
        public CachedLocalizedString LsTrainStateIncompleteSchedule;
        public CachedLocalizedString LsTrainStateUnfinishedTrial;
        public CachedLocalizedString LsTrainStateDestinationCoachYard;
        public CachedLocalizedString LsTrainStateReversing;
        public CachedLocalizedString LsTrainControlUnitNotInFront;

        public Train.Train Train { get; private set; }
        
        private Train.Train lastTrain;

        protected override void Awake() {
            base.Awake();
            
            // Replaces any value assigned in the inspector with the context's time controller,
            // which is used for the remaining stop time.
            TimeController = Ctx.Deps.GameControllers.TimeController;
        }

        public void ForceUpdate() {
            OnUiUpdate();
        }
     
        protected override void OnUiUpdate() {
            // lastTrain is assigned only inside UpdateTrainDetail, which returns early while the
            // canvas is disabled, so the static refresh repeats every update until the panel is
            // visible.
            if (Train != null && Train != lastTrain) 
                UpdateStaticTrainDetail();
            if (Train != null)
                UpdateTrainDetail();
        }

        protected override void OnHide() {
            // Hide() is called from this.Reset() - avoid loop
            ClearTrainSelect();
        }

        /// <summary>
        /// Nothing is redrawn here: the next UI update sees Train differ from lastTrain and
        /// refreshes. The visit editor is closed and its toggle reset so it is not left open on
        /// another train.
        /// </summary>
        public void DisplayTrain(Train.Train train) {
            Train = train;

            Destinations.DisplayTrain(train);
            AllDestinationsSelector.DisplayTrain(train);
            VisitEditorPanel.Train = train;
            VisitEditorPanel.Hide();
            AdjustTimetable.isOn = false;
            TrainEnterPanel.SetItem(train);
        }

        private void UpdateStaticTrainDetail() {
            UpdateName(Train.ReportingNumber);
            
            TrialIcon.gameObject.SetActive(Train.IsPrototype);
            // The braking penalty icon only makes sense under the Score model, and only for trains
            // not exempt from braking penalties.
            BrakingPenaltyIcon.gameObject.SetActive(
                Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == Level.ScoringModel.Score &&
                !Train.NoBrakingPenalization);

            // Compared first so SetActive runs only when the ad hoc flag actually differs from the
            // object's state.
            if (Train.AdHoc != AdHocTrainInfo.activeSelf) 
                AdHocTrainInfo.SetActive(Train.AdHoc);
        }

        private void UpdateTrainDetail() {
            // Skipped while hidden. This also delays the lastTrain bookkeeping at the end.
            if (!Canvas.enabled)
                return;
            
            Shunting.gameObject.SetActiveWithCheck(Deps.ResearchController.HasResearched(ResearchController.Research.Shunting));
            Shunting.interactable = Train.CanToggleShunting();
            Shunting.isOn = Train.OperationMode == OperationMode.Shunting;

            Detach.gameObject.SetActiveWithCheck(Deps.ResearchController.HasResearched(ResearchController.Research.Shunting));
            Detach.interactable = Train.CanDetachLocomotive();

            // The property pattern fails for a prototype, a train with no contract or a
            // non-recurrent contract, so only recurrent contract trains outside Score levels can
            // adjust their timetable.
            AdjustTimetable.gameObject.SetActiveWithCheck(Ctx.Deps.LevelController.CurrentLevel != null &&
                                                          Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != Level.ScoringModel.Score &&
                                                          Train is { IsPrototype: false, Contract.ContractType: ContractType.Recurrent });

            // This reads AdjustTimetable's active state set just above, so the order of these two
            // statements matters.
            AllDestinationsSelector.gameObject.SetActiveWithCheck(
                AdjustTimetable.gameObject.activeSelf &&
                AdjustTimetable.isOn &&
                Deps.ResearchController.HasResearched(ResearchController.Research.BasicContractMgmt));

            ReverseToggle.gameObject.SetActiveWithCheck(true);
            ReverseToggle.interactable = Train.CanReverse(false);
            if (Ctx.Deps.LevelController.CurrentLevel != null) {
                ShowContract.gameObject.SetActiveWithCheck(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ContractsEnabled);
            }
            ShowContract.interactable = Train.Contract != null && !Train.Contract.Status.Equals(ContractStatus.REJECTED);
            
            // A train without a contract has no timetable to edit, so an open editor is closed
            // even though the toggle stays on.
            if (AdjustTimetable.isOn && Train.Contract == null)
                VisitEditorPanel.Hide();

            if (ReverseToggle.isOn != Train.ReverseOnceStopped) 
                ReverseToggle.isOn = Train.ReverseOnceStopped;
            
            // The tooltip is chosen as follows. If not interactable, it reads "not available". If
            // on and the train is already stopped for reversing, it reads "in progress". If on
            // otherwise, it reads "to be performed". If off, it reads "reverse train".
            ReverseTooltip.Text = ReverseToggle.interactable ? 
                (ReverseToggle.isOn ? 
                    (Train.StopReasons.Contains(StopReason.Reversing) ? LsReverseInProgress.GetLocalizedString() : LsReverseToBePerformed.GetLocalizedString()) : 
                    LsReverseTrain.GetLocalizedString()) :
                LsReverseTrainNotAvailable.GetLocalizedString();
            
            StopAndReverseToggle.gameObject.SetActiveWithCheck(true);
            StopAndReverseToggle.interactable = Train.CanReverse(true) && Deps.ResearchController.HasResearched(ResearchController.Research.StopAndReverse);
            if (StopAndReverseToggle.isOn != Train.StopAndReverse)
                StopAndReverseToggle.isOn = Train.StopAndReverse;
            // The not-available text is given the Stop and Reverse research title as its argument,
            // so it can name what must be researched.
            StopAndReverseTooltip.Text = StopAndReverseToggle.interactable ? 
                (StopAndReverseToggle.isOn ?
                    LsStopAndReverseInProgress.GetLocalizedString() :
                    LsStopAndReverse.GetLocalizedString()) : 
                LsStopAndReverseNotAvailable.GetLocalizedString(Deps.ResearchController.GetResearchItem(ResearchController.Research.StopAndReverse).Title);

            bool isWaitingToArrive = false;
            bool isWaitingForReuse = false;

            // Ad hoc trains skip this check and never count as waiting. Other trains are waiting
            // if they appear in their first scheduled station's arrival or reuse queue.
            if (!Train.AdHoc) {
                var first = Train.FirstScheduled.Station;
                isWaitingToArrive = first.ArrivalWaitingTrains.Contains(Train);
                isWaitingForReuse = first.ReuseWaitingTrains.Contains(Train);
            }

            // The enter panel is shown only for a waiting train, and is hidden while the visit
            // editor is open.
            bool isJoinable = (isWaitingForReuse || isWaitingToArrive) && !VisitEditorPanel.IsShown();
            TrainEnterPanel.gameObject.SetActiveWithCheck(isJoinable);
            
            TrainAcceptableHint.gameObject.SetActiveWithCheck(
                !Train.OnBoard && 
                !isJoinable && 
                !Train.FinishedSchedule);
            TrainReuseHint.SetActiveWithCheck(false);
            // A missing last visit counts as not departed, so the stable hint stays hidden.
            TrainStableHint.SetActiveWithCheck(Train.StableAtTerminus && 
                                               (Train.LastVisited?.Departed ?? false) && 
                                               Train.FinishedSchedule);

            TrainSpeed.ShowSpeed(Train);

            // Attention: If you change the state texts you have to change the notification DummyClosed appropriately
            string state;
            // Priority of the state text: waiting to arrive, then waiting for reuse, then stop
            // reasons, then a control unit that is not in front, else empty.
            if (isWaitingToArrive) {
                state = LsTrainWaitingToArrive.GetLocalizedString();
            } else if (isWaitingForReuse) {
                state = LsTrainWaitingForReuse.GetLocalizedString();
            } else if (Train.StopReasons.Count > 0) {
                if (Train.GoingToCoachYard) 
                    state = LsTrainStateContract.GetLocalizedString();
                else {
                    state = Train.CurrentSpeed > 0 ? 
                        LsTrainStateStopping.GetLocalizedString() : 
                        LsTrainStateStopped.GetLocalizedString();
                    string additionalText = null;
                    // Only the first stop reason picks the suffix, even when the train has several
                    // reasons.
                    switch (Train.StopReasons.First()) {
                        case StopReason.AutoBlock:
                        case StopReason.Semaphore:
                            additionalText = LsTrainStateAtSemaphore.GetLocalizedString();
                            break;
                        case StopReason.Station:
                            additionalText = LsTrainStateAtStation.GetLocalizedString();
                            var visit = Train.LastVisited;
                            // Standing at a station, the text becomes the "at station" text
                            // followed by the station name and the time left. Example: visit.To
                            // 10:30 and current time 10:28 gives the name plus 2 minutes formatted
                            // by TimeMMSS. With no time left, only the name is shown.
                            if (visit != null && Train.CurrentSpeed == 0) {
                                state = additionalText; // remove " stopped / stopping"
                                var remaining = visit.To - TimeController.CurrentTime;
                                if (remaining.TotalMinutes > 0)
                                    additionalText = visit.Station.Name + " · " + StringUtils.TimeMMSS(remaining);
                                else
                                    additionalText =  visit.Station.Name ?? "";
                            }
                            break;
                        case StopReason.Train:
                            additionalText = LsTrainStateJoinTrains.GetLocalizedString();
                            break;
                        case StopReason.IncompleteSchedule:
                            additionalText = LsTrainStateIncompleteSchedule.GetLocalizedString();
                            break;
                        case StopReason.UnfinishedTrial:
                            additionalText = LsTrainStateUnfinishedTrial.GetLocalizedString();
                            break;
                        case StopReason.DestinationCoachYard:
                            additionalText = LsTrainStateDestinationCoachYard.GetLocalizedString();
                            break;
                        case StopReason.Reversing:
                            additionalText = LsTrainStateReversing.GetLocalizedString();
                            break;
                    }
                    // Reasons not listed leave additionalText null, so only "stopping" or
                    // "stopped" is shown.
                    if (additionalText != null) 
                        state += " " + additionalText;
                }
            } 
            else if (Train.LocoPushing) {
                state = LsTrainControlUnitNotInFront.GetLocalizedString();
            }
            else
                state = "";
            State.text = state;

            FocusToggle.isOn = Ctx.Deps.CameraController.FollowedTrain == Train;

            // On a change of train, the previous train's board representation is deselected before
            // lastTrain moves on, so only the current train stays selected.
            if (!Train.Equals(lastTrain)) {
                ClearTrainSelect();
                lastTrain = Train;
                ShowContract.interactable = Train.Contract != null;
            }

            // Reselects the board train every update while the train is on board, in case
            // something else deselected it.
            if (Train.OnBoard && !Train.BoardTrain.IsSelected)
                Train.BoardTrain.IsSelected = true;
        }

        /// <summary>
        /// Works on lastTrain rather than Train, because Reset clears Train before hiding.
        /// </summary>
        private void ClearTrainSelect() {
            if (lastTrain?.BoardTrain != null) 
                lastTrain.BoardTrain.IsSelected = false;
        }

        
        private void UpdateName(string name) => TrainName.text = name;

        
        [UsedImplicitly]
        public void ShuntingClicked() {
            if (Train == null)
                return;
            Train.ToggleShunting();
            // The toggle is re-read from the train, so it shows the mode the train actually ended
            // up in.
            Shunting.isOn = Train.OperationMode == OperationMode.Shunting;
        }
        
        [UsedImplicitly]
        public void ReverseClicked() {
            // Hides the tooltip on click, since its text may change with the new toggle state.
            ReverseTooltip.OnPointerExit(null);
            if (Train == null)
                return;
            // Passes the toggle's new value, which Unity has already changed when this runs.
            Train.ToggleReverse(ReverseToggle.isOn);
        }

        public void StopAndReverseClicked() {
            StopAndReverseTooltip.OnPointerExit(null);
            if (Train == null)
                return;
            Train.ToggleStopAndReverse(StopAndReverseToggle.isOn);
        }

        [UsedImplicitly]
        public void DeatachLocomotiveClicked() {
            if (Train == null)
                return;
            TrainController.DetachLocomotive(Train);
        }

        public void AdjustTimetableClicked() {
            if (Train == null)
                return;
            // The toggle's state after the click decides whether the editor opens or closes.
            if (AdjustTimetable.isOn) {
                VisitEditorPanel.Show();
            } else {
                VisitEditorPanel.Hide();
            }
        }
        
        public void ShowContractClicked() {
            GameButtons.ShowContract(Train.Contract);
        }
        
        public void FocusClicked() {
            if (FocusToggle.isOn)
                Ctx.Deps.CameraController.FollowTrain(Train);
            else
                Ctx.Deps.CameraController.StopFollowing();
        }
        
        [UsedImplicitly]
        public void ShowOriginCoachYardClicked() {
            // Returns quietly when the first scheduled station has no coach yard.
            var originYard = Train?.FirstScheduled.Station?.CoachYard;
            if (originYard == null)
                return;
            DetailPanel.ShowCoachYard(originYard);
        }
        
        [UsedImplicitly]
        public void ShowStablingCoachYardClicked() {
            if (Train?.LastScheduled?.Station?.CoachYard == null)
                return;
            DetailPanel.ShowCoachYard(Train.LastScheduled.Station.CoachYard);
        }

        public void TrainNameClicked() {
            Ctx.Deps.CameraController.FocusCameraToTrain(Train, false, false, false);
        }

        /// <summary>
        /// Clears the board highlight before Train is nulled, while the reference is still
        /// available.
        /// </summary>
        public void Reset() {
            if (Train != null && Train.BoardTrain != null && Train.BoardTrain.IsHighlighted)
                Train.BoardTrain.IsHighlighted = false;

            Train = null;
            
            if (Destinations != null)
                Destinations.Clear();
            
            // Reset local x position to 0 to set the panel back to its default position.
            // Changing this will only be used if the tutorial is displayed.
            GetComponent<RectTransform>().localPosition = new Vector3(0, GetComponent<RectTransform>().localPosition.y, GetComponent<RectTransform>().localPosition.z);
            
            // Hide calls OnHide, which deselects lastTrain's board train. EnsureNotBlinking then
            // runs after the panel is hidden.
            Hide();
            TrainEnterPanel.EnsureNotBlinking();
        }

        public void AllDestinationsClicked() {
            VisitEditorPanel.SetEditAll();
        }
    }
}
