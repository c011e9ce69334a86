/*
 * Plays a wave-finished narration chosen by the finished wave's ordinal from a fixed table of
 * keys, each valid for a range of waves. WaveFinishedTrigger supplies a tuple of ordinal and flag.
 * OnTrigger accepts the tuple only when the flag is false and rush narrations are not muted, and
 * activation may be delayed. Within a range, each key plays once; when none is left, that range's
 * played flags are reset. Saved state copies the table, and Load merges it by key into a fresh
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.WavesOfChaosChapters
{
    public class WaveFinishedNoteChapter : TriggerBasedChapter<Tuple<int, bool>>
    {
        public override bool Reusable => true;
        protected override bool DelayedActivationAllowed => true;

        private int waveOrdinal;

        /// <summary>
        /// The entries are structs, so any change to a played flag must be written back into the
        /// list by index.
        /// </summary>
        private readonly List<NarrationToPlay> narrations = new List<NarrationToPlay>
        {
            new NarrationToPlay("wave1_finished_woc", false, fromWaveNumber: 1, toWaveNumber: 1),
            new NarrationToPlay("wave[2-4]1_finished_woc", false, fromWaveNumber: 2, toWaveNumber: 4),
            new NarrationToPlay("wave[2-4]2_finished_woc", false, fromWaveNumber: 2, toWaveNumber: 4),
            new NarrationToPlay("wave[2-4]3_finished_woc", false, fromWaveNumber: 2, toWaveNumber: 4),
            new NarrationToPlay("wave[2-4]4_finished_woc", false, fromWaveNumber: 2, toWaveNumber: 4),
            new NarrationToPlay("wave[2-4]5_finished_woc", false, fromWaveNumber: 2, toWaveNumber: 4),
            new NarrationToPlay("wave[5-7]1_finished_woc", false, fromWaveNumber: 5, toWaveNumber: 7),
            new NarrationToPlay("wave[5-7]2_finished_woc", false, fromWaveNumber: 5, toWaveNumber: 7),
            new NarrationToPlay("wave[5-7]3_finished_woc", false, fromWaveNumber: 5, toWaveNumber: 7),
            new NarrationToPlay("wave[5-7]4_finished_woc", false, fromWaveNumber: 5, toWaveNumber: 7),
            new NarrationToPlay("wave[8-9]1_finished_woc", false, fromWaveNumber: 8, toWaveNumber: 9),
            new NarrationToPlay("wave[8-9]2_finished_woc", false, fromWaveNumber: 8, toWaveNumber: 9),
            new NarrationToPlay("wave[8-9]3_finished_woc", false, fromWaveNumber: 8, toWaveNumber: 9),
            new NarrationToPlay("wave10_finished_woc", false, fromWaveNumber: 10, toWaveNumber: 10),
        };

        public WaveFinishedNoteChapter()
        {
            SetTrigger(new WaveFinishedTrigger());
            // When the tutorial is not to run, the wave-1 entry at index 0 is dropped, leaving
            // wave 1 with no candidates, so finishing wave 1 then plays nothing.
            if (!Game.Level.Waves.StartWaveChapter.ShouldRunTutorial())
            {
                narrations.RemoveAt(0);
            }
        }

        protected override bool OnTrigger(Tuple<int, bool> wave)
        {
            return wave.Item2 == false && !PlayerSettings.HasMutedRushNarrations();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            waveOrdinal = trigger.Context.Item1;

            // Example: for wave 3, the candidates are the wave[2-4] entries not yet marked as
            // played, up to five of them.
            var availableNarrations = narrations.Where(narration =>
                narration.fromWaveNumber <= waveOrdinal && narration.toWaveNumber >= waveOrdinal && !narration.narrationPlayedState).ToList();

            // default leaves narrationKey null, which the check below treats as having no
            // candidate.
            NarrationToPlay toPlay = default;
            
            if (availableNarrations.Count > 0)
            {
                toPlay = availableNarrations[UnityEngine.Random.Range(0, availableNarrations.Count)];
            }

            // Every entry for this wave has been played. Its flags are reset and nothing plays
            // this time, so the next activation in this range picks from the full set again.
            if (string.IsNullOrEmpty(toPlay.narrationKey))
            {
                for (var i = 0; i < narrations.Count; i++)
                {
                    var narration = narrations[i];
                    if (narration.fromWaveNumber <= waveOrdinal && narration.toWaveNumber >= waveOrdinal)
                    {
                        narration.narrationPlayedState = false;
                        narrations[i] = narration;
                    }
                }
            }
            else
            {
                // toPlay is a copy; the flag is set on it and then stored back at the index found
                // by key.
                toPlay.narrationPlayedState = true;
                var playedKey = toPlay.narrationKey;
                var playedIndex = narrations.FindIndex(narration => narration.narrationKey == playedKey);
                if (playedIndex >= 0)
                {
                    narrations[playedIndex] = toPlay;
                }
                RunNarration(new NarrationDefinition(toPlay.narrationKey).Immediately());
            }

            // This runs on every activation, including the reset path that plays no narration.
            PlayerSettings.SetPlayedWavesOfChaos(true);

            trigger.Clear();
        }

        public override bool IsFinished()
        {
            // The chapter counts as finished whenever the trigger holds no firing; the base finish
            // state is not consulted.
            return !trigger.HasBeenTriggered();
        }

        public override SavedChapterState GetSavedState()
        {
            return new WaveFinishedNoteChapterState(this);
        }

        [Serializable]
        private struct NarrationToPlay
        {
            public string narrationKey;
            public bool narrationPlayedState;
            public int fromWaveNumber;
            public int toWaveNumber;

            public NarrationToPlay(string narrationKey, bool narrationPlayedState, int fromWaveNumber,
                int toWaveNumber)
            {
                this.narrationKey = narrationKey;
                this.fromWaveNumber = fromWaveNumber;
                this.toWaveNumber = toWaveNumber;
                this.narrationPlayedState = narrationPlayedState;
            }
        }

        [Serializable]
        public class WaveFinishedNoteChapterState : TriggerBasedChapterState
        {
            private readonly List<NarrationToPlay> narrations;
            
            // For deserialization
            private WaveFinishedNoteChapterState() { }

            public WaveFinishedNoteChapterState(WaveFinishedNoteChapter item) : base(item)
            {
                // ToList copies the list, and the struct entries are copied by value, so later
                // plays do not alter this saved state.
                narrations = item.narrations.ToList();
            }

            public override Chapter Load()
            {
                var chapter = new WaveFinishedNoteChapter();

                var ordinal = 0;
                // Maps each key of the fresh table to its index. For example, with the wave-1
                // entry removed, wave[2-4]1_finished_woc maps to 0 instead of 1.
                var dictionary = chapter.narrations.ToDictionary(n => n.narrationKey, _ => ordinal++);
                
                foreach (var narration in narrations)
                {
                    // Saved entries whose key is missing from the fresh table are dropped, such as
                    // the wave-1 entry when the tutorial is skipped. The others replace the fresh
                    // entries, ranges and played flags included.
                    if (dictionary.ContainsKey(narration.narrationKey))
                    {
                        var index = dictionary[narration.narrationKey];
                        chapter.narrations[index] = narration;
                    }
                }
                
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
