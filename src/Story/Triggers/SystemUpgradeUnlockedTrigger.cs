/*
 * Fires, with no payload, when any research completes other than the two conversion researches,
 * provided the timer reports ShouldActivate. The timer is reset just before firing. The save state
 * restores only the base state, on a trigger built with a null timer.
 */
using static IEventManager;

namespace Game.Story.Triggers
{
    public class SystemUpgradeUnlockedTrigger : AbstractChapterTrigger<object>
    {
        public SystemUpgradeUnlockedTrigger(Timer timer) : base(timer)
        {
            Game.Context.Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
        }

        public override void Destroy()
        {
            Game.Context.Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
        }

        private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            if (HasBeenTriggered())
                return;

            // Completing either PrimaryToSecondaryConvert or SecondaryToPrimaryConvert never fires
            // this trigger.
            if (researchItem.Research.Equals(ResearchController.Research.PrimaryToSecondaryConvert) || researchItem.Research.Equals(ResearchController.Research.SecondaryToPrimaryConvert))
            {
                return;
            }

            // Timer is dereferenced without a null check, so a timer must be present whenever
            // research completes. A completion that arrives while the timer is not ready is
            // dropped.
            if (!Timer.ShouldActivate)
            {
                return;
            }
            Timer.Reset();

            OnEventTriggered();
        }
        
        [System.Serializable]
        public new class SystemUpgradeUnlockedTriggerState : SavedTriggerState
        {
            private SystemUpgradeUnlockedTriggerState()
            {
            }

            public SystemUpgradeUnlockedTriggerState(SystemUpgradeUnlockedTrigger item) : base(item)
            {
            }
        
            public override AbstractChapterTrigger<object> Load()
            {
                // The trigger is constructed with a null timer. The handler above needs Timer to
                // be set by the time any research completes.
                SystemUpgradeUnlockedTrigger trigger = new SystemUpgradeUnlockedTrigger(null);
                LoadBase(trigger);
            
                return trigger;
            }
        }
    }
}
