/*
 * Counts clicks on manual semaphores whose reported state is not Allocated, but only while the
 * timer reports ShouldActivate and AutomaticRouting has been researched. It fires, with no
 * payload, once the count reaches the target. The save state keeps the target and the count, and
 * rebuilds the trigger with a null timer.
 */
using Game.Railroad;
using UnityEngine.Events;
using static IEventManager;

namespace Game.Story.Triggers
{
    public class UseAutoSignalReminderTrigger : AbstractChapterTrigger<object>
    {
        private int numOfSignalsClicks;
        private readonly int numOfClicksToTrigger;

        public UseAutoSignalReminderTrigger(int numOfClicksToTrigger, Timer timer) : base(timer)
        {
            this.numOfClicksToTrigger = numOfClicksToTrigger;

            Game.Context.Ctx.Deps.EventManager.StartListening(Game.Context.Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
        }

        public override void Destroy()
        {
            Game.Context.Ctx.Deps.EventManager.StopListening(Game.Context.Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
        }

        private void OnNodeClicked(object[] args)
        {
            if (HasBeenTriggered())
                return;

            // The timer and research gates come before the node checks. Clicks made while either
            // gate fails are not counted at all, unlike the time gate in the automatic routing
            // unlock trigger, where early clicks still count.
            if (!Timer.ShouldActivate)
            {
                return;
            }

            // Until AutomaticRouting is researched, no click counts toward the target.
            if (!Game.Context.Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AutomaticRouting))
            {
                return;
            }

            if (!(args[0] is Semaphore))
                return;

            Semaphore semaphore = (Semaphore)args[0];
            Node.State state = (Node.State)args[1];

            // Automatic semaphores and clicks that report Allocated are skipped and leave the
            // count unchanged.
            if (semaphore == null || semaphore.Type != Semaphore.SemaphoreType.Manual || state == Node.State.Allocated)
                return;

            numOfSignalsClicks = numOfSignalsClicks + 1;

            // Example: with a target of 2, the second counted manual click fires. Clicks that come
            // before the research is done are not counted.
            if (numOfSignalsClicks >= numOfClicksToTrigger)
            {
                OnEventTriggered();
            }
        }

        [System.Serializable]
        public new class UseAutoSignalReminderTriggerState : SavedTriggerState
        {
            private int numOfClicksToTrigger;
            private int numOfSignalsClicks;

            private UseAutoSignalReminderTriggerState()
            {
            }

            public UseAutoSignalReminderTriggerState(UseAutoSignalReminderTrigger item) : base(item)
            {
                numOfClicksToTrigger = item.numOfClicksToTrigger;
                numOfSignalsClicks = item.numOfSignalsClicks;
            }

            public override AbstractChapterTrigger<object> Load()
            {
                // The trigger is constructed with a null timer. OnNodeClicked reads Timer without
                // a null check, so a timer must be present before the first click after loading.
                UseAutoSignalReminderTrigger trigger = new UseAutoSignalReminderTrigger(numOfClicksToTrigger, null)
                {
                    numOfSignalsClicks = numOfSignalsClicks
                };
                LoadBase(trigger);

                return trigger;
            }
        }
    }
}
