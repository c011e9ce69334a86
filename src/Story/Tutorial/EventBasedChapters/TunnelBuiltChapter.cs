/*
 * Plays one of two randomly chosen tunnel narrations each time the TunnelBuiltTrigger fires, and
 * stays reusable without limit. The private constructor registers both narration keys, and the
 * public one chains to it and adds the trigger. OnActivate starts the narration immediately and
 * clears the trigger. The saved state stores both the narration picker's state and a typed trigger
 * state, and Load writes the picker state back onto the new chapter's picker.
 */
using Game.Narrations;
using Game.Story.Triggers;
using MessagePack;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class TunnelBuiltChapter : TriggerBasedChapter<object>
    {
        private readonly MultipleChapterNarrations narrations = new();
        protected override bool DelayedActivationAllowed => false;
        /// <summary>
        /// Always true, so the chapter can fire again after every tunnel.
        /// </summary>
        public override bool Reusable => true;

        public TunnelBuiltChapter(Timer timer) : this()
        {
            SetTrigger(new TunnelBuiltTrigger(timer));
        }

        private TunnelBuiltChapter()
        {
            narrations.WithNarration("tunnel_built1");
            narrations.WithNarration("tunnel_built2");
        }

        protected override bool OnTrigger(object context)
        {
            // Any event counts; the object context is ignored.
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration(), false).Immediately());
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState() => new TunnelBuiltChapterState(this);

        [System.Serializable]
        public class TunnelBuiltChapterState : TriggerBasedChapterState
        {
            private MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;

            private TunnelBuiltChapterState()
            {}

            public TunnelBuiltChapterState(TunnelBuiltChapter item) : base(item)
            {
                narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);
                trigger = new TunnelBuiltTrigger.TunnelBuiltTriggerState((TunnelBuiltTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                TunnelBuiltChapter item = new TunnelBuiltChapter();
                // When the narrations field is null, for example in data saved without it, the two
                // keys from the private constructor are kept.
                narrations?.Load(item.narrations);
                LoadBase(item);
                return item;
            }
        }
    }
}
