/*
 * Base class for a story or tutorial chapter, together with its save format. OnActivate marks a
 * chapter active and OnFinish marks it inactive. By default a chapter counts as finished once the
 * task held in lastTask is fulfilled. The nested SavedChapterState keeps the active flag and a
 * reference to that task, and each concrete state is registered as a MessagePack union case that
 * rebuilds its chapter through Load and then LoadBase. Both activation and loading an already
 * active chapter end in AfterActivationOrLoadAsActive, so setup that must survive a save and
 * reload belongs in that hook.
 */
using Game.Story.Illustrations;
using Game.Story.Tutorial;
using Game.Story.Tutorial.EventBasedChapters;
using Game.Story.Tutorial.EventBasedChapters.FirstNewTypeTrainsChapters;
using Game.Story.Tutorial.WavesOfChaosChapters;
using Game.Tasks;
using MessagePack;
using UnityEngine.Localization.Tables;
using static Game.Context.Ctx;

namespace Game.Story
{
    /// <summary>
    /// Subclasses must supply GetSavedState; every other virtual member here is either an empty
    /// hook or a default value that subclasses may override.
    /// </summary>
    public abstract class Chapter
    {
        /// <summary>
        /// The task whose fulfilment ends the chapter under the default IsFinished; it is saved as
        /// a reference rather than by value, and OnDestroy clears it.
        /// </summary>
        protected Task lastTask;
        /// <summary>
        /// Changed only by OnActivate, OnFinish and LoadBase, and exposed read-only through Active.
        /// </summary>
        protected bool active;
        public abstract SavedChapterState GetSavedState();
        public bool Active => active;
        /// <summary>
        /// Nothing in this class sets CanNotBeActivated or ShouldActivate, so both stay false
        /// unless a subclass assigns them through the protected setters.
        /// </summary>
        public bool CanNotBeActivated { get; protected set; }
        public virtual bool ShouldActivate { get; protected set; }
        /// <summary>
        /// Defaults of priority 1 and not reusable, for subclasses to override.
        /// </summary>
        public virtual int LevelOfPriority => 1;
        public virtual bool Reusable => false;
        /// <summary>
        /// Resolved through the global dependency context on every access, so each read goes to the
        /// localization controller present at that moment.
        /// </summary>
        protected TableReference TutorialTableReference => Deps.GameControllers.LocalizationController.TutorialTableReference;
        protected TableReference UiTableReference => Deps.GameControllers.LocalizationController.UiTableReference;

        /// <summary>
        /// A null lastTask counts as not finished, so a chapter that never assigned a task, or one
        /// already destroyed, never reports finished through this default.
        /// </summary>
        public virtual bool IsFinished() =>
            lastTask != null && lastTask.Fulfilled;

        public virtual void OnFixedUpdateCall()
        {
        }

        public virtual void OnRegister()
        {
        }

        /// <summary>
        /// With the task dropped, the default IsFinished returns false from then on.
        /// </summary>
        public virtual void OnDestroy() => lastTask = null;

        public virtual void OnActivate()
        {
            // The flag is set before the hook runs, so the hook already sees Active as true.
            active = true;
            AfterActivationOrLoadAsActive();
        }

        /// <summary>
        /// Runs after OnActivate and also from LoadBase when a saved chapter was active, so
        /// callback registration placed here is restored after loading, whereas work placed only in
        /// OnActivate is not repeated on load.
        /// </summary>
        protected virtual void AfterActivationOrLoadAsActive()
        {
        }

        /// <summary>
        /// Only clears the flag; lastTask is kept, so the default IsFinished still reports its
        /// fulfilment.
        /// </summary>
        public virtual void OnFinish() =>
            active = false;

        /// <summary>
        /// Receives the chapter that is currently active; the base implementation ignores it.
        /// </summary>
        public virtual void OnAnotherActiveChapterUpdate(Chapter activeChapter)
        {
        }

        public virtual void OnSkip()
        {
        }

