/*
 * Sets up the campaign level and carries its story flags. The constructor attaches a
 * CampaignScript. Start looks up named stations and signal nodes, applies the research constraint,
 * registers the story chapters in a fixed sequence, and toggles one switch near the docks. Save
 * packs the three player flags into a SavedCampaign. Load restores those flags and then re-applies
 * the research constraint. SetResearchConstraint reads HasFinishedBasicTracksUpgrade, so the
 * constraint depends on that flag being set first.
 */
using System;
using Game.Controller;
using Game.Railroad;
using Game.Story.Illustrations;
using Game.Story.Tutorial;
using Game.Story.Tutorial.EventBasedChapters;
using UnityEngine;
using static Game.Context.Ctx;

namespace Game.Level
{
    public class Campaign : Level
    {
        public const string RushHourTrial = "RushHourTrial";
        public const string RushHourPassed = "RushHourPassed";

        public Campaign()
        {
            LevelScript = new CampaignScript();
        }

        public class CampaignScript : LevelScript
        {
            /// <summary>
            /// Nullable, so an unanswered choice stays null; Load only overwrites it when the saved
            /// value has one.
            /// </summary>
            public bool? HasPlayerHelpedMilos;
            public bool HasPlayerGivenMilosPersonalRecords;
            public bool HasFinishedBasicTracksUpgrade;

            protected override void Start()
            {
                Debug.Log("Starting the campaign");
                // Load makes the same call, so the train library is set up on both the fresh-start
                // path and the loaded-game path.
                TrainLibray.Setup(Deps.StationRepository.GetStationMap());
                var dejvice = Deps.StationRepository.GetStationByName("Dejvice");

                // These are direct casts, so a named node of another type throws
                // InvalidCastException, while a null result passes through as null.
                var dejvice_north = (Semaphore)Deps.NodeRepository.GetNodeByName("Node:Semaphore:47:34");
                var dejvice_south = (Semaphore)Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:32");

                var dejvice_north_track = (Track)Deps.NodeRepository.GetNodeByName("Node:Track:47,34-52,34:0");
                var dejvice_south_track = (Track)Deps.NodeRepository.GetNodeByName("Node:Track:26,33-31,33:0");

                // On a fresh start every flag is still false, so this always installs the
                // basic-tracks constraint here.
                SetResearchConstraint();

                // Chapters are handed to the story controller in this order; the WaitChapter
                // entries insert pauses of 10 s, 15 s, 15 min and 3 s between their neighbours.
                Deps.StoryController.RegisterChapter(new IntroductionChapter(dejvice_south));
                Deps.StoryController.RegisterChapter(new RoutingChapter());
                Deps.StoryController.RegisterChapter(new BeforeFirstTrainChapter());
                Deps.StoryController.RegisterChapter(new FirstTrainChapter(dejvice_north_track, dejvice_north,
                    dejvice_south_track));
                Deps.StoryController.RegisterChapter(new BeforeDispatchTrainsChapter());
                Deps.StoryController.RegisterChapter(new WaitChapter(TimeSpan.FromSeconds(10)));
                Deps.StoryController.RegisterChapter(new DispatchTrainsChapter());
                Deps.StoryController.RegisterChapter(new IllustrationCreditsChapter());
                Deps.StoryController.RegisterChapter(new BeforeContractsChapter());
                Deps.StoryController.RegisterChapter(new AcceptContractsChapter());
                Deps.StoryController.RegisterChapter(new WaitChapter(TimeSpan.FromSeconds(15)));
                Deps.StoryController.RegisterChapter(new AutoAcceptTrainsUpgradeChapter());
                Deps.StoryController.RegisterChapter(new WaitChapter(TimeSpan.FromMinutes(15)));
                Deps.StoryController.RegisterChapter(new FirstTimetableMapChapter());
                Deps.StoryController.RegisterChapter(new WaitChapter(TimeSpan.FromSeconds(3)));
                Deps.StoryController.RegisterChapter(new AfterFirstTimetableMapChapter());
                Deps.StoryController.RegisterChapter(new TrainCrashedNoteChapter());
                Deps.StoryController.RegisterChapter(new RegisterEventBasedChaptersChapter());
              
                // This walks from the Docks station's second track to that track's second end
                // point, then the semaphore's front track, then that track's second end point, and
                // flips the switch forward. The as-casts and null-conditionals skip the flip when
                // any link has another type, but the Tracks[1] and EndPoints[1] indexers
                // themselves are not guarded.
                if (((Deps.StationRepository.GetStationByName("Docks").Tracks[1].EndPoints[1] as Semaphore)?.Front as Track)?.EndPoints[1] is Switch switchback)
                    switchback.ChangeConnectionForward();
            }

