/*
 * Holds interface preferences. Each boolean has a read-only getter paired with a setter that also
 * takes forceUpdate, which defaults to false. There is also a settable IWavesScore benchmark
 * domain for best scores.
 */
using Game.Score;

namespace Game.Hud
{
    public interface IInterfaceController
    {
        bool ColoredStationSigns { get; }
        void SetColoredStationSignsPreference(bool enabled, bool forceUpdate = false);
        
        bool BrakingTrainAlerts { get; }
        void SetBrakingTrainAlertPreference(bool enabled, bool forceUpdate = false);

        bool StoppedTrainAlerts { get; }
        void SetStoppedTrainAlertPreference(bool enabled, bool forceUpdate = false);
        
        bool ArrivingTrainAlerts { get; }
        /// <summary>
        /// This is the setter for ArrivingTrainAlerts, even though its name is worded differently.
        /// </summary>
        void SetArrivedTrainAlertPreference(bool enabled, bool forceUpdate = false);
        
        bool ManualSignalRoutePreview { get; }
        void SetManualSignalRoutePreview(bool enabled, bool forceUpdate = false);
        
        bool ManualSignalSecurity { get; }
        void SetManualSignalSecurity(bool enabled, bool forceUpdate = false);

        IWavesScore.BenchmarkDomain BestScoreDomain { get; set; }
    }
}
