/*
 * Fires with the train as payload when the train detail view is shown for a freight train on a
 * recurrent contract. The constructor subscribes to the detail-shown event, and Destroy runs the
 * base cleanup before unsubscribing. No timer is given to the base.
 */
using Game.Contract;
using Game.Train;
using UnityEngine.Events;
using static IEventManager;

namespace Game.Story.Triggers.FirstTypeTrainTriggers
{
    public class FirstFreightTrainTrigger : AbstractChapterTrigger<Train.Train>
    {

        public FirstFreightTrainTrigger() : base(null)
        {
            Game.Context.Ctx.Deps.EventManager.StartListening(Game.Context.Ctx.Deps.EventManager.TrainDetailShown, OnTrainDetailsShown);
        }

        public override void Destroy()
        {
            base.Destroy();
            Game.Context.Ctx.Deps.EventManager.StopListening(Game.Context.Ctx.Deps.EventManager.TrainDetailShown, OnTrainDetailsShown);
        }

        void OnTrainDetailsShown(object[] args)
        {
            // The event must carry the train, or null, as its first argument; a null train is
            // skipped below.
            Train.Train entry = (Train.Train)args[0];

            if(entry != null)
            {
                if (entry.Contract.ContractType.Equals(ContractType.Recurrent))
                {
                    if (entry.TrainType.Equals(TrainType.FREIGHT))
                    {
                        OnEventTriggered(entry);
                    }
                }
            }
        } 
    }
}
