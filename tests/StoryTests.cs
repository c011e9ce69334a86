/*
 * Drives the story controller's chapters on a two-station level that a class fixture boots once.
 * Every narration start is recorded as + and every stop as - followed by the voiceover, in one
 * ordered list. Each test registers chapters, fires game events such as a built signal or a train
 * crash, runs engine frames, and then compares the active chapter and the recorded sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Game.Board.Build;
using Game.Context;
using Game.Hud.Modals;
using Game.Level;
using Game.Narrations;
using Game.Railroad;
using Game.Story;
using Game.Story.Tutorial;
using Game.Story.Tutorial.EventBasedChapters;
using Game.Time;
using MessagePack;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class StoryTests : IClassFixture<StoryTests.TwoStations>, IDisposable
    {
        private readonly List<string> narrations = new List<string>();

        public StoryTests(TwoStations level)
        {
            // xUnit builds a new instance for each test, so every test reuses the fixture's level
            // with an empty story. The two frames run before the handlers subscribe, so nothing
            // from them is recorded.
            Deps.StoryController.Clear();
            Deps.NarrationController.Clear();
            EngineLoop.Run(2);
            Deps.EventManager.NarrationStarted += OnStarted;
            Deps.EventManager.NarrationStopped += OnStopped;
        }

        public void Dispose()
        {
            // Each test instance adds its own handlers to the shared event manager, so they must
            // come off here or old instances would keep appending to their lists.
            Deps.EventManager.NarrationStarted -= OnStarted;
            Deps.EventManager.NarrationStopped -= OnStopped;
        }

        private static IControllers Deps => Ctx.Deps;

        [Fact]
        public void AnAutoSignalStartsTheCampaignAndEachChapterHandsOnWhenItsNarrationEnds()
        {
            RuntimeManager.StandInEventLength = TimeSpan.FromSeconds(0.5);
            Deps.StoryController.RegisterChapter(new StoryS7P2Chapter());
            Deps.EventManager.TriggerOnSemaphoreBuilt(Signal(Semaphore.SemaphoreType.Manual));
            // A manual signal does not start the registered chapter; only the auto signal below
            // does.
            EngineLoop.Run(10);
            Assert.Null(Deps.StoryController.ActiveChapter);

            Deps.StoryController.RegisterChapter(new AfterTryWocModeChapter(new Timer(TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(5))));
            EngineLoop.Run(2);
            TimeSpan back = Deps.GameControllers.TimeController.CurrentTime;
            GameTest.PointerClick(UnityEngine.Object.FindObjectOfType<TimeInfo>().Fast25Button.Button);
            EngineLoop.RunUntil(() => narrations.Contains("-woc_jozic_back"), 4000);
            Assert.Equal(new[] { "+woc_jozic_back", "-woc_jozic_back" }, narrations);
            // The asserted window starts at 15 minutes, the sum of the Timer's 10 and 5 minute
            // arguments, and is measured from before the Fast25 button is pressed.
            Assert.InRange(Deps.GameControllers.TimeController.CurrentTime - back, TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(16));
            EngineLoop.Run(10);
            Assert.Null(Deps.StoryController.ActiveChapter);
            narrations.Clear();

            Deps.EventManager.TriggerOnSemaphoreBuilt(Signal(Semaphore.SemaphoreType.Auto));
            EngineLoop.Run(10);
            Assert.IsType<StoryS7P2Chapter>(Deps.StoryController.ActiveChapter);

            EngineLoop.RunUntil(() => narrations.Contains("-jozic_milos_dialog_c2_narration1"), 2000);
            // Range(2, 8) yields parts 2 to 9, so the expected order is story_s7_p2 through
            // story_s7_p9 and then the dialog narration, each one stopping before the next starts.
            string[] story = Enumerable.Range(2, 8).Select(part => "story_s7_p" + part).Append("jozic_milos_dialog_c2_narration1").ToArray();
            Assert.Equal(story.SelectMany(n => new[] { "+" + n, "-" + n }), narrations);
            Assert.IsType<StoryS7P10Chapter>(Deps.StoryController.ActiveChapter);

            EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<GenericModal>()?.IsShown() == true, 600);
            GameTest.PointerClick(UnityEngine.Object.FindObjectOfType<GenericModal>().FirstButton);
            // The StoryS8P1 chapter is only awaited after the modal's first button is clicked.
            EngineLoop.RunUntil(() => Deps.StoryController.GetChapter<StoryS8P1Chapter>() != null, 2000);
            Assert.NotNull(Deps.StoryController.GetChapter<StoryS8P1Chapter>());
        }

        [Fact]
        public void ATrainCrashSkipsTheRunningChapterForTheCrashNote()
        {
            // A one-minute event length keeps story_s7_p3 playing when the crash fires, so its
            // stop entry comes from the crash.
            RuntimeManager.StandInEventLength = TimeSpan.FromMinutes(1);
            Deps.StoryController.RegisterChapter(new TrainCrashedNoteChapter());
            Deps.StoryController.RegisterChapter(new StoryS7P3Chapter());
            EngineLoop.Run(10);
            Assert.IsType<StoryS7P3Chapter>(Deps.StoryController.ActiveChapter);

            Deps.EventManager.TriggerTrainCrashed("A", "B");
            EngineLoop.Run(10);

            Assert.IsType<TrainCrashedNoteChapter>(Deps.StoryController.ActiveChapter);
            Assert.Null(Deps.StoryController.GetChapter<StoryS7P3Chapter>());
            Assert.Equal(new[] { "+story_s7_p3", "-story_s7_p3", "+train_crashed_note" }, narrations);
        }

        [Fact]
        public void ATriggeredChapterSavedInTheSaveFormatActivatesAfterLoad()
        {
            RuntimeManager.StandInEventLength = TimeSpan.FromMinutes(1);
            var story = (StoryController)Deps.StoryController;
            var chapter = new StoryS7P2Chapter();
            story.RegisterChapter(chapter);
            EngineLoop.Run(2);
            Deps.EventManager.TriggerOnSemaphoreBuilt(Signal(Semaphore.SemaphoreType.Auto));

            // No frames run between the trigger and the save, so the chapter has not started its
            // narration yet. The single start entry after loading shows that the triggered state
            // came through the round trip.
            byte[] saved = MessagePackSerializer.Serialize(new StoryController.SavedStoryController(story), StorageController.MessagePackOptions);
            story.Clear();
            MessagePackSerializer.Deserialize<StoryController.SavedStoryController>(saved, StorageController.MessagePackOptions).Load(story);
            EngineLoop.Run(10);

            Assert.IsType<StoryS7P2Chapter>(story.ActiveChapter);
            // The loaded chapter is a new object, so Load rebuilds chapters from the saved data
            // rather than keeping the registered instance.
            Assert.NotSame(chapter, story.ActiveChapter);
            Assert.Equal(new[] { "+story_s7_p2" }, narrations);
        }

        /// <summary>
        /// Built only to carry its type into the semaphore-built event.
        /// </summary>
        private static Semaphore Signal(Semaphore.SemaphoreType type) => new Semaphore(GridDirection.E, Vector2.zero, type, null);

        private void OnStarted(Narration narration) => narrations.Add("+" + narration.Voiceover);

        private void OnStopped(Narration narration) => narrations.Add("-" + narration.Voiceover);

        public sealed class TwoStations : GameTest
        {
            public TwoStations()
            {
                Boot();
                Play(Storage.Main, "two-stations");
            }
        }
    }
}
