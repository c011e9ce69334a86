/*
 * Fires with the train as payload when the train detail view is shown for a train whose IsKeepType
 * flag is set. The constructor subscribes to the detail-shown event, and Destroy runs the base
 * cleanup before unsubscribing.
 */
using Game.Contract;
using Game.Train;
using UnityEngine.Events;
using static IEventManager;

namespace Game.Story.Triggers.FirstTypeTrainTriggers
{
    public class FirstTrainEndInCyTrigger : AbstractChapterTrigger<Train.Train>
    {
        public FirstTrainEndInCyTrigger() : base(null)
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

            // For a null train, the null-conditional yields null rather than true, so that train
            // is skipped without a separate check.
            if(entry?.IsKeepType == true)
            {
                OnEventTriggered(entry);
            }
        } 
    }
}
