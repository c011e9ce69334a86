/*
 * A narrative chapter that becomes ready when its trigger fires, or once an optional expiration
 * time has passed since registration; OnTrigger makes the final decision from the trigger's
 * context. The trigger is updated every fixed step. It is cleared while another chapter is active
 * unless delayed activation is allowed, and destroyed with the chapter unless the chapter is
 * reusable.
 */
#nullable enable
using System;
using Game.Context;
using Game.Story.Triggers;
using JetBrains.Annotations;

namespace Game.Story
{
    public abstract class TriggerBasedChapter<T> : NarrativeChapter
    {
        protected AbstractChapterTrigger<T>? trigger;

        private TimeSpan registrationTime;

        protected abstract bool DelayedActivationAllowed { get; }

        protected abstract bool OnTrigger([CanBeNull] T context);

        public override bool ShouldActivate
        {
            get
            {
                if (trigger == null) return false;
                if (trigger.HasBeenTriggered() || Ctx.Deps.GameControllers.TimeController.CurrentTime.Subtract(registrationTime) >= ExpirationTime)
                {
                    return OnTrigger(trigger.Context);
                }

                return false;
            }
        }

        /// <summary>
        /// Defaults to TimeSpan.MaxValue, so in practice only the trigger can activate the chapter.
        /// </summary>
        public virtual TimeSpan ExpirationTime => TimeSpan.MaxValue;

        protected void SetTrigger(AbstractChapterTrigger<T> trigger)
        {
            this.trigger = trigger;
        }

        public override void OnAnotherActiveChapterUpdate(Chapter activeChapter)
        {
            if (DelayedActivationAllowed) return;

            trigger?.Clear();
        }

        public override void OnRegister()
        {
            base.OnRegister();

            // A registration time already set, for example by LoadBase, is kept, so expiration
            // counts from the first registration.
            if (registrationTime == TimeSpan.Zero)
            {
                registrationTime = Ctx.Deps.GameControllers.TimeController.CurrentTime;
            }
        }

        public override void OnFixedUpdateCall()
        {
            base.OnFixedUpdateCall();
            // A trigger must have been set through SetTrigger before the chapter is updated.
            trigger!.OnFixedUpdateCall();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            if (Reusable) return;

            trigger?.Destroy();
        }

        [System.Serializable]
        public abstract class TriggerBasedChapterState : SavedNarrativeChapterState
        {
            protected AbstractChapterTrigger<T>.SavedTriggerState? trigger;

            protected TimeSpan registrationTime;

            protected TriggerBasedChapterState()
            {
            }

            protected TriggerBasedChapterState(TriggerBasedChapter<T> item) : base(item)
            {
                this.registrationTime = item.registrationTime;
            }

            protected void LoadBase(TriggerBasedChapter<T> item)
            {
                // Without a saved trigger, the chapter keeps the trigger it already has.
                if (trigger != null)
                    item.trigger = trigger.Load();

                item.registrationTime = registrationTime;
                base.LoadBase(item);
            }
        }
    }
}
