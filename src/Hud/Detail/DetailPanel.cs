/*
 * Sends selection requests for trains, stations, contracts and railroad nodes to the HUD's detail
 * sub-panels, showing the chosen one and hiding the others. Awake subscribes to the level-start
 * event, the train-disposal event and the empty primary action, and OnDestroy removes all three.
 * On level start it applies the scoring-model display rules and picks a station to focus. The
 * Enabled flag gates every Show method and Overview. In the editor, the left panel can be
 * maximized by reparenting the right panel, and the sizes captured in Awake restore it.
 */
using System.Linq;
using Game.Controller;
using Game.Hud.Detail.EditorTimetable;
using Game.Hud.Detail.NodePanel;
using Game.Hud.Detail.Overview;
using Game.Hud.Detail.StationPanel;
using Game.Hud.Detail.TrainPanel;
using UnityEngine;
using Game.Context;
using Game.Time;
using JetBrains.Annotations;
using Utils;
using UnityEngine.UI;
using TMPro;
using Game.Level;

namespace Game.Hud.Detail
{
    public class DetailPanel : AbstractUiView
    {
        public ICameraController CameraController;
        public TimetablePanel TimetablePanel;
        public OverviewPanel OverviewPanel;
        public TrainDetail TrainDetail;
        public StationDetail StationDetail;
        public NodeDetailPanel NodeDetailPanel;
        public FMODUnity.StudioEventEmitter NothingClickedSound;
        public TimeInfo PanelTime;

        /// <summary>
        /// Local position of PanelTime, captured in Awake. ShowUselessDetails moves PanelTime back
        /// here after HideUselessDetails has moved it to the origin.
        /// </summary>
        private Vector3 panelTimeAwakePosition;

        /// <summary>
        /// Checked at the top of every Show method and of Overview: when false, they return without
        /// changing any panel. RushHour levels set it to false in DefaultDisplayOfUselessDetails.
        /// </summary>
        public bool Enabled = true;

        public enum Panel
        {
            Null,
            Train,
            Contract
        }

        [Header("Used in game only")]
        public GameObject LeftPanelGo;
        public GameObject RightPanelGo;
        public GameObject UIConfigurationPanelGo;

        [Header("Used in editor only")]
        public LayoutElement PanelLeft;
        public LayoutElement PanelRight;
        public Transform PanelFarLeft;
        public Timeline StationDetailTimeline;

        /// <summary>
        /// Value of Enabled at Awake. Levels other than RushHour restore it, so a RushHour level
        /// does not leave the panel disabled for the next level.
        /// </summary>
        private bool startsEnabled;
        /// <summary>
        /// Holds only StationDetail and NodeDetailPanel, so HideDetails never touches TrainDetail
        /// or OverviewPanel. Those two are switched by UpdateTrainDetail and Overview.
        /// </summary>
        private AbstractUiView[] panels;
        /// <summary>
        /// Preferred size of PanelLeft, read in Awake before any maximizing and written back by
        /// Standard. It stays at zero when either editor layout element is unassigned.
        /// </summary>
        private float leftWidth;
        private float leftHeight;

        public float MaximizeWidth;
        public float MaximizeHeight;

        protected override void Awake()
        {
            base.Awake();
            this.CameraController = Deps.CameraController;
            if (TrainDetail == null)
            {
                Debug.Log("You should see this only during TEST.");
            }

            panels = new AbstractUiView[]
            {
                StationDetail, NodeDetailPanel
            };
            if (PanelLeft != null && PanelRight != null)
            {
                leftWidth = PanelLeft.preferredWidth;
                leftHeight = PanelLeft.preferredHeight;
            }

            if (PanelTime != null)
            {
                panelTimeAwakePosition = PanelTime.transform.localPosition;
            }

            startsEnabled = Enabled;

            // Each subscription here has a matching removal in OnDestroy, so a destroyed panel is
            // not called back.
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, LevelStarted, false);
            Deps.EventManager.StartListening(Deps.EventManager.TrainDisposed, TrainDisposed, false);

            Deps.EventManager.EmptyPrimaryAction += Hide;
        }

        private void OnDestroy()
        {
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, LevelStarted);
            Deps.EventManager.StopListening(Deps.EventManager.TrainDisposed, TrainDisposed);

