/*
 * Panel for a train waiting to enter, where the player picks a station track for it or, for
 * reuse-type trains, dispatches it from the station's coach yard. SetItem stores the train and
 * wires the TrackSelector callbacks. Update then runs every frame: it points the selector at the
 * train's next station visit, picks which button group shows and syncs the reversed toggle. It
 * also enables the coach yard buttons and tooltips based on whether the yard exists and holds
 * trains of this type. The panel deactivates itself once the train is on board, when there is no
 * next visit, or after a track is chosen.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Hud.Detail;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud
{
    public class TrainEnterPanel : MonoBehaviour
    {
        private ContractController ContractController;

        public Train.Train Train { get; private set; }
        /// <summary>
        /// Reads Train, so it is only valid after SetItem; Update returns early while Train is
        /// null.
        /// </summary>
        private bool displayForReuse => Train.IsReuseType;

        private StationVisit currentStation;

        DetailPanel DetailPanel;

        public GameObject ArrivalGroup;
        public GameObject ReuseGroup;
        public Button DispatchFromCoachYardButton;
        public Toggle DispatchFromCoachYardReversedToggle;
        public Tooltip DispatchFromCoachYardTooltip;
        public Tooltip ShowCoachYardDetailTooltip;
        public Button ShowCoachYardButton;

        public TrackSelector TrackSelector;

        public bool Interactable
        {
            set
            {
                TrackSelector.Interactable = value;
                DispatchFromCoachYardButton.interactable = value;
            }
        }

        public CachedLocalizedString LsCoachYardMissingTooltip;
        public CachedLocalizedString LsCanDispatchTooltip;
        public CachedLocalizedString LsCannotDispatchTooltip;
        public CachedLocalizedString LsShowCoachYardDetailTooltip;

        void Awake()
        {
            DetailPanel = FindObjectOfType<DetailPanel>();
            ContractController = FindObjectOfType<ContractController>();
        }

        /// <summary>
        /// Update visibility of station buttons based on where train is asking to dock.
        /// </summary>
        void Update()
        {
            if (Train == null)
            {
                return;
            }
            
            currentStation = Train.NextStationVisit();
            
            // Deactivating stops further Update calls until the panel is shown again.
            if (Train.OnBoard || currentStation == null)
            {
                gameObject.SetActive(false);
                return;
            }
            
            if (currentStation != null)
                TrackSelector.Station = currentStation.Station;
            
            // Exactly one of the two groups is visible, chosen by the train's reuse type.
            ReuseGroup.SetActive(displayForReuse);
            ArrivalGroup.SetActive(!displayForReuse);

            // First and Last throw on an empty vehicle list, so the train must have at least one
            // vehicle here.
            var bothSidesLoco = Train.Vehicles.First() is Locomotive && Train.Vehicles.Last() is Locomotive;
            DispatchFromCoachYardReversedToggle.gameObject.SetActive(!bothSidesLoco);
            // The toggle reflects Train.LocoPushing. It is set without notification, because its
            // change event reverses the vehicles.
            DispatchFromCoachYardReversedToggle.SetIsOnWithoutNotify(Train.LocoPushing);

            // Coach yard controls only concern reuse trains, so the rest is skipped for the
            // others.
            if (!displayForReuse)
            {
                return;
            }

            if (CurrentStationHasCoachYard())
            {
                ShowCoachYardButton.interactable = true;
                ShowCoachYardDetailTooltip.Text = LsShowCoachYardDetailTooltip.GetLocalizedString();
                if (CurrentCoachYardHasTrains())
                {
                    DispatchFromCoachYardButton.interactable = true;
                    DispatchFromCoachYardTooltip.Text = LsCanDispatchTooltip.GetLocalizedString();
                }
                else
                {
                    DispatchFromCoachYardButton.interactable = false;
                    DispatchFromCoachYardTooltip.Text = LsCannotDispatchTooltip.GetLocalizedString();
                }
            }
            else
            {
                DispatchFromCoachYardButton.interactable = false;
                ShowCoachYardButton.interactable = false;
                DispatchFromCoachYardTooltip.Text = LsCoachYardMissingTooltip.GetLocalizedString();
                ShowCoachYardDetailTooltip.Text = LsCoachYardMissingTooltip.GetLocalizedString();
            }
        }

        private bool CurrentCoachYardHasTrains()
        {
            // Reads CoachYard without a null check, so callers test CurrentStationHasCoachYard
            // first, as Update and the dispatch handler do.
            return currentStation.Station.CoachYard.StoredTrainsCount[Train.TrainType] > 0;
        }

        private bool CurrentStationHasCoachYard()
        {
            return currentStation.Station.CoachYard != null;
        }

        public void SetItem(Train.Train item)
        {
            Train = item;

            // Running Update at once sets the station and groups before the next frame, and hides
            // the panel immediately if the train is already on board.
            Update();

            TrackSelector.Init(
                (stationTrack, trackNumber) =>
                {
                    // Whether a track accepts the train depends only on the track; the track
                    // number argument is not used.
                    return stationTrack.CanAcceptTrain();
                },
                (trackNr) =>
                {
                    // The highlighted track is the platform of the train's first scheduled stop,
                    // so the selector blinks the planned platform.
                    var station = Train.FirstScheduled;
                    return station.Platform != null && station.Platform.StationNumber == trackNr;
                },
                
                (int trackNr) =>
                {
                    // After spawning on the chosen track, the routing selection is cleared and the
                    // panel closes.
                    Ctx.Deps.GameControllers.TrainSpawnController.SpawnManuallyAcceptedTrainInStation(Train, trackNr);
                    
                    Ctx.Deps.GameControllers.RoutingController.ClearSelection();

                    gameObject.SetActive(false);
                }
            );
        }

        [UsedImplicitly]
        public void DispatchTrainFromCoachYardClicked()
        {
            // These guards repeat Update's conditions, so a spawn is attempted only for a reuse
            // train at a station whose coach yard holds trains of its type.
            if (!Train.IsReuseType)
            {
                return;
            }

            if (!CurrentStationHasCoachYard())
            {
                return;
            }
            
            if (!CurrentCoachYardHasTrains())
            {
                return;
            }
            
            
            // Passes whether the secondary modifier key is held to the spawn controller.
            Ctx.Deps.GameControllers.TrainSpawnController.SpawnTrainInCoachYard(Train, currentStation.Station.CoachYard, Ctx.Deps.InputController.SecondaryModifKeyPressed());
        }

        [UsedImplicitly]
        public void DispatchFromCoachYardReversedToggled()
        {
            if (!Train.IsReuseType)
            {
                return;
            }

            if (!CurrentStationHasCoachYard())
            {
                return;
            }
            
            // Reverses the vehicle order in place, then lets ContractController adjust for it.
            // Update later sets the toggle from LocoPushing without notification, so this handler
            // is not called again by that sync.
            Train.Vehicles.Reverse();
            
            ContractController.ApplyVehiclesReversingAdjustment(Train);
        }

        [UsedImplicitly]
        public void ShowOriginCoachYardDetailClicked()
        {
            // Checks the contract's reuse flag rather than the train's, and returns for a train
            // without a contract.
            if (Train.Contract?.IsReuseType != true)
            {
                return;
            }

            if (!CurrentStationHasCoachYard())
            {
                return;
            }
            
            
            DetailPanel.ShowCoachYard(currentStation.Station.CoachYard);
        }

        public void EnsureNotBlinking()
        {
            TrackSelector.EnsureNotBlinking();
        }
    }
}
