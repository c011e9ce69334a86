/*
 * ShouldActivate joins a scan of every station from the repository with the player's mute setting
 * for rush narrations. OnActivate then starts the run_out_of_platforms_risk_woc narration
 * immediately. The saved state holds only the base narrative-chapter data, and Load restores it
 * onto a new chapter through LoadBase.
 */
using System.Linq;
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.WavesOfChaosChapters
{
    /// <summary>
    /// One-off warning played when a station has trains waiting to enter while every one of its
    /// active platforms is occupied.
    /// </summary>
    public class RunOutOfPlatformsRiskChapter : NarrativeChapter
    {
        public override bool ShouldActivate =>
            AnyStationOutOfPlatforms() && !PlayerSettings.HasMutedRushNarrations();

        public static bool AnyStationOutOfPlatforms() =>
            Ctx.Deps.StationRepository.GetStations().Any(station =>
            {
                // Null entries and inactive tracks are dropped, so only active tracks count as
                // platforms.
                var platforms = station.Tracks.Values.Where(track => track != null && track.Active).ToList();

                // The count check keeps a station with no active platforms from matching, since
                // All on an empty list is true. For example, one waiting arrival with two active
                // tracks that each hold a train gives true, but a single empty active track gives
                // false.
                return station.ArrivalWaitingTrains.Any() &&
                       platforms.Count > 0 &&
                       platforms.All(track => track.Trains.Count > 0);
            });

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("run_out_of_platforms_risk_woc").Immediately());
        }

        public override SavedChapterState GetSavedState()
        {
            return new RunOutOfPlatformsRiskChapterState(this);
        }

        [System.Serializable]
        public class RunOutOfPlatformsRiskChapterState : SavedNarrativeChapterState
        {
            // For deserialization
            private RunOutOfPlatformsRiskChapterState() { }

            public RunOutOfPlatformsRiskChapterState(RunOutOfPlatformsRiskChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                var chapter = new RunOutOfPlatformsRiskChapter();

                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
