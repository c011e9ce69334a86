using Game.Context;
using Game.Level.Waves;
using Game.Narrations;

namespace Game.Story.Tutorial.WavesOfChaosChapters
{
    /// <summary>
    /// One-off line played when the second wave starts, the first wave whose timetable adds
    /// trains to the ones of the waves before it.
    /// </summary>
    public class MoreTrainsSpawnedWocChapter : NarrativeChapter
    {
        public override bool ShouldActivate => moreTrainsScheduled && !PlayerSettings.HasMutedRushNarrations();

        private bool moreTrainsScheduled;

        public MoreTrainsSpawnedWocChapter()
        {
            // Subscribed in the constructor so a loaded copy listens as well; OnDestroy removes
            // it.
            Ctx.Deps.EventManager.OnWaveStarted += OnWaveStarted;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            RunNarration(new NarrationDefinition("more_trains_spawned_woc").Immediately());
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.OnWaveStarted -= OnWaveStarted;
        }

        private void OnWaveStarted()
        {
            if (WavesLevel.CurrentScript?.WaveOrdinal > 1)
            {
                moreTrainsScheduled = true;
            }
        }

        public override SavedChapterState GetSavedState()
        {
            return new MoreTrainsSpawnedWocChapterState(this);
        }

        [System.Serializable]
        public class MoreTrainsSpawnedWocChapterState : SavedNarrativeChapterState
        {
            private bool moreTrainsScheduled;

            // For deserialization
            private MoreTrainsSpawnedWocChapterState() { }

            public MoreTrainsSpawnedWocChapterState(MoreTrainsSpawnedWocChapter item) : base(item)
            {
                moreTrainsScheduled = item.moreTrainsScheduled;
            }

            public override Chapter Load()
            {
                var chapter = new MoreTrainsSpawnedWocChapter { moreTrainsScheduled = moreTrainsScheduled };

                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
