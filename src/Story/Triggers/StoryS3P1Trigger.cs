/*
 * Fires, with no payload, when a track is built or a connection's speed changes, in both cases
 * only to a speed other than the first entry of Connection.Speeds. If a timer is given, it must
 * report ShouldActivate, and it is reset just before firing. The save state restores only the base
 * state.
 */
using Game.Railroad;
using UnityEngine.Events;
using static IEventManager;

namespace Game.Story.Triggers
{
    public class StoryS3P1Trigger : AbstractChapterTrigger<object>
    {
        public StoryS3P1Trigger(Timer timer = null) : base(timer)
        {
            Game.Context.Ctx.Deps.EventManager.TrackSpeedChanged += OnTrackSpeedChanged;
            Game.Context.Ctx.Deps.EventManager.StartListening(Game.Context.Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
        }

        public override void Destroy()
        {
            Game.Context.Ctx.Deps.EventManager.TrackSpeedChanged -= OnTrackSpeedChanged;
            Game.Context.Ctx.Deps.EventManager.StopListening(Game.Context.Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
        }

        private void OnTrackBuilt(object[] args)
        {
            if (HasBeenTriggered())
                return;

            // A track built at the first listed speed is ignored, so only a build at a higher
            // speed setting counts.
            if (((Track)args[0]).MaxSpeed.Equals(Connection.Speeds[0]))
            {
                return;
            }

            // Without a timer nothing gates the firing. With a timer, a qualifying change that
            // arrives too early is dropped rather than queued.
            if (Timer != null && !Timer.ShouldActivate)
            {
                return;
            }

            ResetTimer();
            
            OnEventTriggered();
        }

        private void OnTrackSpeedChanged(Connection connection, int oldSpeed, int newSpeed)
        {
            if (HasBeenTriggered())
                return;

            // The same speed rule as for built tracks: changing a connection to the first listed
            // speed never fires.
            if (newSpeed == Connection.Speeds[0])
            {
                return;
            }

            if (Timer != null && !Timer.ShouldActivate)
            {
                return;
            }

            ResetTimer();
            
            OnEventTriggered();
        }

        [System.Serializable]
        public new class StoryS3P1TriggerState : SavedTriggerState
        {
            private StoryS3P1TriggerState()
            {
            }

            public StoryS3P1TriggerState(StoryS3P1Trigger item) : base(item)
            {
            }
        
            public override AbstractChapterTrigger<object> Load()
            {
                // The trigger is built with no timer. LoadBase then applies whatever base state
                // was saved.
                StoryS3P1Trigger trigger = new StoryS3P1Trigger();
                LoadBase(trigger);
            
                return trigger;
            }
        }
    }
}