            Deps.EventManager.EmptyPrimaryAction -= Hide;
        }

        /// <summary>
        /// Applies the scoring-model display rules first. It then focuses the first scheduled
        /// station of the last train the timetable returns, falls back to the first bought station,
        /// and hides the detail panels when neither exists. It does nothing when no game
        /// controllers exist.
        /// </summary>
        private void LevelStarted(object[] args)
        {
            if (Ctx.Deps.GameControllers == null)
            {
                return;
            }
            DefaultDisplayOfUselessDetails();

            var lastScheduledTrain = Ctx.Deps.GameControllers.Timetable.GetScheduledTrains().LastOrDefault();
            var stationToFocus = lastScheduledTrain != null
                ? lastScheduledTrain.FirstScheduled.Station
                : Ctx.Deps.GameControllers.BuyController.BoughStations.FirstOrDefault();
            if (stationToFocus == null)
            {
                HideDetails();
            }
            else
            {
                this.ShowStation(stationToFocus, false);
            }
        }

        /// <summary>
        /// RushHour levels hide the side panels and the configuration panel, move the time display
        /// to its origin and disable the whole detail panel. Other levels show them again and
        /// restore the Enabled value captured in Awake.
        /// </summary>
        public void DefaultDisplayOfUselessDetails()
        {
            if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                HideUselessDetails();
                Enabled = false; 
            }
            else
            {
                ShowUselessDetails();
                Enabled = startsEnabled;
            }
        }

        public void HideUselessDetails()
        {
            PanelTime.transform.localPosition = Vector3.zero;
            LeftPanelGo.SetActiveWithCheck(false);
            RightPanelGo.SetActiveWithCheck(false);
            UIConfigurationPanelGo.SetActiveWithCheck(false);
        }

        public void ShowUselessDetails()
        {
            PanelTime.transform.localPosition = panelTimeAwakePosition;
            LeftPanelGo.SetActiveWithCheck(true);
            RightPanelGo.SetActiveWithCheck(true);
            UIConfigurationPanelGo.SetActiveWithCheck(true);
        }

        /// <summary>
        /// If TrainDetail is showing the disposed train (the first event argument), the panel falls
        /// back to the overview. Nothing happens when TrainDetail is hidden.
        /// </summary>
        private void TrainDisposed(object[] args)
        {
            if (!TrainDetail.IsShown())
            {
                return;
            }

            var train = (Train.Train) args[0];
            if (TrainDetail.Train != null && TrainDetail.Train.Equals(train))
            {
                this.Overview();
            }
        }

        /// <summary>
        /// Hides each entry of panels except butThis; with no argument, both are hidden. Used by
        /// ShowStation and the node methods so that only the newly selected panel stays visible.
        /// </summary>
        private void HideDetails(AbstractUiView butThis = null)
        {
            foreach (var panel in panels)
            {
                if (butThis != null && panel == butThis)
                {
                    continue;
                }

                panel.Hide();
            }
        }

        /// <summary>
        /// Replaces the overview with TrainDetail for this train. By default it also selects the
        /// station chosen by TrainDetail's destinations, if there is one, and raises the shown
        /// event after both panels are updated.
        /// </summary>
        public void ShowTrain(Train.Train train, bool showStation = true)
        {
            if (!Enabled)
            {
                return;
            }

            TrainDetail.DisplayTrain(train);
            UpdateTrainDetail();
            if (showStation && TrainDetail.Destinations.StationToFocus != null)
            {
                // Passing false stops ShowStation from opening a waiting train, which would call
                // back into ShowTrain and recurse between the two methods.
                this.ShowStation(TrainDetail.Destinations.StationToFocus, false);
            }

            Deps.EventManager.TriggerEvent(Deps.EventManager.TrainDetailShown, train);
        }

        private void UpdateTrainDetail()
        {
            OverviewPanel.Hide();
            TrainDetail.Show();
            TrainDetail.ForceUpdate();
        }

        /// <summary>
        /// Replaces the train detail with the overview. The null checks let it run when either
        /// panel is unassigned, and the station and node panels are left as they are.
        /// </summary>
        public void Overview()
        {
            if (!Enabled)
            {
                return;
            }

            if (this.OverviewPanel != null)
            {
                OverviewPanel.Show();
            }

            if (this.TrainDetail != null)
            {
                TrainDetail.Hide();
            }
        }

        public void ShowContract(Contract.Contract contract)
        {
            if (!Enabled)
            {
                return;
            }
            ShowStation(contract.Origin.Station, false);
        }

        /// <summary>
        /// Hides the node panel, shows StationDetail for the station and, by default, opens the
        /// station's first waiting train. With focusStationOnDouble set, selecting the station that
        /// is already shown moves the camera to it, for example when the same station is selected
        /// twice in a row.
        /// </summary>
        public void ShowStation(Railroad.Station station, bool showTrainDetail = true, bool focusStationOnDouble = false)
        {
            if (!Enabled)
            {
                return;
            }

            if (focusStationOnDouble && StationDetail.gameObject.activeSelf && StationDetail.Station.Equals(station))
            {
                this.CameraController.FocusToStation(station, false, false, -1f);
            }

            HideDetails(butThis: StationDetail);

            StationDetail.Show();
            StationDetail.Station = station;

            if (showTrainDetail)
            {
                // Only the first waiting train is opened. ShowTrain gets false so that it does not
                // reselect this station.
                if (station.WaitingTrains.Count > 0)
                {
                    var train = station.WaitingTrains.First();
                    if (train != null)
                    {
                        ShowTrain(train, false);
                    }
                }
            }

            // In the editor, the timetable adjustment toggle is switched off whenever a station is
            // selected.
            if (Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                TrainDetail.AdjustTimetable.isOn = false;
            }

            Deps.EventManager.TriggerEvent(Deps.EventManager.StationDetailShown, station);
        }

        /// <summary>
        /// Tunnels, track accessories, tracks, switches, freight platforms and coach yards follow
        /// the same steps as this method: hide StationDetail, show NodeDetailPanel, then hand it
        /// the node. Track accessories also raise a shown event.
        /// </summary>
        public void ShowSemaphore(Railroad.Semaphore semaphore)
        {
            if (!Enabled)
            {
                return;
            }
            HideDetails(NodeDetailPanel);

            NodeDetailPanel.Show();
            NodeDetailPanel.ShowSemaphore(semaphore);
        }

        public void ShowTunnel(Railroad.Tunnel tunnel)
        {
            if (!Enabled)
            {
                return;
            }
            HideDetails(NodeDetailPanel);

            NodeDetailPanel.Show();
            NodeDetailPanel.ShowTunnel(tunnel);
        }

        public void ShowTrackAccessory(Railroad.TrackAccessory trackAccessory)
        {
            if (!Enabled)
            {
                return;
            }
            HideDetails(NodeDetailPanel);

            NodeDetailPanel.Show();
            NodeDetailPanel.ShowTrackAccessory(trackAccessory);
            Deps.EventManager.TriggerEvent(Deps.EventManager.TrackAccessoryDetailShown, trackAccessory);
        }
        
        public void ShowTrack(Railroad.Track track)
        {
            if (!Enabled)
            {
                return;
            }
            HideDetails(NodeDetailPanel);

            NodeDetailPanel.Show();
            NodeDetailPanel.ShowTrack(track);
        }

        public void ShowSwitch(Railroad.Switch swic)
        {
            if (!Enabled)
            {
                return;
            }
            HideDetails(NodeDetailPanel);

            NodeDetailPanel.Show();
            NodeDetailPanel.ShowSwitch(swic);
        }

        public void ShowFreightPlatform(FreightPlatform freightPlatform)
        {
            if (!Enabled)
            {
                return;
            }
            HideDetails(NodeDetailPanel);

            NodeDetailPanel.Show();
            NodeDetailPanel.ShowFreightPlatform(freightPlatform);
        }

        public void ShowCoachYard(CoachYard coachYard)
        {
            if (!Enabled)
            {
                return;
            }
            HideDetails(NodeDetailPanel);

            NodeDetailPanel.Show();
            NodeDetailPanel.ShowCoachYard(coachYard);
        }

        [UsedImplicitly]
        public void ShowContractForDisplayedTrain()
        {
        }

        /// <summary>
        /// Runs on an empty primary action. The sound plays even when Enabled is false, but the
        /// switch to the overview is gated by Enabled.
        /// </summary>
        public void Hide()
        {
            NothingClickedSound.Play();
            Overview();
        }

        public void Reset()
        {
            TrainDetail.Reset();
            StationDetail.Reset();
            NodeDetailPanel.Clear();
        }

        public void ToggleMaximizeLeft()
        {
            if (IsMaximized())
            {
                Standard();
            }
            else
            {
                MaximizeLeft();
            }
        }

        /// <summary>
        /// The state comes from the layout rather than a flag: PanelRight sits under PanelFarLeft
        /// when maximized and under this object otherwise.
        /// </summary>
        public bool IsMaximized()
        {
            return PanelRight.transform.parent != this.transform;
        }

        public void MaximizeLeft()
        {
            MoveStationPanel(true);

            PanelLeft.preferredWidth = MaximizeWidth;
            PanelLeft.preferredHeight = MaximizeHeight;
        }

        /// <summary>
        /// True moves the right panel to the front of PanelFarLeft. False returns it under this
        /// object at sibling index 1, after the first child. Passing false to SetParent keeps the
        /// local transform, so the layout positions the panel.
        /// </summary>
        private void MoveStationPanel(bool wasMaximized)
        {
            if (wasMaximized)
            {
                PanelRight.transform.SetParent(PanelFarLeft.transform, false);
                PanelRight.transform.SetSiblingIndex(index: 0);
                return;
            }

            PanelRight.transform.SetParent(this.transform, false);
            PanelRight.transform.SetSiblingIndex(index: 1);
        }

        /// <summary>
        /// Reverses MaximizeLeft: puts the right panel back, reactivates the left panel and
        /// restores the size captured in Awake.
        /// </summary>
        public void Standard()
        {
            MoveStationPanel(false);
            PanelLeft.gameObject.SetActive(true);

            PanelLeft.preferredWidth = leftWidth;
            PanelLeft.preferredHeight = leftHeight;
        }
    }
}
