/*
 * Fires with the train as payload when the train detail view is shown for a train on a one-off
 * contract whose type is anything but freight. The constructor subscribes to the detail-shown
 * event, and Destroy runs the base cleanup before unsubscribing.
 */
using Game.Contract;
using Game.Train;
using UnityEngine.Events;
using static IEventManager;

namespace Game.Story.Triggers.FirstTypeTrainTriggers
{
    public class FirstOneOffNotFreightTrainTrigger : AbstractChapterTrigger<Train.Train>
    {
        public FirstOneOffNotFreightTrainTrigger() : base(null)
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
            Train.Train entry = (Train.Train)args[0];

            if (entry != null)
            {
                if (entry.Contract.ContractType.Equals(ContractType.OneOff))
                {
                    // The negation makes every non-freight type match, so IC and URBAN trains both
                    // qualify.
                    if (!entry.TrainType.Equals(TrainType.FREIGHT))
                    {
                        OnEventTriggered(entry);
                    }
                }
            }
        }
    }
}
