/*
 * Plays the faster-tracks note once the TimerTrigger fires while the wallet holds at least
 * 200,000. OnActivate starts the narration immediately and clears the trigger. The saved state
 * holds a typed timer trigger state, and Load builds the chapter with no timer before calling
 * LoadBase.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using MessagePack;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class UnlockFasterTracksNoteChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        protected override bool OnTrigger(object context)
        {
            // The boundary is inclusive: a balance of 199,999 returns false and 200,000 returns
            // true.
            return Ctx.Deps.GameControllers.Wallet.MoneyAmount >= 200_000;
        }

        /// <summary>
        /// With the default null timer, the TimerTrigger's timer wrappers do nothing.
        /// </summary>
        public UnlockFasterTracksNoteChapter(Timer timer = null)
        {
            SetTrigger(new TimerTrigger(timer));
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("unlock_faster_tracks_note").Immediately());
            trigger.Clear();
        }
        
        public override SavedChapterState GetSavedState() => new UnlockFasterTracksNoteState(this);

        [System.Serializable]
        public class UnlockFasterTracksNoteState : TriggerBasedChapterState
        {
            private UnlockFasterTracksNoteState()
            {}

            public UnlockFasterTracksNoteState(UnlockFasterTracksNoteChapter item) : base(item)
            {
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                UnlockFasterTracksNoteChapter item = new UnlockFasterTracksNoteChapter();
                LoadBase(item);
                return item;
            }
        }
    }
}
