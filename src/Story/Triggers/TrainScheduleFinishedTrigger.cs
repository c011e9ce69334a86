/*
 * When a train finishes its schedule and the timer reports ShouldActivate, resets the timer and
 * fires with a flag. The flag is true when that train was late for at least one visit and false
 * otherwise. The save state restores only the base state, on a trigger built without a timer.
 */
using Game.Train;
using static IEventManager;

namespace Game.Story.Triggers
{
    public class TrainScheduleFinishedTrigger : AbstractChapterTrigger<bool>
    {
        public TrainScheduleFinishedTrigger(Timer timer = null) : base(timer)
        {
            Game.Context.Ctx.Deps.EventManager.StartListening(Game.Context.Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
        }

        public override void Destroy()
        {
            Game.Context.Ctx.Deps.EventManager.StopListening(Game.Context.Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
        }

        private void OnTrainScheduleFinished(object[] args)
        {
            if (HasBeenTriggered())
                return;

            // Timer is dereferenced here, so it must be set before any schedule finishes. A finish
            // that arrives while the timer is not ready is dropped.
            if (!Timer.ShouldActivate)
            {
                return;
            }
            ResetTimer();
            // Using as gives null for a missing or non-train argument, and that case reports false
            // instead of throwing.
            Train.Train train = args[0] as Train.Train;

            // Example: a train with one late visit has AllVisitsOnTime false, so the payload is
            // true.
            OnEventTriggered(train != null && !train.AllVisitsOnTime);
        }
        
        [System.Serializable]
        public new class TrainScheduleFinishedTriggerState : SavedTriggerState
        {
            private TrainScheduleFinishedTriggerState()
            {
            }

            public TrainScheduleFinishedTriggerState(TrainScheduleFinishedTrigger item) : base(item)
            {
            }
        
            public override AbstractChapterTrigger<bool> Load()
            {
                TrainScheduleFinishedTrigger trigger = new TrainScheduleFinishedTrigger();
                LoadBase(trigger);
            
                return trigger;
            }
        }
    }
}
