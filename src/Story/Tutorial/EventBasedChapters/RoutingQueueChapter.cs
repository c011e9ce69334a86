/*
 * Plays the routing_queue_note narration when its RoutingQueueTrigger fires. The trigger is built
 * from a path count and a timer. If AutoRoutingQueue is already researched when the trigger fires,
 * the chapter marks itself as unable to activate and refuses. The saved state keeps the trigger
 * state, and Load rebuilds the chapter through a private constructor that sets no trigger.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class RoutingQueueChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public RoutingQueueChapter(int numOfPossiblePathsToTrigger, Timer timer)
        {
            SetTrigger(new RoutingQueueTrigger(numOfPossiblePathsToTrigger, timer));
        }
        
        private RoutingQueueChapter(){}

        protected override bool OnTrigger(object context)
        {
            // The research check runs on each trigger. Once CanNotBeActivated is set, nothing here
            // clears it, so the chapter stays refused.
            if(Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AutoRoutingQueue))
                CanNotBeActivated = true;
            return !CanNotBeActivated;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition("routing_queue_note").Immediately());
            // Cleared after the note is queued, so one trigger leads to one narration.
            trigger.Clear();
        }
        
        public override Chapter.SavedChapterState GetSavedState()
        {
            return new RoutingQueueChapterState(this);
        }
        
        [Serializable]
        public class RoutingQueueChapterState : TriggerBasedChapterState
        {
            private RoutingQueueChapterState(){}
            
            public RoutingQueueChapterState(RoutingQueueChapter item) : base(item)
            {
                // The routing queue trigger's own state is saved so that its progress carries
                // over.
                trigger = new RoutingQueueTrigger.RoutingQueueTriggerState((RoutingQueueTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var result = new RoutingQueueChapter();
                
                LoadBase(result);

                return result;
            }
        }
    }
}
