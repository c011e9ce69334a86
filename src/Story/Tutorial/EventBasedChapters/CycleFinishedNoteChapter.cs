/*
 * Plays a short narration each time a cycle finishes, drawn from a good-cycle pool or a bad-cycle
 * pool chosen by the bool the CycleFinishedTrigger supplies as context. Each entry carries a
 * played flag. OnActivate plays the first unplayed entry of the matching pool, and once that pool
 * is used up it resets the pool's flags and starts over. The flags go through the nested saved
 * state, so the rotation survives save and load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class CycleFinishedNoteChapter : TriggerBasedChapter<bool>
    {
        public override bool Reusable => true;

        protected override bool DelayedActivationAllowed => false;

        public CycleFinishedNoteChapter()
        {
            SetTrigger(new CycleFinishedTrigger());
        }

        protected override bool OnTrigger(bool context)
        {
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            // Picks in list order. For example, on a good cycle with good1 and good2 already
            // played, good3 is chosen.
            var narrationToPlay = narrations.FirstOrDefault(narration =>
                !narration.narrationPlayedState && narration.isItGoodCycleNarration == trigger.Context);

            // The pool for this context is used up. Only entries of the same kind are reset, so
            // after a fourth good cycle good1 to good3 are unplayed again and good1 plays, while
            // bad1 keeps its flag.
            if (narrationToPlay == null)
            {
                narrations.Where(narration => narration.isItGoodCycleNarration == trigger.Context)
                    .ForEach(narration => narration.narrationPlayedState = false);
                narrationToPlay = narrations.FirstOrDefault(narration =>
                    !narration.narrationPlayedState && narration.isItGoodCycleNarration == trigger.Context);
            }

            // The list below has entries for both contexts, so this check matters only if a pool
            // is left empty.
            if (narrationToPlay != null)
            {
                narrationToPlay.narrationPlayedState = true;
                RunNarration(new NarrationDefinition(narrationToPlay.narrationKey).Immediately());
            }
            
            // Clearing after each play leaves the trigger ready for the next cycle, since the
            // chapter is reusable.
            trigger.Clear();
        }
        
        public override Chapter.SavedChapterState GetSavedState()
        {
            return new CycleFinishedNoteChapterState(this);
        }
        
        [Serializable]
        private class NarrationToPlay
        {
            private NarrationToPlay() { }
            
            public NarrationToPlay(string narrationKey, bool narrationPlayedState, bool isItGoodCycleNarration)
            {
                this.narrationKey = narrationKey;
                this.narrationPlayedState = narrationPlayedState;
                this.isItGoodCycleNarration = isItGoodCycleNarration;
            }
            
            public string narrationKey;
            public bool narrationPlayedState;
            public bool isItGoodCycleNarration;
        }
        
        /// <summary>
        /// The default pool has three good-cycle entries and one bad-cycle entry, all unplayed.
        /// Because of this, every bad cycle after a reset replays bad1.
        /// </summary>
        private readonly List<NarrationToPlay> narrations = new List<NarrationToPlay>
        {
            new NarrationToPlay("cycle_end_good1", false, true),
            new NarrationToPlay("cycle_end_good2", false, true),
            new NarrationToPlay("cycle_end_good3", false, true),
            new NarrationToPlay("cycle_end_bad1", false, false),
        };

        [Serializable]
        public class CycleFinishedNoteChapterState : TriggerBasedChapterState
        {
            private readonly List<NarrationToPlay> narrations = new List<NarrationToPlay>();

            private CycleFinishedNoteChapterState(){}
            
            public CycleFinishedNoteChapterState(CycleFinishedNoteChapter item) : base(item)
            {
                // Adds references to the live entries, so the played flags as they stand at save
                // time are what gets stored.
                item.narrations.ForEach(narration => narrations.Add(narration));
                trigger = new CycleFinishedTrigger.CycleFinishedTriggerState((CycleFinishedTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var result = new CycleFinishedNoteChapter();

                var ordinal = 0;
                // The counter in the lambda numbers keys by list position, so cycle_end_bad1 maps
                // to 3. ToDictionary throws on a duplicate key, so keys in the default list must
                // stay unique.
                var originalIndexes = result.narrations.ToDictionary(n => n.narrationKey, _ => ordinal++);
                foreach (var narration in narrations)
                {
                    // Saved entries whose key is not in the default list are dropped. Default
                    // entries with no saved match keep their unplayed state.
                    if (originalIndexes.ContainsKey(narration.narrationKey))
                    {
                        var index = originalIndexes[narration.narrationKey];
                        result.narrations[index] = narration;
                    }
                }
                
                LoadBase(result);

                return result;
            }
        }
    }
}
