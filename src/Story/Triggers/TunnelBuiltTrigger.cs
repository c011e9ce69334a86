/*
 * Fires, with no payload, when a tunnel is built, the timer reports ShouldActivate, and the
 * trigger has not already fired. The timer is reset just before firing. The save state restores
 * only the base state, on a trigger constructed without a timer.
 */
using Game.Railroad;

namespace Game.Story.Triggers
{
    public class TunnelBuiltTrigger : AbstractChapterTrigger<object>
    {
        public TunnelBuiltTrigger(Timer timer = null) : base(timer)
        {
            Game.Context.Ctx.Deps.EventManager.TunnelBuilt += TunnelBuilt;
        }
        
        public override void Destroy()
        {
            Game.Context.Ctx.Deps.EventManager.TunnelBuilt -= TunnelBuilt;
        }
        
        private void TunnelBuilt(Tunnel tunnel)
        {
            // Timer is read before HasBeenTriggered and without a null check, so a timer must be
            // set before any tunnel is built. Both checks must pass for the trigger to fire.
            if (!Timer.ShouldActivate)
            {
                return;
            }

            if (HasBeenTriggered())
                return;

            ResetTimer();
            
            OnEventTriggered();
        }
        
        [System.Serializable]
        public new class TunnelBuiltTriggerState : SavedTriggerState
        {
            private TunnelBuiltTriggerState()
            {
            }

            public TunnelBuiltTriggerState(TunnelBuiltTrigger item) : base(item)
            {
            }
        
            public override AbstractChapterTrigger<object> Load()
            {
                // No timer is given here; the handler needs Timer to be set by the time a tunnel
                // is built.
                TunnelBuiltTrigger trigger = new TunnelBuiltTrigger();
                LoadBase(trigger);
            
                return trigger;
            }
        }
    }
}
