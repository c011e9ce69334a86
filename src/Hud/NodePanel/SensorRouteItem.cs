/*
 * Edits one station-to-connection route of a routing sensor, either in the base configuration or,
 * when a train type is given, in that type's override. Init resets the row's look and then styles
 * it by RouteItemManagingType. Normal rows come from the managed list, while NewRoute,
 * OthersToRoute and FinishedScheduleToRoute rows are placed by hand at the bottom of the panel.
 * The station picker leads to StationSelected, and the connection picker set up by
 * OnSelectTargetConnection leads to OnConnectionSelected. Both write to the sensor, and several
 * edits then refresh the sensor panel's route list.
 */
using Game.Automation;
using Game.Board;
using Game.Contract;
using Game.Hud.LeftPanel;
using Game.Hud.NodePanel;
using Game.Railroad;
using Game.Railroad.Sensor;
using System.Linq;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.NodePanel {
    public class SensorRouteItem : AbstractListPanelItem<System.Collections.Generic.KeyValuePair<Station, Connection>> {
        public SelectObject SelectStation;
        public SelectObject SelectConnection;
        public GameObject RouteOverriddenIcon;
        public MultiTargetButton UndoRouteOverrideButton;
        public MultiTargetButton UndoRouteDeletionOverrideButton;
        public MultiTargetButton DeleteRouteButton;
        public Color DefaultRouteTextColor;
        public Color DeletedRouteTextColor;

        private RoutingSensor routingSensor;
        private TwoSignalsSensor twoSignalsSensor;
        private TrainType? shownTrainTypeOverride;
        /// <summary>
        /// Kept false while Init runs, so that if the pickers raise selection callbacks during
        /// setup, StationSelected and the two-argument OnConnectionSelected return before writing
        /// to the sensor.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Init reads this to pick the layout, and itself only resets it on managed rows or
        /// switches it to DeletedOverride.
        /// </summary>
        public RouteItemType RouteItemManagingType = RouteItemType.Normal;

        public CachedLocalizedString LsStationAlreadyAdded;

        public enum RouteItemType {
            Normal,
            DeletedOverride,
            OthersToRoute,
            FinishedScheduleToRoute,
            NewRoute
        }

        public void Init(RoutingSensor routingSensor, TrainType? shownTrainTypeOverride) {
            initialized = false;
            this.routingSensor = routingSensor;
            this.shownTrainTypeOverride = shownTrainTypeOverride;

            // Holds the same sensor when it is a TwoSignalsSensor, and null otherwise.
            twoSignalsSensor = routingSensor as TwoSignalsSensor;

            // Every Init first restores the default look, because the cases below only switch
            // parts away from it.
            RouteOverriddenIcon.SetActiveWithCheck(false);
            UndoRouteOverrideButton.gameObject.SetActiveWithCheck(false);
            UndoRouteDeletionOverrideButton.gameObject.SetActiveWithCheck(false);
            DeleteRouteButton.gameObject.SetActiveWithCheck(true);

            SelectStation.Name.color = DefaultRouteTextColor;
            SelectConnection.Name.color = DefaultRouteTextColor;
            SelectStation.Button.interactable = true;
            SelectConnection.Button.interactable = true;

            // Resets the type so that a DeletedOverride set by an earlier Init does not carry over
            // to a managed row.
            if (Managed) {
                RouteItemManagingType = RouteItemType.Normal;
            }

            SelectStation.OnStationSelected(Item.Key, true);
            SelectConnection.OnNodeSelected(Item.Value, true);

            switch (RouteItemManagingType) {
                case RouteItemType.NewRoute:
                    SetUnmanagedItemPosition();
                    SelectStation.Select();
                    break;

                case RouteItemType.OthersToRoute:
                    SetUnmanagedItemPosition();
                    // With no train type, an override only shows the icon. With a train type, a
                    // null route in that type's override marks a deleted route: the name is
                    // greyed, the delete button is swapped for the undo-deletion button and both
                    // pickers are locked. Any other route offers the plain undo button.
                    if (routingSensor.IsOthersToRouteOverridden(shownTrainTypeOverride)) {
                        if (!shownTrainTypeOverride.HasValue) {
                            RouteOverriddenIcon.SetActive(true);
                        } else if (routingSensor.OverrideConfiguration[shownTrainTypeOverride.Value].OthersRoute == null) {
                            UndoRouteDeletionOverrideButton.gameObject.SetActiveWithCheck(true);
                            DeleteRouteButton.gameObject.SetActiveWithCheck(false);
                            SelectConnection.Name.color = DeletedRouteTextColor;

                            SelectStation.Button.interactable = false;
                            SelectConnection.Button.interactable = false;
                        } else {
                            UndoRouteOverrideButton.gameObject.SetActive(true);
                            RouteOverriddenIcon.SetActive(true);
                        }
                    }
                    break;

                case RouteItemType.FinishedScheduleToRoute:
                    SetUnmanagedItemPosition();
                    // Same handling as OthersToRoute, applied to the finished-schedule route.
                    if (routingSensor.IsFinishedScheduleRouteOverridden(shownTrainTypeOverride)) {
                        if (!shownTrainTypeOverride.HasValue) {
                            RouteOverriddenIcon.SetActive(true);
                        } else if (routingSensor.OverrideConfiguration[shownTrainTypeOverride.Value].FinishedScheduleRoute == null) {
                            UndoRouteDeletionOverrideButton.gameObject.SetActiveWithCheck(true);
                            DeleteRouteButton.gameObject.SetActiveWithCheck(false);
                            SelectConnection.Name.color = DeletedRouteTextColor;

                            SelectStation.Button.interactable = false;
                            SelectConnection.Button.interactable = false;
                        } else {
                            UndoRouteOverrideButton.gameObject.SetActive(true);
                            RouteOverriddenIcon.SetActive(true);
                        }
                    }
                    break;

                default:
                    if (!shownTrainTypeOverride.HasValue) {
                        // Without a train type, only the icon marks an overridden station.
                        if (Item.Key != null && routingSensor.IsRouteOverridden(Item.Key, shownTrainTypeOverride)) {
                            RouteOverriddenIcon.SetActive(true);
                        }
                    } else if (Item.Key != null && routingSensor.IsRouteOverridden(Item.Key, shownTrainTypeOverride)) {
                        // A station missing from the type's own routing table counts as deleted in
                        // that override, and the row switches to DeletedOverride.
                        if (!routingSensor.OverrideConfiguration[shownTrainTypeOverride.Value].RoutingTable.ContainsKey(Item.Key)) {
                            RouteItemManagingType = RouteItemType.DeletedOverride;
                            UndoRouteDeletionOverrideButton.gameObject.SetActiveWithCheck(true);
                            DeleteRouteButton.gameObject.SetActiveWithCheck(false);
                            SelectStation.Name.color = DeletedRouteTextColor;
                            SelectConnection.Name.color = DeletedRouteTextColor;
                            SelectStation.Button.interactable = false;
                            SelectConnection.Button.interactable = false;
                        } else {
                            UndoRouteOverrideButton.gameObject.SetActive(true);
                            RouteOverriddenIcon.SetActive(true);
                        }
                    }
                    // A route without a connection opens the connection picker right away.
                    if (Item.Value == null) {
                        SelectConnection.Select();
                    }
                    break;
            }
            initialized = true;
        }

        private void SetUnmanagedItemPosition() {
            // Anchors the row to the bottom edge at full width, 50 units tall, with a bottom-left
            // pivot.
            RectTransform = transform as RectTransform;
            RectTransform.pivot = new Vector2(0, 0);
            RectTransform.anchorMin = new Vector2(0, 0);
            RectTransform.anchorMax = new Vector2(1, 0);
            RectTransform.offsetMin = new Vector2(0, -50);
            RectTransform.offsetMax = Vector2.zero;

            // FinishedScheduleToRoute sits lowest, then OthersToRoute, then NewRoute; this method
            // is only reached from those three cases in Init.
            var itemNumber = RouteItemManagingType switch {
                RouteItemType.NewRoute => 2,
                RouteItemType.OthersToRoute => 1,
                RouteItemType.FinishedScheduleToRoute => 0
            };

            // With a height of 50, the NewRoute row lands at 2 * (50 + 10) = 120 above the bottom
            // edge.
            RectTransform.anchoredPosition = new Vector2(0, itemNumber * (RectTransform.sizeDelta.y + 10));
        }

        public void OnSelectTargetConnection() {
            Deps.GameControllers.RoutingController.ClearSelection();
            // A two-signal sensor offers destinations from whichever of its east and west
            // semaphores are automatic; any other sensor offers those of its own semaphore.
            if (twoSignalsSensor != null) {
                if (twoSignalsSensor.SemaphoreEast != null && twoSignalsSensor.SemaphoreEast.Type == Semaphore.SemaphoreType.Auto) {
                    Deps.GameControllers.RoutingController.AddPossibleDestinations(twoSignalsSensor.SemaphoreEast, true);
                }
                if (twoSignalsSensor.SemaphoreWest != null && twoSignalsSensor.SemaphoreWest.Type == Semaphore.SemaphoreType.Auto) {
                    Deps.GameControllers.RoutingController.AddPossibleDestinations(twoSignalsSensor.SemaphoreWest, true);
                }
            } else {
                Deps.GameControllers.RoutingController.AddPossibleDestinations(routingSensor.Semaphore, true);
            }
            // Input then waits for a connection click, which is handed to OnConnectionSelected.
            Deps.GameControllers.RoutingInputController.SetSelectingConnection(OnConnectionSelected, true);
        }

        public void OnDeselectTargetConnection() {
            if (Deps.GameControllers.RoutingController == null || Deps.GameControllers.RoutingInputController == null) {
                return;
            }

            // Clears the selection callback before the highlights, which ends connection picking.
            Deps.GameControllers.RoutingInputController.SetSelectingConnection(null, true);
            Deps.GameControllers.RoutingController.ClearSelection();
        }

        public void OnConnectionReset() {
            // Writes a null connection, bypassing the initialized guard in the two-argument
            // overload.
            OnConnectionSelected(null);
        }

        public void OnConnectionSelected(Connection connection, bool forceNull) {
            // A null connection without forceNull only closes the picker and leaves the route as
            // it is.
            if (!forceNull && connection == null) {
                SelectConnection.DeselectFromCallback();
                return;
            }
            if (!initialized) {
                return;
            } 
            OnConnectionSelected(connection);
        }

        public void OnConnectionSelected(Connection connection) {
            // Closes the picker and clears the destination highlights before the route is written.
            SelectConnection.DeselectFromCallback();
            Deps.GameControllers.RoutingController.ClearSelection();
            // The route is written for the station now selected, which may differ from the row's
            // original station after a station change.
            if (SelectStation.SelectedStation != null) {
                routingSensor.UpdateRoute(SelectStation.SelectedStation, connection, shownTrainTypeOverride);
            } else {
                routingSensor.UpdateRoute(Item.Key, connection, shownTrainTypeOverride);
            }
            // Shows the chosen connection in the picker, including a null one.
            SelectConnection.OnNodeSelected(connection, true);
        }

        public void StationSelected() {
            if (SelectStation.SelectedStation == null || !initialized) {
                return;
            }

            // A station that already has a route for this train type is refused: the station
            // picker reopens and an alert floats at the station's sign.
            if (routingSensor.ContainsStation(SelectStation.SelectedStation, shownTrainTypeOverride)) {
                SelectStation.Select();
                ScrollText.ShowText(Deps.GameControllers.ScrollTextPrefab, LsStationAlreadyAdded,
                    SelectStation.SelectedStation.StationSign.transform.position, ScrollText.Type.Alert);
                return;
            }

            // A NewRoute row writes a route from the chosen station to its own connection, then
            // hides itself before the list rebuilds.
            if (RouteItemManagingType == RouteItemType.NewRoute) {
                routingSensor.UpdateRoute(SelectStation.SelectedStation, Item.Value, shownTrainTypeOverride);
                gameObject.SetActive(false);
                Deps.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.RoutingSensorConfigList.UpdateNowAsync(true);
            } else {
                // For an existing row, UpdateStation gets the old key, the new station and the
                // current connection; if there is no connection yet, the connection picker opens
                // next.
                routingSensor.UpdateStation(Item.Key, SelectStation.SelectedStation, Item.Value, shownTrainTypeOverride);
                if (Item.Value == null) {
                    SelectConnection.Select();
                }
            }
        }

        public void RemoveRouteItem() {
            // Removing a NewRoute row writes nothing to the sensor; it only clears its pickers,
            // hides the row and rebuilds the list.
            if (RouteItemManagingType == RouteItemType.NewRoute) {
                SelectStation.Deselect();
                SelectConnection.Deselect();
                gameObject.SetActive(false);
                Deps.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.RoutingSensorConfigList.UpdateNowAsync(true);
            } else {
                // Other rows remove the route keyed by the station now shown, and do nothing when
                // no station is selected.
                if (SelectStation.SelectedStation == null) {
                    return;
                }
                routingSensor.RemoveRoute(SelectStation.SelectedStation, shownTrainTypeOverride);
                Deps.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.RoutingSensorConfigList.UpdateNowAsync(true);
            }
        }

        public void UndoOverride() {
            // Undo only applies when a train type override is shown.
            if (!shownTrainTypeOverride.HasValue) {
                return;
            }

            // The two special routes refresh only the unmanaged rows; a station route, whether
            // deleted or not, rebuilds the whole list.
            if (RouteItemManagingType == RouteItemType.OthersToRoute) {
                routingSensor.UndoOthersToRouteOverride(shownTrainTypeOverride.Value);
                Deps.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.RoutingSensorConfigList.UpdateUnmanagedItems();
            } else if (RouteItemManagingType == RouteItemType.FinishedScheduleToRoute) {
                routingSensor.UndoFinishedScheduleRouteOverride(shownTrainTypeOverride.Value);
                Deps.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.RoutingSensorConfigList.UpdateUnmanagedItems();
            } else {
                routingSensor.UndoRouteOverride(Item.Key, shownTrainTypeOverride.Value);
                Deps.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.RoutingSensorConfigList.UpdateNowAsync(true);
            }
        }

        public void ShowFirstOverriddenEntry() {
            // Looks for an override whose table lacks this station or routes it to a different
            // connection than the base table does, and switches the advanced dropdown to that
            // train type: COMMUTER 1, FREIGHT 2, IC 3, URBAN 4. Nothing changes when the match is
            // the type already shown.
            if (RouteItemManagingType == RouteItemType.Normal) {
                foreach (var overrideConfiguration in routingSensor.OverrideConfiguration) {
                    if (!overrideConfiguration.Value.RoutingTable.ContainsKey(Item.Key) ||
                        (overrideConfiguration.Value.RoutingTable.ContainsKey(Item.Key) &&
                            overrideConfiguration.Value.RoutingTable[Item.Key] != routingSensor.BaseConfiguration.RoutingTable[Item.Key])) {
                        // The key is compared with the nullable shown type, so a null shown type
                        // never matches here.
                        if (overrideConfiguration.Key == shownTrainTypeOverride) {
                            return;
                        }
                        var dropdown = Deps.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.RoutingSensorAdvancedDropdown;
                        dropdown.value = overrideConfiguration.Key switch {
                            TrainType.COMMUTER => 1,
                            TrainType.FREIGHT => 2,
                            TrainType.IC => 3,
                            TrainType.URBAN => 4,
                            _ => throw new System.NotImplementedException()
                        };
                    }
                }
            } else if (RouteItemManagingType == RouteItemType.OthersToRoute) {
                // Expects at least one override whose others route differs from the base one;
                // First throws InvalidOperationException when none does.
                var overrideConfiguration = routingSensor.OverrideConfiguration.First(overrideConfiguration => overrideConfiguration.Value.OthersRoute != routingSensor.BaseConfiguration.OthersRoute);
                if (overrideConfiguration.Key == shownTrainTypeOverride) {
                    return;
                }
                var dropdown = Deps.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.RoutingSensorAdvancedDropdown;
                dropdown.value = overrideConfiguration.Key switch {
                    TrainType.COMMUTER => 1,
                    TrainType.FREIGHT => 2,
                    TrainType.IC => 3,
                    TrainType.URBAN => 4,
                    _ => throw new System.NotImplementedException()
                };
            } else if (RouteItemManagingType == RouteItemType.FinishedScheduleToRoute) {
                // Same search as above, applied to the finished-schedule route.
                var overrideConfiguration = routingSensor.OverrideConfiguration.First(overrideConfiguration => overrideConfiguration.Value.FinishedScheduleRoute != routingSensor.BaseConfiguration.FinishedScheduleRoute);
                if (overrideConfiguration.Key == shownTrainTypeOverride) {
                    return;
                }
                var dropdown = Deps.DetailPanel.NodeDetailPanel.AutoSignalSensorDetailPanel.RoutingSensorAdvancedDropdown;
                dropdown.value = overrideConfiguration.Key switch {
                    TrainType.COMMUTER => 1,
                    TrainType.FREIGHT => 2,
                    TrainType.IC => 3,
                    TrainType.URBAN => 4,
                    _ => throw new System.NotImplementedException()
                };
            }
        }
    }
}
