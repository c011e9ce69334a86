/*
 * Fires, with no payload, when the track-built event carries a non-null track, unless the trigger
 * has already fired. The constructor subscribes to the event, and Destroy unsubscribes.
 */
using Game.Railroad;
using UnityEngine.Events;
using static IEventManager;

namespace Game.Story.Triggers
{
    public class TrackBuiltTrigger : AbstractChapterTrigger<object>
    {
        public TrackBuiltTrigger() : base(null)
        {
            Game.Context.Ctx.Deps.EventManager.StartListening(Game.Context.Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
        }

        public override void Destroy()
        {
            Game.Context.Ctx.Deps.EventManager.StopListening(Game.Context.Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
        }

        private void OnTrackBuilt(object[] args)
        {
            if (HasBeenTriggered())
                return;

            // The first argument must be a Track or null; a null track is ignored.
            Track track = ((Track)args[0]);
            if (track != null)
            {
                OnEventTriggered();
            }
        }
    }
}
