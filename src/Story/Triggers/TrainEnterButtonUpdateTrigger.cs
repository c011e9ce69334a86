/*
 * Counts trains that were manually accepted into a station and fires, with no payload, once the
 * count reaches numOfTrainsToActivate. The constructor subscribes to the acceptance event, and
 * Destroy unsubscribes. The save state keeps both the count and the target, so progress survives
 * save and load.
 */
using Game.Context;
using Game.Train;
using System;
using UnityEngine.Events;

namespace Game.Story.Triggers
{
    public class TrainEnterButtonUpdateTrigger : AbstractChapterTrigger<Train.Train>
    {
        /// <summary>
        /// This running total is never reset by this class; it is carried across saves.
        /// </summary>
        private int numOfTrainsManuallyAccepted;
        private readonly int numOfTrainsToActivate;

        public TrainEnterButtonUpdateTrigger(int numOfTrainsToActivate) : base(null)
        {
            this.numOfTrainsToActivate = numOfTrainsToActivate;

            Ctx.Deps.EventManager.ManuallyAcceptedTrainInStation += OnManuallyAcceptedTrainInStation;
        }
        
        public override void Destroy()
        {
            Ctx.Deps.EventManager.ManuallyAcceptedTrainInStation -= OnManuallyAcceptedTrainInStation;
        }

        private void OnManuallyAcceptedTrainInStation(Train.Train train)
        {
            // Counting continues after the target is met, and because the check is >=, every later
            // acceptance also reaches OnEventTriggered. With a target of 2, the second, third and
            // later acceptances all do. A target of 0 or less makes the first acceptance qualify.
            numOfTrainsManuallyAccepted++;

            if (numOfTrainsManuallyAccepted >= numOfTrainsToActivate)
            {
                OnEventTriggered();
            }
        }

        [Serializable]
        public new class TrainEnterButtonUpdateTriggerState : SavedTriggerState
        {
            private int numOfTrainsManuallyAccepted;
            private int numOfTrainsToActivate;

            private TrainEnterButtonUpdateTriggerState()
            {
            }

            public TrainEnterButtonUpdateTriggerState(TrainEnterButtonUpdateTrigger item) : base(item)
            {
                numOfTrainsManuallyAccepted = item.numOfTrainsManuallyAccepted;
                numOfTrainsToActivate = item.numOfTrainsToActivate;
            }

            public override AbstractChapterTrigger<Train.Train> Load()
            {
                // The target goes through the constructor because it is readonly. The count is
                // restored through the initializer, which the nested class can reach because it
                // sees private members.
                TrainEnterButtonUpdateTrigger trigger = new TrainEnterButtonUpdateTrigger(numOfTrainsToActivate)
                {
                    numOfTrainsManuallyAccepted = numOfTrainsManuallyAccepted
                };
                LoadBase(trigger);
                return trigger;
            }
        }
    }
}
