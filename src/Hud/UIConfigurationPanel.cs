/*
 * Settings view that mirrors six interface preferences held by InterfaceController as toggles.
 * Refresh copies each preference into its toggle without firing change events. It runs in Awake
 * and whenever InterfaceConfigurationChanged is raised. The Toggle methods work the other way,
 * sending a toggle's new state to the matching setter. In editor mode every toggle except the
 * station sign colors one is made non-interactive.
 */
using Game.Context;
using Game.Controller;
using UIElements;
using UnityEngine;

namespace Game.Hud
{
    public class UIConfigurationPanel : AbstractUiView
    {
        public MultiTargetToggle StationSignColorsToggle;
        public MultiTargetToggle BrakingTrainAlertsToggle;
        public MultiTargetToggle StoppedTrainAlertsToggle;
        public MultiTargetToggle ArrivedTrainAlertsToggle;
        public MultiTargetToggle ManualSignalRoutePreviewToggle;
        public MultiTargetToggle ManualSignalSecurityToggle;

        protected override void Awake()
        {
            base.Awake();
            Refresh();

            // Subscribing in Awake and unsubscribing in OnDestroy keeps the panel following
            // changes even while it is disabled.
            Deps.EventManager.InterfaceConfigurationChanged += Refresh;

            if (Deps.CurrentMode == GameMode.Editor)
            {
                BrakingTrainAlertsToggle.interactable = false;
                StoppedTrainAlertsToggle.interactable = false;
                ArrivedTrainAlertsToggle.interactable = false;
                ManualSignalRoutePreviewToggle.interactable = false;
                ManualSignalSecurityToggle.interactable = false;
            }
        }

        void OnDestroy()
        {
            // Without this, the event would keep calling Refresh on a destroyed panel.
            Deps.EventManager.InterfaceConfigurationChanged -= Refresh;
        }
        
        public void Refresh()
        {
            // Setting without notification keeps the toggles' change events from firing while
            // their state is being copied in.
            StationSignColorsToggle.SetIsOnWithoutNotify(Deps.InterfaceController.ColoredStationSigns);
            BrakingTrainAlertsToggle.SetIsOnWithoutNotify(Deps.InterfaceController.BrakingTrainAlerts);
            StoppedTrainAlertsToggle.SetIsOnWithoutNotify(Deps.InterfaceController.StoppedTrainAlerts);
            ArrivedTrainAlertsToggle.SetIsOnWithoutNotify(Deps.InterfaceController.ArrivingTrainAlerts);
            ManualSignalRoutePreviewToggle.SetIsOnWithoutNotify(Deps.InterfaceController.ManualSignalRoutePreview);
            ManualSignalSecurityToggle.SetIsOnWithoutNotify(Deps.InterfaceController.ManualSignalSecurity);
        }
        
        public void ToggleStationColors()
        {
            // Sends the toggle's current state, read after the player has changed it.
            Deps.InterfaceController.SetColoredStationSignsPreference(StationSignColorsToggle.isOn);
        }

        public void ToggleBrakingTrainAlerts()
        {
            Deps.InterfaceController.SetBrakingTrainAlertPreference(BrakingTrainAlertsToggle.isOn);
        }
        
        public void ToggleStoppedTrainAlerts()
        {
            Deps.InterfaceController.SetStoppedTrainAlertPreference(StoppedTrainAlertsToggle.isOn);
        }
        
        public void ToggleArrivedTrainAlerts()
        {
            Deps.InterfaceController.SetArrivedTrainAlertPreference(ArrivedTrainAlertsToggle.isOn);
        }
        
        public void ToggleManualSignalRoutePreview()
        {
            Deps.InterfaceController.SetManualSignalRoutePreview(ManualSignalRoutePreviewToggle.isOn);
        }
        
        public void ToggleManualSignalSecurity()
        {
            Deps.InterfaceController.SetManualSignalSecurity(ManualSignalSecurityToggle.isOn);
        }
    }
}
