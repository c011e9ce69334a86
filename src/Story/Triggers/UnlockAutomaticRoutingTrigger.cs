/*
 * Counts clicks on manual semaphores whose reported state is not Allocated. It fires, with no
 * payload, once the count reaches the target and the game time has passed a gate. Each stopped
 * narration moves the gate to five game minutes after the stop. The save state keeps the target,
 * the count and the gate time.
 */
using Game.Narrations;
using Game.Railroad;
using UnityEngine.Events;
using static IEventManager;
using System;

namespace Game.Story.Triggers
{
    public class UnlockAutomaticRoutingTrigger : AbstractChapterTrigger<object>
    {
        private int numOfSignalsClicks;
        private readonly int numOfClicksToTrigger;

        /// <summary>
        /// The gate defaults to zero, so before any narration stops, the time condition holds
        /// whenever the current game time is zero or more.
        /// </summary>
        TimeSpan timeToTrigger;

        public UnlockAutomaticRoutingTrigger(int numOfClicksToTrigger) : base(null)
        {
            this.numOfClicksToTrigger = numOfClicksToTrigger;

            Game.Context.Ctx.Deps.EventManager.StartListening(Game.Context.Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
            Game.Context.Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
        }
        public override void Destroy()
        {
            Game.Context.Ctx.Deps.EventManager.StopListening(Game.Context.Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
            Game.Context.Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        void OnNarrationStopped(Narration narration)
        {
            // Any narration that stops, of any kind, moves the gate. Example: a stop at game time
            // 1:00:00 lets the trigger fire only from 1:05:00. A later narration pushes the gate
            // back out again.
            timeToTrigger = Game.Context.Ctx.Deps.GameControllers.TimeController.CurrentTime.Add(TimeSpan.FromMinutes(5));
        }

        private void OnNodeClicked(object[] args)
        {
            if (HasBeenTriggered())
                return;

            if (!(args[0] is Semaphore))
                return;

            Semaphore semaphore = (Semaphore)args[0];
            Node.State state = (Node.State)args[1];

            // args[1] is read as the state the click reported. Automatic semaphores and clicks
            // reporting Allocated are not counted.
            if (semaphore == null || semaphore.Type != Semaphore.SemaphoreType.Manual || state == Node.State.Allocated)
                return;

            numOfSignalsClicks = numOfSignalsClicks + 1;

            // Clicks made before the gate opens still count. With a target of 3, three clicks
            // during the wait and one more after the gate opens fire on that fourth click, because
            // the count is 4 and the time condition now holds.
            if (Game.Context.Ctx.Deps.GameControllers.TimeController.CurrentTime >= timeToTrigger && numOfSignalsClicks >= numOfClicksToTrigger)
            {
                OnEventTriggered();
            }
        }

        [System.Serializable]
        public new class UnlockAutomaticRoutingTriggerState : SavedTriggerState
        {
            private int numOfClicksToTrigger;
            private int numOfSignalsClicks;

            TimeSpan timeToTrigger;

            private UnlockAutomaticRoutingTriggerState()
            {
            }

            public UnlockAutomaticRoutingTriggerState(UnlockAutomaticRoutingTrigger item) : base(item)
            {
                numOfClicksToTrigger = item.numOfClicksToTrigger;
                numOfSignalsClicks = item.numOfSignalsClicks;

                timeToTrigger = item.timeToTrigger;
            }

            public override AbstractChapterTrigger<object> Load()
            {
                // The target goes through the constructor because it is readonly. The count and
                // the gate are restored through the initializer.
                UnlockAutomaticRoutingTrigger trigger = new (numOfClicksToTrigger)
                {
                    numOfSignalsClicks = numOfSignalsClicks,
                    timeToTrigger = timeToTrigger
                };
                LoadBase(trigger);

                return trigger;
            }
        }
    }
}
