/*
 * Base class for story-chapter triggers. A subclass reports its event through OnEventTriggered,
 * which stores the event's context and sets a fired flag. HasBeenTriggered reports that flag until
 * Clear resets it. An optional Timer comes with the trigger: OnFixedUpdateCall ticks it on each
 * fixed step and resumes it whenever no chapter is active, and the Pause, Resume, Reset and Adjust
 * wrappers let the owning chapter control it. SavedTriggerState copies the flag and a timer
 * snapshot for MessagePack; each concrete state's Load builds a new trigger and calls LoadBase to
 * copy them back.
 */
using Game.Context;
using MessagePack;

namespace Game.Story.Triggers
{
    public abstract class AbstractChapterTrigger<T>
    {
        /// <summary>
        /// Set to true by OnEventTriggered and lowered only by Clear, or by LoadBase restoring a
        /// saved false.
        /// </summary>
        private bool triggered;
        public T Context { get; protected set; }
        public Timer Timer { get; private set; }

        /// <summary>
        /// A null timer is allowed. Every timer wrapper except AdjustTimer then does nothing.
        /// </summary>
        protected AbstractChapterTrigger(Timer timer = null)
        {
            Timer = timer;
        }

        /// <summary>
        /// Context is stored before the flag is set, so a caller that sees HasBeenTriggered return
        /// true also sees this event's context. Called with no argument, Context becomes
        /// default(T), which is null for reference types such as Train.
        /// </summary>
        protected void OnEventTriggered(T context = default)
        {
            Context = context;
            triggered = true;
        }

        public bool HasBeenTriggered()
        {
            return triggered;
        }

        public virtual void OnFixedUpdateCall()
        {
            if (Timer == null)
            {
                return;
            }

            // While no chapter is running, the timer is resumed on every tick, so a pause lasts
            // only while some chapter is active.
            if (Ctx.Deps.StoryController.ActiveChapter == null)
            {
                Timer.Resume();
            }
            Timer.Update();
        }

        public void ResumeTimer()
        {
            Timer?.Resume();
        }

        /// <summary>
        /// Needs a non-null Timer: without one, this call throws NullReferenceException.
        /// </summary>
        public void AdjustTimer(System.TimeSpan timeToWait, System.TimeSpan timeToWaitAfterPreviousChapter)
        {
            Timer.Adjust(timeToWait, timeToWaitAfterPreviousChapter);
        }

        public void PauseTimer()
        {
            Timer?.Pause();
        }

        public void ResetTimer()
        {
            Timer?.Reset();
        }

        /// <summary>
        /// Context is kept as it was. Only the flag is reset and any timer paused.
        /// </summary>
        public void Clear()
        {
            triggered = false;
            Timer?.Pause();
        }
        
        /// <summary>
        /// Empty hook that subclasses can override. The chapters below call it from their OnFinish.
        /// </summary>
        public virtual void Destroy()
        {
        }


        /// <summary>
        /// Each Union key maps one number to one concrete state type in MessagePack's serialized
        /// form. Existing keys must keep their numbers, or saved data will not load back as the
        /// same type.
        /// </summary>
        [System.Serializable]
        [Union(0, typeof(AutoSignalBuiltTrigger.AutoSignalBuiltTriggerState))]
        [Union(1, typeof(AutoSignalClickedTrigger.AutoSignalClickedTriggerState))]
        [Union(2, typeof(CoachYardImbalancedWarningTrigger.CoachYardImbalancedWarningTriggerState))]
        [Union(3, typeof(ContractAcceptedHintTrigger.ContractAcceptedHintTriggerState))]
        [Union(4, typeof(ContractMenuOpenedTrigger.ContractMenuOpenedTriggerState))]
        [Union(5, typeof(ContractRejectWarningTrigger.ContractRejectWarningTriggerState))]
        [Union(6, typeof(CycleFinishedTrigger.CycleFinishedTriggerState))]
        [Union(7, typeof(LearnAutoSignalTrigger.LearnAutoSignalTriggerState))]
        [Union(8, typeof(MultipleTrackSpeedUpgradesTrigger.MultipleTrackSpeedUpgradesTriggerState))]
        [Union(9, typeof(OfferedContractDeclinedTrigger.OfferedContractDeclinedTriggerState))]
        [Union(10, typeof(RoutingQueueTrigger.RoutingQueueTriggerState))]
        [Union(11, typeof(StoryS3P1Trigger.StoryS3P1TriggerState))]
        [Union(12, typeof(SwitchBreakNoteTrigger.SwitchBreakNoteTriggerState))]
        [Union(13, typeof(SystemUpgradeUnlockedTrigger.SystemUpgradeUnlockedTriggerState))]
        [Union(14, typeof(TimerTrigger.TimerTriggerState))]
        [Union(15, typeof(TrainEnterButtonUpdateTrigger.TrainEnterButtonUpdateTriggerState))]
        [Union(16, typeof(TrainNotMovingTooLongTrigger.TrainNotMovingTooLongTriggerState))]
        [Union(17, typeof(TrainScheduleFinishedTrigger.TrainScheduleFinishedTriggerState))]
        [Union(18, typeof(TrainWaitingToSpawnTooLongTrigger.TrainWaitingToSpawnTooLongTriggerState))]
        [Union(19, typeof(TunnelBuiltTrigger.TunnelBuiltTriggerState))]
        [Union(20, typeof(UnlockAutomaticRoutingTrigger.UnlockAutomaticRoutingTriggerState))]
        [Union(21, typeof(UseAutoSignalReminderTrigger.UseAutoSignalReminderTriggerState))]
        public abstract class SavedTriggerState
        {
            protected bool triggered;
            // Null when the trigger had no timer, and LoadBase then restores a null Timer.
            protected Timer.SavedTimerState Timer;

            public abstract AbstractChapterTrigger<T> Load();

            protected SavedTriggerState()
            {}

            // Because this class is nested, it can read the trigger's private flag directly.
            protected SavedTriggerState(AbstractChapterTrigger<T> item)
            {
                triggered = item.triggered;
                if (item.Timer != null)
                {
                    Timer = new Timer.SavedTimerState(item.Timer);
                }
            }

            // Context is not saved, so a loaded trigger keeps whatever Context its constructor
            // gave it.
            public void LoadBase(AbstractChapterTrigger<T> item)
            {
                item.triggered = triggered;
                item.Timer = Timer?.Load();
            }
        }
    }
}