            /// <summary>
            /// The predicate returns true for every item except the basic TrackSpeed item at
            /// Connection.Speeds[1], and for that item only once it is researched. When the flag is
            /// already true, nothing is assigned here and any existing constraint is left as it
            /// was.
            /// </summary>
            private void SetResearchConstraint()
            {
                if (!HasFinishedBasicTracksUpgrade)
                {
                    var basicTracksItem =
                        Deps.ResearchController.GetResearchItem(ResearchController.Research.TrackSpeed,
                            Connection.Speeds[1]);
                    Deps.ResearchController.UnlockingConstraint = (researchItem) =>
                        !Equals(basicTracksItem, researchItem) || researchItem.Researched;
                }
            }

            /// <summary>
            /// The step and dispatch counters are always written as 0; only the three flags carry
            /// real state.
            /// </summary>
            public override LevelState Save()
            {
                return new SavedCampaign(0, 0, HasPlayerHelpedMilos, HasPlayerGivenMilosPersonalRecords,
                    HasFinishedBasicTracksUpgrade);
            }

            public override void Load(LevelState state)
            {
                PlayerSettings.SetStoryStarted(true);
                TrainLibray.Setup(Deps.StationRepository.GetStationMap());
                // Expects a SavedCampaign; any other LevelState type makes savedState null.
                var savedState = state as SavedCampaign;
                // A null saved value leaves the current field unchanged instead of clearing it.
                if (savedState.HasPlayerHelpedMilos.HasValue)
                    HasPlayerHelpedMilos = savedState.HasPlayerHelpedMilos.Value;
                HasPlayerGivenMilosPersonalRecords = savedState.HasPlayerGivenMilosPersonalRecords;
                HasFinishedBasicTracksUpgrade = savedState.HasFinishedBasicTracksUpgrade;

                // This has to run after HasFinishedBasicTracksUpgrade is restored, because the
                // constraint is chosen from that flag.
                SetResearchConstraint();
            }
        }

        [Serializable]
        public class SavedCampaign : LevelState
        {
            /// <summary>
            /// Save always passes 0 for both of these, and Load reads neither.
            /// </summary>
            public readonly int Step;
            public readonly int? DispatchTrainsTaskDone;

            public readonly bool? HasPlayerHelpedMilos;
            public readonly bool HasPlayerGivenMilosPersonalRecords;
            public readonly bool HasFinishedBasicTracksUpgrade;

            private SavedCampaign()
            {
            }

            public SavedCampaign(int step, int dispatchTrainsTaskDone, bool? hasPlayerHelpedMilos,
                bool hasPlayerGivenMilosPersonalRecords, bool hasFinishedBasicTracksUpgrade)
            {
                Step = step;
                DispatchTrainsTaskDone = dispatchTrainsTaskDone;
                HasPlayerHelpedMilos = hasPlayerHelpedMilos;
                HasPlayerGivenMilosPersonalRecords = hasPlayerGivenMilosPersonalRecords;
                HasFinishedBasicTracksUpgrade = hasFinishedBasicTracksUpgrade;
            }
        }
    }
}
