/*
 * Edits an automatic-signal sensor node from the HUD: its controlling semaphore, its station for
 * arrival sensors, its default platform or per-platform setup, and the routes a routing sensor
 * gives trains. SetNode binds the sensor and primes the selectors. The selector callbacks
 * (SemaphoreSelected, StationSelected and the route handlers) write the choice straight into the
 * sensor and then call CheckErrors. CheckErrors both validates the setup and rebuilds whichever
 * detail area fits the sensor kind. The sensor fields are shared by every handler, so SetNode has
 * to run before Show or any callback, and interlocking or research events re-run the same checks
 * while the panel is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Automation;
using Game.Board;
using Game.Board.Sensor;
using Game.Context;
using Game.Contract;
using Game.Railroad;
using Game.Railroad.Sensor;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Game.Hud.NodePanel
{
    /// <summary>
    /// Node detail panel for AutoSignalSensor nodes and their subtypes; which sub-areas it shows
    /// depends on the runtime type of the bound sensor and on completed research.
    /// </summary>
    public class AutoSignalSensorDetailPanel : MonoBehaviour, INodeDetail
    {
        public SelectObject SelectSemaphore;
        public SelectObject SelectStation;
        public TextMeshProUGUI Error;
        public TextMeshProUGUI SelectLabel;
        /// <summary>
        /// Bound sensor, set by SetNode and read by every handler below.
        /// </summary>
        private AutoSignalSensor autoSignalSensor;
        /// <summary>
        /// Same object as autoSignalSensor when it is a TwoSignalsSensor, otherwise null; it
        /// separates sensors with fixed east/west semaphores from those with one user-chosen
        /// semaphore.
        /// </summary>
        private TwoSignalsSensor twoSignalsSensor;

        [Header("Arrival sensor")]
        public GameObject ArrivalSensorDetail;

        public TextMeshProUGUI PlatformsLabel;
        public TMP_Dropdown DefaultPlatform;

        [Header("Arrival sensor advanced config")]
        public GameObject PlatformConfigurationItemPrefab;

        public GameObject NormalArrivalSensorConfigPanel;
        public GameObject AdvancedArrivalSensorConfigPanel;
        public MultiTargetToggle AdvancedArrivalSensorConfigToggle;
        public SensorPlatformConfigurationItemList sensorPlatformConfigurationItemList;

        [Header("Routing sensor")]
        public GameObject RoutingSensorDetail;

        public MultiTargetButton AddRoutingItemButton;
        public SelectObject FinishedScheduleRoute;
        public SelectObject OtherRoute;

        [Header("Routing sensor advanced config")]
        public TMP_Dropdown RoutingSensorAdvancedDropdown;

        public SensorRouteItemList RoutingSensorConfigList;

        [Header("Copy paste")]
        public MultiTargetButton CopyButton;

        public MultiTargetButton PasteButton;
        public MultiTargetButton PasteAllButton;


        [Header("Localization")]
        public CachedLocalizedString LsStationNotReachable;

        public CachedLocalizedString LsSelectAutoSignal;
        public CachedLocalizedString LsPlatformSignalNotAuto;
        public CachedLocalizedString LsAutoBlockSignalNotAuto;
        public CachedLocalizedString LsDefaultPlatformUnreachable;
        public CachedLocalizedString LsNone;
        public CachedLocalizedString LsResetConfig;
        public CachedLocalizedString LsResetToSimpleConfig;
        public CachedLocalizedString LsContinue;
        public CachedLocalizedString LsCancel;

        public void SetNode(Node node)
        {
            // The hard cast throws on any node that is not an AutoSignalSensor, so this panel must
            // only be given such nodes.
            autoSignalSensor = (AutoSignalSensor)node;
            twoSignalsSensor = autoSignalSensor as TwoSignalsSensor;
            SelectSemaphore.Reset();
            SelectStation.Reset();
            Error.gameObject.SetActive(false);
            // Both detail areas start hidden; CheckErrors reveals the matching one only once the
            // sensor passes validation.
            RoutingSensorDetail.gameObject.SetActive(false);
            ArrivalSensorDetail.gameObject.SetActive(false);
            SelectSemaphore.gameObject.SetActive(true);
            // Shows the board connector while the panel is bound; OnDisable hides it again.
            ChangeSensorConnectorVisibility(autoSignalSensor, true);
            if (twoSignalsSensor != null)
            {
                // A two-signal sensor's semaphores are not chosen here, so the selector just
                // displays the east one, or the west one when east is null, and is then hidden.
                SelectSemaphore.OnNodeSelected(twoSignalsSensor.SemaphoreEast != null ? twoSignalsSensor.SemaphoreEast : twoSignalsSensor.SemaphoreWest, false);
                SelectSemaphore.gameObject.SetActive(false);
            }
            else
            {
                // A sensor without a semaphore starts in selection mode so the user is prompted to
                // pick one.
                if (autoSignalSensor.Semaphore != null) { SelectSemaphore.OnNodeSelected(autoSignalSensor.Semaphore, false); }
                else SelectSemaphore.Select();
            }

            if (autoSignalSensor is ArrivalSensor)
            {
                SelectStation.gameObject.SetActive(true);
                if (((ArrivalSensor)autoSignalSensor).Station != null)
                {
                    SelectStation.OnStationSelected(((ArrivalSensor)autoSignalSensor).Station, false);
                }
            }
            else
            {
                SelectStation.gameObject.SetActive(false);

                // Only non-arrival sensors reach this branch, and only routing sensors get their
                // route list bound.
                if (autoSignalSensor is RoutingSensor routingSensor)
                {
                    RoutingSensorConfigList.ShownRoutingSensor = routingSensor;
                    // Null selects the base configuration view rather than a per-train-type
                    // override; CheckErrors and the advanced dropdown read this same value.
                    RoutingSensorConfigList.ShownTrainTypeOverride = null;
                }
            }

            SelectLabelUpdate();
        }

        public void Show()
        {
            gameObject.SetActiveWithCheck(true);
            // The advanced arrival toggle needs both the research and an arrival sensor.
            AdvancedArrivalSensorConfigToggle.gameObject.SetActiveWithCheck(Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AdvancedArrivalSensor) && autoSignalSensor is ArrivalSensor);
            // The advanced routing dropdown is hidden for DepartureSensor even though it is a
            // RoutingSensor, and it also needs the research.
            RoutingSensorAdvancedDropdown.gameObject.SetActiveWithCheck(Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AdvancedRoutingSensor) && autoSignalSensor is RoutingSensor && !(autoSignalSensor is DepartureSensor));
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            // Subscribing on enable and unsubscribing on disable keeps a hidden panel from
            // reacting to game events.
            Ctx.Deps.EventManager.InterlockingChanged += InterlockingChanged;
            Ctx.Deps.EventManager.ResearchCompleted += ResearchCompleted;
        }

        private void OnDisable()
        {
            ChangeSensorConnectorVisibility(autoSignalSensor, false);
            Ctx.Deps.EventManager.InterlockingChanged -= InterlockingChanged;
            Ctx.Deps.EventManager.ResearchCompleted -= ResearchCompleted;
        }

        private void ChangeSensorConnectorVisibility(Node node, bool hasToShowConnector)
        {
            // Only board nodes of type BoardAutoSignalSensor have a connector; any other node, or
            // none, leaves the board untouched.
            if (node.GetBoardNode() == null || !(node.GetBoardNode() is BoardAutoSignalSensor boardNode))
            {
                return;
            }

            boardNode.ConnectorVisible = hasToShowConnector;
            // Refresh is needed so the board redraws with the new connector state.
            boardNode.Refresh();
        }

        private void InterlockingChanged()
        {
            // Interlocking changes can make the signal or the station reachability valid or
            // invalid, so the full validation and detail rebuild runs again.
            CheckErrors();
        }

        private void ResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            // Applies the same visibility rules as Show when the research finishes while the panel
            // is open.
            if (researchItem.Research == ResearchController.Research.AdvancedArrivalSensor)
            {
                AdvancedArrivalSensorConfigToggle.gameObject.SetActiveWithCheck(autoSignalSensor is ArrivalSensor);
            }
            else if (researchItem.Research == ResearchController.Research.AdvancedRoutingSensor)
            {
                RoutingSensorAdvancedDropdown.gameObject.SetActiveWithCheck(autoSignalSensor is RoutingSensor && !(autoSignalSensor is DepartureSensor));
            }
        }

        public void SemaphoreSelected()
        {
            // Details are hidden first and only come back if CheckErrors passes below.
            RoutingSensorDetail.gameObject.SetActive(false);
            ArrivalSensorDetail.gameObject.SetActive(false);
            // Two-signal sensors keep their own semaphores, so only single-semaphore sensors take
            // the selector's choice.
            if ((autoSignalSensor is TwoSignalsSensor) == false)
            {
                Semaphore semaphore = (Semaphore)SelectSemaphore.SelectedNode;
                autoSignalSensor.Semaphore = semaphore;
                autoSignalSensor.GetBoardNode().Refresh();
            }

            // While the setup is incomplete no error is shown. An arrival sensor still lacking a
            // station moves the user on to station picking, and StationSelected prompts for a
            // missing semaphore the same way, so the two selections chain in either order.
            if (!SelectLabelUpdate())
            {
                Error.gameObject.SetActive(false);
                ArrivalSensor arrivalSensor = autoSignalSensor as ArrivalSensor;
                if (arrivalSensor != null && arrivalSensor.Station == null)
                {
                    SelectStation.Select();
                }
            }
            else
            {
                CheckErrors();
            }
        }

        public void StationSelected()
        {
            ArrivalSensorDetail.gameObject.SetActive(false);
            // Hard cast: this callback is only wired to the station selector, which SetNode shows
            // only for arrival sensors.
            ArrivalSensor arrivalSensor = (ArrivalSensor)autoSignalSensor;
            arrivalSensor.Station = SelectStation.SelectedStation;

            arrivalSensor.GetBoardNode().Refresh();
            if (!SelectLabelUpdate())
            {
                Error.gameObject.SetActive(false);
                if (arrivalSensor.Semaphore == null)
                {
                    SelectSemaphore.Select();
                }
            }
            else
            {
                CheckErrors();
            }
        }

        public void OnFinishedScheduleRouteSelect()
        {
            // Route picking needs a routing controller and a valid signal; otherwise the selector
            // is reset at once and no selection mode starts.
            if (Ctx.Deps.GameControllers.RoutingController == null || !autoSignalSensor.IsSignalOk())
            {
                FinishedScheduleRoute.Deselect();
                return;
            }

            // Destinations are marked before selection mode starts so the user can pick among
            // them.
            UpdatePossibleDestinations();
            // The callback passed here is the two-argument overload below, which the input
            // controller calls with the picked connection.
            Ctx.Deps.GameControllers.RoutingInputController.SetSelectingConnection(OnFinishedScheduleRouteSelected, true);
        }

        public void OnFinishedScheduleRouteDeselect()
        {
            OnRouteDeselect();
        }

        /// <summary>
        /// This function is used by the SelectObject to call the FinishedScheduleRouteSelected.
        /// The connection was by the RoutingController no need to cancel the selection
        /// </summary>
        /// <param name="connection">Connection that was selected</param>
        /// <param name="useNull">If null connections should be used</param>
        public void OnFinishedScheduleRouteSelected(Connection connection, bool useNull)
        {
            // A null connection is ignored unless the caller asks for it, so an empty pick does
            // not clear the stored route.
            if (!useNull && connection == null)
            {
                return;
            }

            OnFinishedScheduleRouteSelected(connection);
        }

        /// <summary>
        /// This function is called when the FinishedScheduleRoute has been selected. The provided connection is null when none is selected.
        /// </summary>
        /// <param name="connection">Selected connection</param>
        public void OnFinishedScheduleRouteSelected(Connection connection)
        {
            // Leaves selection mode on the selector first; it is then refilled with the result at
            // the end of this method.
            FinishedScheduleRoute.DeselectFromCallback();
            // Resetting or re-showing on a non-routing sensor still clears the selector but
            // changes nothing else.
            if (!(autoSignalSensor is RoutingSensor routingSensor) )
            {
                return;
            }

            // Writes to the configuration currently shown in the list: the base one when the
            // override is null, otherwise that train type's override.
            routingSensor.UpdateFinishedScheduleRoute(connection, RoutingSensorConfigList.ShownTrainTypeOverride);
            routingSensor.NewRouteSelected();
            // Clears the destination highlighting started by UpdatePossibleDestinations.
            Ctx.Deps.GameControllers.RoutingController.ClearSelection(false, null);
            FinishedScheduleRoute.OnNodeSelected(connection, true);

            // Update other means of routing menu item button state.
            this.RoutingSensorConfigList.UpdateUnmanagedItems();
        }

        public void OnFinishedScheduleRouteReset()
        {
            // Passing null goes straight to the one-argument overload, so the route is cleared
            // rather than ignored.
            OnFinishedScheduleRouteSelected(null);
        }

        public void OnOtherRouteSelect()
        {
            // Same guard as the finished-schedule route: without a controller or a valid signal
            // the selector is reset.
            if (Ctx.Deps.GameControllers.RoutingController == null || !autoSignalSensor.IsSignalOk())
            {
                OtherRoute.Deselect();
                return;
            }

            UpdatePossibleDestinations();
            Ctx.Deps.GameControllers.RoutingInputController.SetSelectingConnection(OnOtherRouteSelected, true);
        }

        public void OnOtherRouteDeselect()
        {
            OnRouteDeselect();
        }

        public void OnOtherRouteReset()
        {
            OnOtherRouteSelected(null);
        }

        /// <summary>
        /// This function is used by the SelectObject to call the OtherRouteSelected.
        /// The connection was by the RoutingController no need to cancel the selection
        /// </summary>
        /// <param name="connection">Connection that was selected</param>
        /// <param name="useNull">If null connections should be used</param>
        public void OnOtherRouteSelected(Connection connection, bool useNull)
        {
            // Same null filtering as OnFinishedScheduleRouteSelected(Connection, bool).
            if (!useNull && connection == null)
            {
                return;
            }

            OnOtherRouteSelected(connection);
        }

        /// <summary>
        /// This function is called when the OtherRoute has been selected. The provided connection is null when none is selected.
        /// </summary>
        /// <param name="connection">Selected connection</param>
        public void OnOtherRouteSelected(Connection connection)
        {
            // Mirrors the finished-schedule handler, but writes the route used for trains covered
            // by the other-route setting.
            OtherRoute.DeselectFromCallback();
            if (!(autoSignalSensor is RoutingSensor routingSensor))
            {
                return;
            }

            routingSensor.UpdateOtherRoute(connection, RoutingSensorConfigList.ShownTrainTypeOverride);
            routingSensor.NewRouteSelected();
            Ctx.Deps.GameControllers.RoutingController.ClearSelection(false, null);
            OtherRoute.OnNodeSelected(connection, true);

            // Update other means of routing menu item button state.
            RoutingSensorConfigList.UpdateUnmanagedItems();
        }

        /// <summary>
        /// Marks the possible route destinations reachable from the sensor's semaphores.
        /// </summary>
        private void UpdatePossibleDestinations()
        {
            if (twoSignalsSensor != null)
            {
                // For two-signal sensors only semaphores of type Auto are offered, and each of
                // east and west is checked on its own, so one or both may contribute.
                if (twoSignalsSensor.SemaphoreEast != null && twoSignalsSensor.SemaphoreEast.Type == Semaphore.SemaphoreType.Auto)
                {
                    Ctx.Deps.GameControllers.RoutingController.AddPossibleDestinations(twoSignalsSensor.SemaphoreEast, true);
                }
                if (twoSignalsSensor.SemaphoreWest != null && twoSignalsSensor.SemaphoreWest.Type == Semaphore.SemaphoreType.Auto)
                {
                    Ctx.Deps.GameControllers.RoutingController.AddPossibleDestinations(twoSignalsSensor.SemaphoreWest, true);
                }
            }
            else
            {
                // Single-semaphore sensors add their semaphore without a type check; the callers
                // have already required IsSignalOk.
                Ctx.Deps.GameControllers.RoutingController.AddPossibleDestinations(autoSignalSensor.Semaphore, true);
            }
        }

        /// <summary>
        /// Ends a route pick that was cancelled on the selector.
        /// </summary>
        private void OnRouteDeselect()
        {
            if (Ctx.Deps.GameControllers.RoutingController == null)
            {
                return;
            }

            // In case the user changed the station without selecting a new route then the destination stations need to be reset.
            Ctx.Deps.GameControllers.RoutingInputController.SetSelectingConnection(null, true);
            // The input controller is given a null callback first, so no later pick reaches this
            // panel, and then the highlighted destinations are cleared.
            Ctx.Deps.GameControllers.RoutingController.ClearSelection(false, null);
        }

        /// <summary>
        /// Returns whether the sensor has all its required links and shows the "select" hint label
        /// only while it does not. An arrival sensor needs both semaphore and station, a two-signal
        /// sensor always counts as complete, and any other sensor needs its semaphore.
        /// </summary>
        private bool SelectLabelUpdate()
        {
            bool show;
            if (autoSignalSensor is ArrivalSensor arrivalSensor)
            {
                show = autoSignalSensor.Semaphore != null && arrivalSensor.Station != null;
            }
            else if (autoSignalSensor is TwoSignalsSensor)
            {
                show = true;
            }
            else
            {
                show = autoSignalSensor.Semaphore != null;
            }

            SelectLabel.gameObject.SetActive(!show);
            return show;
        }

        /// <summary>
        /// Validates the sensor, sets the error text and rebuilds the detail area for its type;
        /// returns true when an error is shown.
        /// </summary>
        private bool CheckErrors()
        {
            bool hasError = false;
            if (!autoSignalSensor.IsSignalOk())
            {
                // The message depends on the sensor kind: single-semaphore sensors are asked to
                // pick an auto signal, while departure and other two-signal sensors get their own
                // "not auto" messages.
                if (twoSignalsSensor == null)
                {
                    LsSelectAutoSignal.FillLocalizedString(s => Error.text = s);
                }
                else if (twoSignalsSensor is DepartureSensor)
                {
                    LsPlatformSignalNotAuto.FillLocalizedString(s => Error.text = s);
                }
                else
                {
                    LsAutoBlockSignalNotAuto.FillLocalizedString(s => Error.text = s);
                }

                hasError = true;
            }

            ArrivalSensor arrivalSensor = autoSignalSensor as ArrivalSensor;
            // An unreachable station is an error of its own, and its text is requested after any
            // signal message.
            if (arrivalSensor != null && !arrivalSensor.IsStationReachable())
            {
                LsStationNotReachable.FillLocalizedString(s => Error.text = s);
                hasError = true;
            }

            // Detail areas are built only for a valid sensor; otherwise they stay hidden and only
            // the error shows.
            if (!hasError)
            {
                if (arrivalSensor != null)
                {
                    ArrivalSensorDetail.gameObject.SetActive(true);
                    // The routing dropdown is forced off because it never applies to arrival
                    // sensors.
                    RoutingSensorAdvancedDropdown.gameObject.SetActiveWithCheck(false);
                    AdvancedArrivalSensorConfigToggle.gameObject.SetActiveWithCheck(Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AdvancedArrivalSensor));
                    // SetIsOnWithoutNotify keeps AdvancedConfigurationToggleClicked from firing,
                    // and so stops its reset dialog from opening while the panel is only being
                    // refreshed.
                    AdvancedArrivalSensorConfigToggle.SetIsOnWithoutNotify(arrivalSensor.UsingAdvancedConfig);
                    if (arrivalSensor.UsingAdvancedConfig)
                    {
                        AdvancedArrivalSensorConfigPanel.SetActiveWithCheck(true);
                        NormalArrivalSensorConfigPanel.SetActiveWithCheck(false);
                        // Binding the sensor hands the per-platform editing over to the list.
                        sensorPlatformConfigurationItemList.ShownAutoSignalSensor = arrivalSensor;
                    }
                    else
                    {
                        AdvancedArrivalSensorConfigPanel.SetActiveWithCheck(false);
                        NormalArrivalSensorConfigPanel.SetActiveWithCheck(true);
                        // Platforms reachable from this sensor, sorted so that both the label and
                        // the dropdown list them in ascending order.
                        List<int> platformNumbers = arrivalSensor.GetPlatforms().ToList();
                        platformNumbers.Sort();

                        List<int> toChoosePlatformNumbers = new List<int>(platformNumbers);
                        // The first advanced-configuration entry holds the default platform. If
                        // that platform is no longer reachable, it is still added to the choices
                        // so it stays visible, and an error is raised. Example: reachable {3, 1}
                        // become [1, 3]; a default of 5 gives choices [1, 3, 5] and the
                        // unreachable-default message.
                        if (arrivalSensor.AdvancedConfiguration.Count > 0 && !toChoosePlatformNumbers.Contains(arrivalSensor.AdvancedConfiguration[0].Platform.StationNumber))
                        {
                            toChoosePlatformNumbers.Add(arrivalSensor.AdvancedConfiguration[0].Platform.StationNumber);
                            toChoosePlatformNumbers.Sort();
                            hasError = true;
                            LsDefaultPlatformUnreachable.FillLocalizedString(s => Error.text = s);
                        }

                        DefaultPlatform.options.Clear();
                        // Index 0 is the "None" option, so with no default or no matching platform
                        // the dropdown shows None.
                        int selectedValue = 0;
                        LsNone.FillLocalizedStringOnce(noneText =>
                        {
                            // None will need to be translated too. It is stored under LsNone in this file.
                            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData> {new TMP_Dropdown.OptionData(noneText)};
                            // Platform options start at index 1 because "None" sits at 0. With
                            // choices [1, 3, 5] and default 5 the options are [None, 1, 3, 5] and
                            // selectedValue becomes 3.
                            int optionCounter = 1;
                            foreach (int platformNumber in toChoosePlatformNumbers)
                            {
                                options.Add(new TMP_Dropdown.OptionData(platformNumber.ToString()));
                                if (arrivalSensor.AdvancedConfiguration.Count > 0 && arrivalSensor.AdvancedConfiguration[0].Platform.StationNumber == platformNumber)
                                {
                                    selectedValue = optionCounter;
                                }

                                optionCounter++;
                            }

                            // The options list is replaced as a whole and the value is set after
                            // it, so the value is always checked against the new options.
                            DefaultPlatform.options = options;
                            DefaultPlatform.value = selectedValue;
                        });


                        // The label shows the station name followed by only the reachable
                        // platforms, for example "Central(1, 3)"; an unreachable default does not
                        // appear here.
                        PlatformsLabel.text = arrivalSensor.Station.Name + "(" + string.Join(", ", platformNumbers) + ")";
                    }
                }
                else if (autoSignalSensor is RoutingSensor routingSensor)
                {
                    AdvancedArrivalSensorConfigToggle.gameObject.SetActiveWithCheck(false);
                    RoutingSensorDetail.gameObject.SetActive(true);
                    // Re-showing the stored routes goes through the route handlers, which also
                    // write the same values back to the sensor, call NewRouteSelected and refresh
                    // the list's unmanaged items.
                    if (!this.RoutingSensorConfigList.ShownTrainTypeOverride.HasValue)
                    {
                        OnOtherRouteSelected(routingSensor.BaseConfiguration.OthersRoute);
                        OnFinishedScheduleRouteSelected(routingSensor.BaseConfiguration.FinishedScheduleRoute);
                    }
                    else
                    {
                        // Reads the override for the train type shown in the list. The override
                        // entry for that type is expected to exist, because the indexer is used
                        // directly.
                        OnOtherRouteSelected(routingSensor.OverrideConfiguration[this.RoutingSensorConfigList.ShownTrainTypeOverride.Value].OthersRoute);
                        OnFinishedScheduleRouteSelected(routingSensor.OverrideConfiguration[this.RoutingSensorConfigList.ShownTrainTypeOverride.Value].FinishedScheduleRoute);
                    }
                    if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AdvancedRoutingSensor))
                    {
                        RoutingSensorAdvancedDropdown.gameObject.SetActiveWithCheck(true);
                        // Sets the dropdown to the shown configuration without notifying, matching
                        // the stored route values that were just shown.
                        RoutingSensorAdvancedDropdown.SetValueWithoutNotify(this.RoutingSensorConfigList.ShownTrainTypeOverride switch
                        {
                            TrainType.COMMUTER => 1,
                            TrainType.FREIGHT => 2,
                            TrainType.IC => 3,
                            TrainType.URBAN => 4,
                            _ => 0
                        });
                    }
                    else
                    {
                        RoutingSensorAdvancedDropdown.gameObject.SetActiveWithCheck(false);
                    }
                }
                else
                {
                    // Sensors that are neither arrival nor routing get no detail area, so both
                    // advanced controls are hidden.
                    AdvancedArrivalSensorConfigToggle.gameObject.SetActiveWithCheck(false);
                    RoutingSensorAdvancedDropdown.gameObject.SetActiveWithCheck(false);
                }
            }

            Error.gameObject.SetActive(hasError);
            return hasError;
        }

        /// <summary>
        /// Stores the dropdown choice as the default platform and rebuilds the panel.
        /// </summary>
        public void DefaultPlatformSelected()
        {
            // Only used by arrival sensor
            if (!(autoSignalSensor is ArrivalSensor arrivalSensor))
            {
                return;
            }

            int value = 0;
            // Index 0 ("None") leaves value at 0, so the default is set to 0. Any other index
            // parses the option text, so index 2 in [None, 1, 3, 5] sets platform 3. If the text
            // does not parse, nothing is stored.
            if (DefaultPlatform.value == 0 || int.TryParse(DefaultPlatform.options[DefaultPlatform.value].text, out value))
            {
                arrivalSensor.SetDefaultPlatform(value);
            }

            // Rebuilds the dropdown and error state, so an unreachable-default error clears once a
            // reachable platform is picked.
            CheckErrors();
        }

        public void AddRoutingItem()
        {
            if (!(autoSignalSensor is RoutingSensor routingSensor))
            {
                return;
            }

            routingSensor.BaseConfiguration.RoutingTable.ToList().RemoveAll(route => route.Value == null);
            routingSensor.OverrideConfiguration.Values.ForEach((trainTypeConfig) => trainTypeConfig.RoutingTable.ToList().RemoveAll(route => route.Value == null));

            // Adds a blank route row to the list for the user to fill in.
            RoutingSensorConfigList.ShowNewSensorRouteItem();
        }

        public void UpdateCopyPasteButtonsVisibility()
        {
            // All three copy and paste buttons are made visible without any condition.
            CopyButton.gameObject.SetActive(true);
            PasteButton.gameObject.SetActive(true);
            PasteAllButton.gameObject.SetActive(true);
        }

        public void AdvancedConfigurationToggleClicked()
        {
            // Turning advanced mode off discards the advanced setup, so it first asks for
            // confirmation; turning it on applies at once.
            if (AdvancedArrivalSensorConfigToggle.isOn == false)
            {
                ModalDialogUiController.CreateTopmostModalDialog()
                    .WithText(LsResetConfig)
                    .WithText(LsResetToSimpleConfig)
                    .WithButton(
                        LsContinue,
                        () =>
                        {
                            if (autoSignalSensor is ArrivalSensor arrivalSensor)
                            {
                                // Continue switches the sensor back to simple configuration, and
                                // CheckErrors then swaps in the normal panel and rebuilds the
                                // default-platform dropdown.
                                arrivalSensor.SetUsingAdvancedConfiguration(false);
                            }

                            CheckErrors();
                        })
                    .WithButton(LsCancel, () =>
                    {
                        // Cancel puts the toggle back to on without notify, so this handler does
                        // not run again and the configuration is left unchanged.
                        AdvancedArrivalSensorConfigToggle.SetIsOnWithoutNotify(true);
                    })
                    .Show();
            }
            else
            {
                if (autoSignalSensor is ArrivalSensor arrivalSensor)
                {
                    arrivalSensor.SetUsingAdvancedConfiguration(true);
                }

                CheckErrors();
            }
        }

        public void RoutingSensorConfigDropdownChanged()
        {
            SensorRouteItemList itemList = RoutingSensorConfigList;
            // Maps the dropdown index to the configuration shown in the list: 0 or any unknown
            // index means the base configuration (null), and 1 to 4 mean train-type overrides,
            // matching the mapping in CheckErrors.
            itemList.ShownTrainTypeOverride = RoutingSensorAdvancedDropdown.value switch
            {
                1 => TrainType.COMMUTER,
                2 => TrainType.FREIGHT,
                3 => TrainType.IC,
                4 => TrainType.URBAN,
                _ => (TrainType?)null
            };
        }

        public void ResetSensorSettingsClicked()
        {
            if (autoSignalSensor is RoutingSensor routingSensor)
            {
                // Routing sensors reset all routing settings, and the list's unmanaged items are
                // refreshed to match.
                routingSensor.ResetAllRoutingSettings();
                RoutingSensorConfigList.UpdateUnmanagedItems();
            }
            else if (autoSignalSensor is ArrivalSensor arrivalSensor)
            {
                arrivalSensor.ResetConfiguration();
                // Arrival sensors reset their configuration, and the platform list is asked to
                // refresh; the call is not awaited here.
                sensorPlatformConfigurationItemList.UpdateNowAsync(true);
            }
        }
    }
}
