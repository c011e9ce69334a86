/*
 * Registers the story's event-based chapters in one step and then ends. OnActivate looks up the
 * Holesovice station and hands StoryController a fixed list of chapter instances, several of them
 * built with Timer values, then sets the flag that IsFinished returns. Registration turns on music
 * track looping and the hints controller's DoNotShowAgain flag, and OnDestroy turns looping back
 * off. The save state holds no fields of its own.
 */
using Game.Context;
using Game.Level;
using Game.Railroad;
using Game.Story.Tutorial.EventBasedChapters;
using Game.Tasks;
using System;

namespace Game.Story.Tutorial
{
    public class RegisterEventBasedChaptersChapter : NarrativeChapter
    {
        /// <summary>
        /// Set only after every RegisterChapter call in OnActivate has run. IsFinished returns it,
        /// so the chapter ends right after activation.
        /// </summary>
        private bool chaptersWereRegistered = false;

        public override void OnRegister()
        {
            base.OnRegister();
            // Looping stays on from registration until OnDestroy switches it off; DoNotShowAgain
            // is not reset there.
            Ctx.Deps.MusicController.LoopCurrentTrack = true;
            Ctx.Deps.GameControllers.HintsController.DoNotShowAgain = true;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Looked up by name and passed only to UnlockNewStationChapter.
            Station station = Ctx.Deps.StationRepository.GetStationByName("Holesovice");

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.FirstNewTypeTrainsChapters.FirstFreightTrainSpawnedChapter());
            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.FirstNewTypeTrainsChapters.FirstInterCityTrainSpawnedChapter());
            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.FirstNewTypeTrainsChapters.FirstUrbanTrainSpawnedChapter());
            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.FirstNewTypeTrainsChapters.FirstTrainEndInCySpawnedChapter());

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.FirstNewTypeTrainsChapters.FirstOneOffFreightTrainSpawnedChapter());
            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.FirstNewTypeTrainsChapters.FirstOneOffNotFreightTrainSpawnedChapter());

            // This is the only Timer here built from a single TimeSpan; the later ones pass two.
            Ctx.Deps.StoryController.RegisterChapter(new UnlockNewStationChapter(station, 2000, 3, new Timer(TimeSpan.FromMinutes(40))));

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.UnlockAutomaticRoutingChapter(15));

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.LearnAutoSignalChapter());

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.StoryS1P1Chapter());

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.CycleFinishedNoteChapter());

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.CoachYardBuiltChapter());

            // These timed chapters each get their own Timer instance, so none of them shares
            // timing state with another.
            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.TrackSpeedUpgradedChapter(new Timer(TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(5))));

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.ContractAcceptedHintChapter(new Timer(TimeSpan.FromMinutes(60), TimeSpan.FromMinutes(5))));

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.TunnelBuiltChapter(new Timer(TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(5))));

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.FunChapter(new Timer(TimeSpan.FromMinutes(70), TimeSpan.FromMinutes(5))));

            // Several chapters pass TimeSpan.Zero as the first Timer argument and only set the
            // second.
            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.ContractRejectWarningChapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.RoutingQueueChapter(2, new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.CommuterCreationNoteChapter(60));

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.SinkNoteChapter());

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.CoachYardImbalancedWarningChapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(1))));

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.SwitchBreakNoteChapter(5));

            // 7.5 * 60 minutes is 450 minutes, which is seven and a half hours.
            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.UnlockCoachYardNoteChapter(new Timer(TimeSpan.FromMinutes(7.5 * 60), TimeSpan.FromMinutes(5))));

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.StationLimitReachedNoteChapter());

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.TrainPenaltyChapter(new Timer(TimeSpan.FromMinutes(60), TimeSpan.FromMinutes(5))));
            
            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.AutoblocksIntroductionChapter());

            Ctx.Deps.StoryController.RegisterChapter(new EventBasedChapters.SystemUpgradeUnlockedNote(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));


            // Set last, so a chapter that throws partway through registration never reports itself
            // as finished.
            chaptersWereRegistered = true;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.MusicController.LoopCurrentTrack = false;
        }

        /// <summary>
        /// Finishing depends only on registration, not on tasks or narration.
        /// </summary>
        public override bool IsFinished()
        {
            return chaptersWereRegistered;
        }

        [Serializable]
        public class RegisterEventBasedChaptersChapterState : SavedNarrativeChapterState
        {
            private RegisterEventBasedChaptersChapterState() { }

            public RegisterEventBasedChaptersChapterState(RegisterEventBasedChaptersChapter item) : base(item)
            {
            }

            /// <summary>
            /// Rebuilt with the default constructor. chaptersWereRegistered is not written to the
            /// save state, so the new instance starts with it false.
            /// </summary>
            public override Chapter Load()
            {
                RegisterEventBasedChaptersChapter item = new RegisterEventBasedChaptersChapter();
                LoadBase(item);
                return item;
            }
        }

        public override SavedChapterState GetSavedState()
        {
            return new RegisterEventBasedChaptersChapterState(this);
        }
    }
}
