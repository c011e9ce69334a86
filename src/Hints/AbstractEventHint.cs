/*
 * Base for hints triggered by a named game event. Registering starts listening on the event
 * manager, unregistering stops, and each event reaches OnEvent only while
 * HintsController.CanShowHint() returns true.
 */
using Game.Context;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Hints
{
    public abstract class AbstractEventHint : AbstractHint
    {
        protected abstract string Event { get; }

        protected abstract void OnEvent(object[] args);

        protected AbstractEventHint(HintsController hintsController) : base(hintsController)
        {
        }

        public override void OnRegistered()
        {
            base.OnRegistered();
            Ctx.Deps.EventManager.StartListening(Event, OnEventInternal, false);
        }

        public override void OnUnregistered()
        {
            base.OnUnregistered();
            // Removes the same delegate that was added, so Event must return the same name at both
            // times.
            Ctx.Deps.EventManager.StopListening(Event, OnEventInternal);
        }

        private void OnEventInternal(object[] args)
        {
            if (HintsController.CanShowHint())
            {
                OnEvent(args);
            }
        }
    }
}
