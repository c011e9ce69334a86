/*
 * Plays a random wave-failed narration after a failed wave. The constructor subscribes
 * OnWaveFinished, which sets shouldActivate only when the wave failed. ShouldActivate then holds
 * until the chapter plays, unless rush narrations are muted. OnActivate marks the chapter as
 * played for this wave, which also makes IsFinished true, and OnDestroy removes the event handler.
 * The saved state keeps only the narration rotation, so a loaded chapter starts with both flags
 * false.
 */
using Game.Context;
using Game.Narrations;

namespace Game.Story.Tutorial.WavesOfChaosChapters
{
    public class WaveFailedNoteChapter : NarrativeChapter
    {
        public override bool ShouldActivate => !wasPlayedInThisWave && shouldActivate && !PlayerSettings.HasMutedRushNarrations();
        public override bool Reusable => true;

        private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();

        private bool wasPlayedInThisWave;
        private bool shouldActivate;

        public WaveFailedNoteChapter()
        {
            narrations
                .WithNarration("wave_failed1_woc")
                .WithNarration("wave_failed2_woc")
                .WithNarration("wave_failed3_woc");
            // Load goes through this constructor too, so a loaded chapter is also subscribed;
            // OnDestroy is where the handler is dropped.
            Ctx.Deps.EventManager.OnWaveFinished += OnWaveFinished;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // This flag both blocks ShouldActivate and makes IsFinished return true.
            wasPlayedInThisWave = true;
            shouldActivate = false;
            Ctx.Deps.NarrationController.Play(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.OnWaveFinished -= OnWaveFinished;
        }

        public override bool IsFinished()
        {
            return base.IsFinished() || wasPlayedInThisWave;
        }

        private void OnWaveFinished(int waveOrdinal, bool wasFailed)
        {
            // Successful waves leave shouldActivate as it is, so a failure flagged earlier but not
            // yet played stays pending.
            if (!wasFailed)
            {
                return;
            }

            shouldActivate = true;
        }

        public override SavedChapterState GetSavedState()
        {
            return new WaveFailedNoteChapterState(this);
        }

        [System.Serializable]
        public class WaveFailedNoteChapterState : SavedNarrativeChapterState
        {
            private readonly MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;

            // For deserialization
            private WaveFailedNoteChapterState() { }

            public WaveFailedNoteChapterState(WaveFailedNoteChapter item) : base(item)
            {
                narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);
            }

            public override Chapter Load()
            {
                var chapter = new WaveFailedNoteChapter();

                narrations?.Load(chapter.narrations);

                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