        /// <summary>
        /// MessagePack stores the union key with the data and uses it to pick the concrete state
        /// type when reading, so each key must stay tied to its type, and a new chapter state needs
        /// its own unused key here.
        /// </summary>
        [System.Serializable]
        [Union(0, typeof(Level.Waves.FinishWaveChapter.SavedFinishWaveChapterState))]
        [Union(1, typeof(Level.Waves.WaveFailedChapter.SavedWaveFailedChapterState))]
        [Union(2, typeof(IllustrationCreditsChapter.SavedIllustrationCreditsChapter))]
        [Union(3, typeof(AcceptContractsChapter.AcceptContractsChapterState))]
        [Union(4, typeof(AfterFirstTimetableMapChapter.AfterFirstTimetableMapChapterState))]
        [Union(5, typeof(AfterTryWocModeChapter.AfterTryWocModeChapterState))]
        [Union(6, typeof(AutoAcceptTrainsUpgradeChapter.AutoAcceptTrainsUpgradeChapterState))]
        [Union(7, typeof(BeforeContractsChapter.BeforeContractsChapterState))]
        [Union(8, typeof(BeforeDispatchTrainsChapter.BeforeDispatchTrainsChapterState))]
        [Union(9, typeof(BeforeFirstTrainChapter.BeforeFirstTrainChapterState))]
        [Union(10, typeof(DispatchTrainsChapter.DispatchTrainChapterState))]
        [Union(11, typeof(EndChapter.EndChapterState))]
        [Union(12, typeof(FirstTimetableMapChapter.FirstTimetableMapChapterState))]
        [Union(13, typeof(FirstTrainChapter.FirstTrainChapterState))]
        [Union(14, typeof(IntroductionChapter.IntroductionChapterState))]
        [Union(15, typeof(RegisterEventBasedChaptersChapter.RegisterEventBasedChaptersChapterState))]
        [Union(16, typeof(RoutingChapter.RoutingChapterState))]
        [Union(17, typeof(RushHourTrialChapter.StoryS8P6ChapterState))]
        [Union(18, typeof(TryWocModeChapter.TryWocModeChapterState))]
        [Union(19, typeof(UnlockAutoblocksChapter.UnlockAutoblocksChapterState))]
        [Union(20, typeof(UnlockBasicTracksUpgradeChapter.UnlockBasicTracksUpgradeChapterState))]
        [Union(21, typeof(UnlockNewStationChapter.UnlockNewStationChapterState))]
        [Union(22, typeof(WaitChapter.SavedWaitChapterState))]
        [Union(23, typeof(WakefieldChapter.WakefieldChapterState))]
        [Union(24, typeof(AcceptOneTimeTrainRemindingChapter.AcceptOneTimeTrainRemindingChapterState))]
        [Union(25, typeof(AutoblocksIntroductionChapter.AutoblocksIntroductionChapterState))]
        [Union(26, typeof(CoachYardBuiltChapter.CoachYardBuiltChapterState))]
        [Union(27, typeof(CoachYardImbalancedWarningChapter.CoachYardImbalancedWarningChapterState))]
        [Union(28, typeof(CommuterCreationNoteChapter.CommuterCreationNoteChapterState))]
        [Union(29, typeof(ContractAcceptedHintChapter.ContractAcceptedHintChapterState))]
        [Union(30, typeof(ContractRejectWarningChapter.ContractRejectWarningChapterState))]
        [Union(31, typeof(CycleFinishedNoteChapter.CycleFinishedNoteChapterState))]
        [Union(32, typeof(DoubleSwitchBuiltChapter.DoubleSwitchBuiltChapterState))]
        [Union(33, typeof(FeelFreeToExpendNoteChapter.FeelFreeToExpendNoteChapterState))]
        [Union(34, typeof(FunChapter.FunChapterState))]
        [Union(35, typeof(LearnAutoSignalChapter.LearnAutoSignalChapterState))]
        [Union(36, typeof(RedPointsChapter.RedPointsChapterState))]
        [Union(37, typeof(RoutingQueueChapter.RoutingQueueChapterState))]
        [Union(38, typeof(SinkNoteChapter.SinkNoteChapterState))]
        [Union(39, typeof(StationLimitReachedNoteChapter.StationLimitReachedNoteChapterState))]
        [Union(40, typeof(StoryS1P1Chapter.StoryS1P1ChapterState))]
        [Union(41, typeof(StoryS1P2Chapter.StoryS1P2ChapterState))]
        [Union(42, typeof(StoryS2P1Chapter.StoryS2P1ChapterState))]
        [Union(43, typeof(StoryS2P2Chapter.StoryS2P2ChapterState))]
        [Union(44, typeof(StoryS3P1Chapter.StoryS3P1ChapterState))]
        [Union(45, typeof(StoryS3P2Chapter.StoryS3P2ChapterState))]
        [Union(46, typeof(StoryS4P1Chapter.StoryS4P1ChapterState))]
        [Union(47, typeof(StoryS4P2Chapter.StoryS4P2ChapterState))]
        [Union(48, typeof(StoryS4P3Chapter.StoryS4P3ChapterState))]
        [Union(49, typeof(StoryS4P4Chapter.StoryS4P4ChapterState))]
        [Union(50, typeof(StoryS5P1Chapter.StoryS5P1ChapterState))]
        [Union(51, typeof(StoryS5P2Chapter.StoryS5P2ChapterState))]
        [Union(52, typeof(StoryS5P3C1Chapter.StoryS5P3C1ChapterState))]
        [Union(53, typeof(StoryS5P3C2Chapter.StoryS5P3C2ChapterState))]
        [Union(54, typeof(StoryS6P1Chapter.StoryS6P1ChapterState))]
        [Union(55, typeof(StoryS6P2Chapter.StoryS6P2ChapterState))]
        [Union(56, typeof(StoryS6P3Chapter.StoryS6P3ChapterState))]
        [Union(57, typeof(StoryS6P4Chapter.StoryS6P4ChapterState))]
        [Union(58, typeof(StoryS7P10Chapter.StoryS7P10ChapterState))]
        [Union(59, typeof(StoryS7P1Chapter.StoryS7P1ChapterState))]
        [Union(60, typeof(StoryS7P2Chapter.StoryS7P2ChapterState))]
        [Union(61, typeof(StoryS7P3Chapter.StoryS7P3ChapterState))]
        [Union(62, typeof(StoryS7P4Chapter.StoryS7P4ChapterState))]
        [Union(63, typeof(StoryS7P5Chapter.StoryS7P5ChapterState))]
        [Union(64, typeof(StoryS7P6Chapter.StoryS7P6ChapterState))]
        [Union(65, typeof(StoryS7P7Chapter.StoryS7P7ChapterState))]
        [Union(66, typeof(StoryS7P8Chapter.StoryS7P8ChapterState))]
        [Union(67, typeof(StoryS7P9Chapter.StoryS7P9ChapterState))]
        [Union(68, typeof(StoryS8P1Chapter.StoryS8P1ChapterState))]
        [Union(69, typeof(StoryS8P2Chapter.StoryS8P2ChapterState))]
        [Union(70, typeof(StoryS8P3Chapter.StoryS8P3ChapterState))]
        [Union(71, typeof(StoryS8P4Chapter.StoryS8P4ChapterState))]
        [Union(72, typeof(StoryS8P5Chapter.StoryS8P5ChapterState))]
        [Union(73, typeof(StoryS9P2Chapter.StoryS9P2ChapterState))]
        [Union(74, typeof(SwitchBreakNoteChapter.SwitchBreakNoteChapterState))]
        [Union(75, typeof(SwitchBuiltChapter.SwitchBuiltChapterState))]
        [Union(76, typeof(SystemUpgradeUnlockedNote.SystemUpgradeUnlockedNoteState))]
        [Union(77, typeof(TrackSpeedUpgradedChapter.TrackSpeedUpgradedChapterState))]
        [Union(78, typeof(TrainCrashedNoteChapter.TrainCrashedNoteChapterState))]
        [Union(79, typeof(TrainEnterButtonUpdateChapter.TrainEnterButtonUpdateChapterState))]
        [Union(80, typeof(TrainPenaltyChapter.TrainPenaltyChapterState))]
        [Union(81, typeof(TunnelBuiltChapter.TunnelBuiltChapterState))]
        [Union(82, typeof(UnlockAutomaticRoutingChapter.UnlockAutomaticRoutingChapterState))]
        [Union(83, typeof(UnlockCoachYardNoteChapter.UnlockCoachYardNoteChapterState))]
        [Union(84, typeof(UnlockFasterTracksNoteChapter.UnlockFasterTracksNoteState))]
        [Union(85, typeof(UnlockMoreOfferedContractsChapter.UnlockMoreOfferedContractsChapterState))]
        [Union(86, typeof(UnlockSensorsNoteChapter.UnlockSensorsNoteChapterState))]
        [Union(87, typeof(UseAutoSignalReminderChapter.UseAutoSignalReminderChapterState))]
        [Union(88, typeof(FirstFreightTrainSpawnedChapter.FirstFreightTrainSpawnedChapterState))]
        [Union(89, typeof(FirstInterCityTrainSpawnedChapter.FirstInterCityTrainSpawnedChapterState))]
        [Union(90, typeof(FirstOneOffFreightTrainSpawnedChapter.FirstOneOffFreightTrainSpawnedChapterState))]
        [Union(91, typeof(FirstOneOffNotFreightTrainSpawnedChapter.FirstOneOffNotFreightTrainSpawnedChapterState))]
        [Union(92, typeof(FirstTrainEndInCySpawnedChapter.FirstTrainEndInCySpawnedChapterState))]
        [Union(93, typeof(FirstUrbanTrainSpawnedChapter.FirstUrbanTrainSpawnedChapterState))]
        [Union(94, typeof(MoreTrainsSpawnedWocChapter.MoreTrainsSpawnedWocChapterState))]
        [Union(95, typeof(NoTrainsInTimeoutRiskChapter.NoTrainsInTimeoutRiskChapterState))]
        [Union(96, typeof(PlatformsRiskFinishedChapter.PlatformsRiskFinishedChapterState))]
        [Union(97, typeof(RunOutOfPlatformsRiskChapter.RunOutOfPlatformsRiskChapterState))]
        [Union(98, typeof(RushHourTrialPassedChapter.RushHourTrialPassedChapterState))]
        [Union(99, typeof(TrainAlmostTimedOutChapter.TrainAlmostTimedOutChapterState))]
        [Union(100, typeof(WaveFailedNoteChapter.WaveFailedNoteChapterState))]
        [Union(101, typeof(WaveFinishedNoteChapter.WaveFinishedNoteChapterState))]
        [Union(102, typeof(WavesOfChaosChapter.WavesOfChaosChapterState))]
        public abstract class SavedChapterState
        {
            // Copy of the chapter's active flag at the moment the state was built.
            protected bool active;
            // Stays null when the chapter had no task; LoadBase then leaves the loaded chapter's
            // lastTask as its constructor set it.
            protected Task.SavedTaskReference lastTaskReference;

            // Leaves both fields at their defaults, so a state built this way loads as inactive
            // with no task reference.
            protected SavedChapterState()
            {
            }

            // Captures only the two base fields; subclasses add their own data. Example: an active
            // chapter holding a task gives active true and a reference to that task.
            protected SavedChapterState(Chapter item)
            {
                if (item.lastTask != null)
                    lastTaskReference = new Task.SavedTaskReference(item.lastTask);

                active = item.active;
            }

            // Each concrete state rebuilds its own chapter here; the shared base fields are
            // applied through LoadBase.
            public abstract Chapter Load();

            protected void LoadBase(Chapter item)
            {
                // The task is resolved from its reference before the hook runs, so
                // AfterActivationOrLoadAsActive can already use lastTask.
                if (lastTaskReference != null)
                    item.lastTask = lastTaskReference.GetTask();

                // Must be set before the Active check below. Continuing the example, a state saved
                // with active true sets the flag here and then triggers the hook, while OnActivate
                // itself is never called.
                item.active = active;

                // if chapter is active, we need to register all callbacks
                if (item.Active)
                    item.AfterActivationOrLoadAsActive();
            }
        }
    }
}
