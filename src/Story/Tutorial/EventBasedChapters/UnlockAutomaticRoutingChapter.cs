/*
 * Runs the unlock-automatic-routing tutorial step. Once the UnlockAutomaticRoutingTrigger fires,
 * OnActivate plays the intro narration. The NarrationStopped handler, subscribed in
 * AfterActivationOrLoadAsActive and removed in OnDestroy, adds the upgrade task when that intro
 * ends. Game time is set to zero while the step is active and back to normal in OnFinish, which
 * also registers the follow-up UseAutoSignalReminderChapter. The saved state keeps the click count
 * and a typed trigger state.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using Game.Tasks;
using MessagePack;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class UnlockAutomaticRoutingChapter : TriggerBasedChapter<object>
    {
        private readonly int numOfClicksToTrigger;
        protected override bool DelayedActivationAllowed => false;

        public UnlockAutomaticRoutingChapter(int numOfClicksToTrigger)
        {
            this.numOfClicksToTrigger = numOfClicksToTrigger;
            SetTrigger(new UnlockAutomaticRoutingTrigger(numOfClicksToTrigger));
        }

        protected override bool OnTrigger(object context)
        {
            return true;
        }

        /// <summary>
        /// Runs both on activation and after loading as active, so the subscription and the zeroed
        /// time are set up again after a reload.
        /// </summary>
        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.GameControllers.TimeController.TimeZero();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Played through the NarrationController directly, so the stop event reports this
            // exact voiceover key.
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("unlock_automatic_routing_intro").Immediately());
            trigger.Clear();
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Every stopped narration reaches this handler; only the intro adds the task. If the
            // intro stops again, another task is added and lastTask points to the newer one.
            if (narration.Voiceover == "unlock_automatic_routing_intro")
            {
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(UnlockAutomaticRoutingUpgradeTask.Create());
            }
        }

        public override void OnFinish()
        {
            base.OnFinish();
            // The follow-up reminder takes 15 as its click count and a timer built from zero and
            // five minutes.
            Ctx.Deps.StoryController.RegisterChapter(new UseAutoSignalReminderChapter(15, new Timer(System.TimeSpan.Zero, System.TimeSpan.FromMinutes(5))));
            // Restores the speed set to zero in AfterActivationOrLoadAsActive.
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribing here stops a destroyed chapter from adding tasks.
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        public override SavedChapterState GetSavedState() => new UnlockAutomaticRoutingChapterState(this);

        [System.Serializable]
        public class UnlockAutomaticRoutingChapterState : TriggerBasedChapterState
        {
            private int numOfClicksToTrigger;

            private UnlockAutomaticRoutingChapterState()
            {}

            public UnlockAutomaticRoutingChapterState(UnlockAutomaticRoutingChapter item) : base(item)
            {
                numOfClicksToTrigger = item.numOfClicksToTrigger;
                trigger = new UnlockAutomaticRoutingTrigger.UnlockAutomaticRoutingTriggerState((UnlockAutomaticRoutingTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                UnlockAutomaticRoutingChapter item = new UnlockAutomaticRoutingChapter(numOfClicksToTrigger);
                LoadBase(item);
                return item;
            }
        }
    }
}
