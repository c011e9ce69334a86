/*
 * Polls its timer on each fixed-update tick, after the base tick handling, and fires with no
 * payload once the timer reports ShouldActivate. It subscribes to no events. Its private
 * null-timer constructor is used by the save state, whose Load then applies the saved base state.
 */
namespace Game.Story.Triggers
{
    public class TimerTrigger : AbstractChapterTrigger<object>
    {
        public TimerTrigger(Timer timer) : base(timer)
        {
        }

        private TimerTrigger() : base(null)
        {
        }

        public override void OnFixedUpdateCall()
        {
            base.OnFixedUpdateCall();
            
            if (HasBeenTriggered())
                return;

            // Timer is read without a null check, so the trigger must have a timer by its first
            // fixed update.
            if (Timer.ShouldActivate)
                OnEventTriggered();
        }
        
        [System.Serializable]
        public new class TimerTriggerState : SavedTriggerState
        {
            private TimerTriggerState()
            {
            }

            public TimerTriggerState(TimerTrigger item) : base(item)
            {
            }
        
            public override AbstractChapterTrigger<object> Load()
            {
                TimerTrigger trigger = new TimerTrigger();
                LoadBase(trigger);
            
                return trigger;
            }
        }
    }
}
