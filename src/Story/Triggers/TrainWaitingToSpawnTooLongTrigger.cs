/*
 * Listens for the reassured not-moving event. It fires with the train when a train that is not on
 * board has been waiting for at least maxWaitingTime of game time. Elapsed time is the current
 * game time minus NotMovingSince. The save state keeps only the wait limit and rebuilds the
 * trigger through the constructor, so the subscription is renewed.
 */
using System;
using Game.Context;
using Game.Train;
using static IEventManager;

namespace Game.Story.Triggers
{
    public class TrainWaitingToSpawnTooLongTrigger : AbstractChapterTrigger<Train.Train>
    {
        private readonly TimeSpan maxWaitingTime;

        public TrainWaitingToSpawnTooLongTrigger(TimeSpan maxWaitingTime) : base(null)
        {
            this.maxWaitingTime = maxWaitingTime;
            
            Ctx.Deps.EventManager.TrainNotMovingReassured += CheckAndTrigger;
        }

        private void CheckAndTrigger(Train.Train train)
        {
            // This is the reverse of the on-board trigger: only trains that are not on board are
            // considered, and no station exemption applies.
            if (train.OnBoard)
                return;
            
            // Example: with a 5-minute limit, a train waiting since game minute 20 and checked at
            // minute 24 has waited 4 minutes, so nothing happens. If the difference is null, the <
            // comparison is false and the trigger fires.
            TimeSpan? timeNotMoving = Ctx.Deps.GameControllers.TimeController.CurrentTime - train.NotMovingSince;
            
            if (timeNotMoving < maxWaitingTime)
                return;
            
            OnEventTriggered(train);
        }

        public override void Destroy()
        {
            base.Destroy();
            
            Ctx.Deps.EventManager.TrainNotMovingReassured -= CheckAndTrigger;
        }
        
        [Serializable]
        public new class TrainWaitingToSpawnTooLongTriggerState : SavedTriggerState
        {
            private TimeSpan maxWaitingTime;

            private TrainWaitingToSpawnTooLongTriggerState()
            {
            }
            
            /// <summary>
            /// The parameter has the base type and is cast directly, so passing any other trigger
            /// type throws InvalidCastException.
            /// </summary>
            public TrainWaitingToSpawnTooLongTriggerState(AbstractChapterTrigger<Train.Train> item) : base(item)
            {
                TrainWaitingToSpawnTooLongTrigger trigger = (TrainWaitingToSpawnTooLongTrigger) item;
                maxWaitingTime = trigger.maxWaitingTime;
            }
        
            public override AbstractChapterTrigger<Train.Train> Load()
            {
                TrainWaitingToSpawnTooLongTrigger trigger = new TrainWaitingToSpawnTooLongTrigger(maxWaitingTime);
                LoadBase(trigger);

                return trigger;
            }
        }
    }
}
