using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Hud {
    public class InterfaceController : Game.Controller.AbstractController, IInterfaceController {
        
        /// <summary>
        /// On the current context, if the UI colors in the station signs are toggled. an additional check on in-game availability is added when getting the <see cref="ColoredStationSigns"/> property,
        /// as well as this toggle (checking if this is allowed in the current context is handled by the event system automatically)
        /// </summary>
        private bool coloredStationSigns = true;
        
        /// <summary>
        /// At any moment, if the train braking alerts are toggled. an additional check on in-game availability is added when getting the <see cref="BrakingTrainAlerts"/> property,
        /// as well as this toggle (checking if this is allowed in the current context is handled by the event system automatically)
        /// </summary>
        private bool brakingTrainAlerts = true;
        
        /// <summary>
        /// At any moment, if the train stopped alerts are toggled. an additional check on in-game availability is added when getting the <see cref="StoppedTrainAlerts"/> property,
        /// as well as this toggle (checking if this is allowed in the current context is handled by the event system automatically)
        /// </summary>
        private bool stoppedTrainAlerts = true;
        
        /// <summary>
        /// At any moment, if the train arriving alerts are toggled. an additional check on in-game availability is added when getting the <see cref="ArrivingTrainAlerts"/> property,
        /// as well as this toggle (checking if this is allowed in the current context is handled by the event system automatically)
        /// </summary>
        private bool arrivingTrainAlerts = true;

        /// <summary>
        /// At any moment, if the manual signal route preview is enabled. an additional check on in-game availability is added when getting the <see cref="ManualSignalRoutePreview"/> property,
        /// as well as this toggle (checking if this is allowed in the current context is handled by the event system automatically)
        /// </summary>
        private bool manualSignalRoutePreview = true;

        /// <summary>
        /// At any moment, if the manual signal with on another signal indicator is enabled. an additional check on in-game availability is added when getting the <see cref="ManualSignalSecurity"/> property,
        /// as well as this toggle (checking if this is allowed in the current context is handled by the event system automatically)
        /// </summary>
        private bool manualSignalSecurity = true;

        /// <summary>
        /// Fixed once in Awake from the current game mode; the properties read it on every access.
        /// </summary>
        private bool inEditor;

        /// <summary>
        /// The editor always shows colored signs whatever the research state, but the player toggle
        /// still applies; the alert and signal options below are the reverse and are always off in
        /// the editor.
        /// </summary>
        public bool ColoredStationSigns => (inEditor || Deps.ResearchController.HasResearched(ResearchController.Research.StationColoring)) && coloredStationSigns;

        /// <summary>
        /// All three alert kinds share the single TrainAlerts research, so completing it enables
        /// them together.
        /// </summary>
        public bool BrakingTrainAlerts => !inEditor && Deps.ResearchController.HasResearched(ResearchController.Research.TrainAlerts) && brakingTrainAlerts;

        public bool StoppedTrainAlerts => !inEditor && Deps.ResearchController.HasResearched(ResearchController.Research.TrainAlerts) && stoppedTrainAlerts;

        public bool ArrivingTrainAlerts => !inEditor && Deps.ResearchController.HasResearched(ResearchController.Research.TrainAlerts) && arrivingTrainAlerts;
        
        public bool ManualSignalRoutePreview => !inEditor && Deps.ResearchController.HasResearched(ResearchController.Research.ManualSignalRoutePreview) && manualSignalRoutePreview;

        public bool ManualSignalSecurity => !inEditor && Deps.ResearchController.HasResearched(ResearchController.Research.ManualSignalSecurity) && manualSignalSecurity;

        public Game.Score.IWavesScore.BenchmarkDomain BestScoreDomain { get; set; }

        /// <summary>
        /// inEditor is set here rather than in OnEnable, so it is known before the event handlers
        /// registered there can fire.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            inEditor = Deps.CurrentMode == Context.GameMode.Editor;
        }

        private void OnEnable() {
            // Registering to local events
            Deps.EventManager.ResearchCompleted += ResearchCompleted;
            Deps.EventManager.StartingResearchStateChanged += StartingResearchStateChanged;
        }

        private void OnDisable() {
            Deps.EventManager.ResearchCompleted -= ResearchCompleted;
            Deps.EventManager.StartingResearchStateChanged -= StartingResearchStateChanged;
        }

        /// <summary>
        /// Only research that unlocks one of the properties above raises the configuration event,
        /// so listeners are not refreshed for unrelated research.
        /// </summary>
        private void ResearchCompleted(ResearchController.ResearchItem researchItem) {
            switch (researchItem.Research) {
                case ResearchController.Research.StationColoring:
                case ResearchController.Research.TrainAlerts:
                case ResearchController.Research.ManualSignalRoutePreview:
                case ResearchController.Research.ManualSignalSecurity:
                    Deps.EventManager.TriggerInterfaceConfigurationChanged();
                    break;
            }
        }

        /// <summary>
        /// A change in starting research can alter what HasResearched returns, so the properties
        /// may change without any completed research and listeners must be told.
        /// </summary>
        private void StartingResearchStateChanged() {
            Deps.EventManager.TriggerInterfaceConfigurationChanged();
        }

        /// <summary>
        /// forceUpdate raises the change event even when the value is unchanged, so listeners can
        /// be refreshed after the stored value was set elsewhere.
        /// </summary>
        public void SetColoredStationSignsPreference(bool enabled, bool forceUpdate = false) {
            if (enabled != coloredStationSigns || forceUpdate) {
                coloredStationSigns = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }
        
        public void SetBrakingTrainAlertPreference(bool enabled, bool forceUpdate = false) {
            if (enabled != brakingTrainAlerts || forceUpdate) {
                brakingTrainAlerts = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }
        
        public void SetStoppedTrainAlertPreference(bool enabled, bool forceUpdate = false) {
            if (enabled != stoppedTrainAlerts || forceUpdate) {
                stoppedTrainAlerts = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }
        
        public void SetArrivedTrainAlertPreference(bool enabled, bool forceUpdate = false) {
            if (enabled != arrivingTrainAlerts || forceUpdate) {
                arrivingTrainAlerts = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }
        
        public void SetManualSignalRoutePreview(bool enabled, bool forceUpdate = false) {
            if (enabled != manualSignalRoutePreview || forceUpdate) {
                manualSignalRoutePreview = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }
        
        public void SetManualSignalSecurity(bool enabled, bool forceUpdate = false) {
            if (enabled != manualSignalSecurity || forceUpdate) {
                manualSignalSecurity = enabled;
                Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }

        /// <summary>
        /// Saves only the player's raw toggles, never the property values, so a saved preference
        /// survives a load into a context where the research or mode hides it.
        /// </summary>
        [Serializable]
        public class SavedInterfaceController {
            private readonly bool coloredStationSigns;
            private readonly bool brakingTrainAlerts;
            private readonly bool stoppedTrainAlerts;
            private readonly bool arrivingTrainAlerts;
            private readonly bool manualSignalRoutePreview;
            private readonly bool manualSignalSecurity;

            /// <summary>
            /// Left empty for deserialization; values then come from the stored fields rather than
            /// from a controller.
            /// </summary>
            private SavedInterfaceController() {
            }

            public SavedInterfaceController(InterfaceController interfaceController) {
                coloredStationSigns = interfaceController.coloredStationSigns;
                brakingTrainAlerts = interfaceController.brakingTrainAlerts;
                stoppedTrainAlerts = interfaceController.stoppedTrainAlerts;
                arrivingTrainAlerts = interfaceController.arrivingTrainAlerts;
                manualSignalRoutePreview = interfaceController.manualSignalRoutePreview;
                manualSignalSecurity = interfaceController.manualSignalSecurity;
            }

            /// <summary>
            /// Writes all fields first and raises the event once at the end, so listeners see the
            /// whole loaded state instead of one toggle at a time.
            /// </summary>
            public void Load(InterfaceController interfaceController) {
                // Direct access of field values instead of property values since these values are not dependant on the context
                interfaceController.coloredStationSigns = coloredStationSigns;
                interfaceController.brakingTrainAlerts = brakingTrainAlerts;
                interfaceController.stoppedTrainAlerts = stoppedTrainAlerts;
                interfaceController.arrivingTrainAlerts = arrivingTrainAlerts;
                interfaceController.manualSignalRoutePreview = manualSignalRoutePreview;
                interfaceController.manualSignalSecurity = manualSignalSecurity;
                Context.Ctx.Deps.EventManager.TriggerInterfaceConfigurationChanged();
            }
        }
    }
}
