/*
 * Listens for the reassured not-moving event. It fires with the train when an on-board train that
 * is not stopped at a station has been still for at least maxWaitingTime of game time. The save
 * state keeps only the wait limit and rebuilds the trigger through the constructor, so the event
 * subscription is made again.
 */
using System;
using Game.Context;
using Game.Train;
using static IEventManager;

namespace Game.Story.Triggers
{
    // When train is not moving longer than maxWaitingTime
    public class TrainNotMovingTooLongTrigger : AbstractChapterTrigger<Train.Train>
    {
        private readonly TimeSpan maxWaitingTime;
        
        public TrainNotMovingTooLongTrigger(TimeSpan maxWaitingTime) : base(null)
        {
            this.maxWaitingTime = maxWaitingTime;
            
            Ctx.Deps.EventManager.TrainNotMovingReassured += CheckAndTrigger;
        }

        private void CheckAndTrigger(Train.Train train)
        {
            if (!train.OnBoard)
                return;
            
            // A train held at a station is exempt, however long it has waited.
            if (train.StopReasons.Contains(StopReason.Station))
                return;

            // Example: with a 10-minute limit, a train still since game minute 30 and checked at
            // minute 42 has been still for 12 minutes, so the trigger fires. If the difference is
            // null, the < comparison is false and the trigger also fires.
            TimeSpan? timeNotMoving = Ctx.Deps.GameControllers.TimeController.CurrentTime - train.NotMovingSince;
            
            if (timeNotMoving < maxWaitingTime)
                return;
            
            // Nothing here checks HasBeenTriggered, so every qualifying event reaches
            // OnEventTriggered.
            OnEventTriggered(train);
        }

        public override void Destroy()
        {
            base.Destroy();
            
            Ctx.Deps.EventManager.TrainNotMovingReassured -= CheckAndTrigger;
        }

        [Serializable]
        public new class TrainNotMovingTooLongTriggerState : SavedTriggerState
        {
            private TimeSpan maxWaitingTime;

            private TrainNotMovingTooLongTriggerState()
            {
            }
            
            public TrainNotMovingTooLongTriggerState(TrainNotMovingTooLongTrigger item) : base(item)
            {
                maxWaitingTime = item.maxWaitingTime;
            }
        
            public override AbstractChapterTrigger<Train.Train> Load()
            {
                TrainNotMovingTooLongTrigger trigger = new TrainNotMovingTooLongTrigger(maxWaitingTime);
                LoadBase(trigger);

                return trigger;
            }
        }
    }
}
