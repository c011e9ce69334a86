/*
 * Teaches the auto signal by pointing the player at a specific manual semaphore that the
 * LearnAutoSignalTrigger reports. Activation pauses time and plays an intro. When the intro stops,
 * either a replacement task is added or, if an auto signal was already built in that spot, a
 * failure narration plays. Event handlers record whether a path from that signal exists and
 * whether the player built the auto signal. Finishing registers the sensors note chapter, and
 * destroying the chapter unsubscribes everything and resumes time.
 */
using System;
using System.Collections.Generic;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Story.Triggers;
using Game.Tasks;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class LearnAutoSignalChapter : TriggerBasedChapter<List<Node>>
    {
        /// <summary>
        /// The semaphore taken from the trigger context. Every handler compares against its
        /// GridPoint.
        /// </summary>
        private Semaphore manualSignalToReplace;
        /// <summary>
        /// Set once an auto semaphore is built on the target grid point. Nothing here resets it.
        /// </summary>
        private bool chapterWasFailed;
        private bool pathCreated;

        protected override bool DelayedActivationAllowed => false;

        public LearnAutoSignalChapter()
        {
            SetTrigger(new LearnAutoSignalTrigger());
        }

        protected override bool OnTrigger(List<Node> context)
        {
            // Only the first node is used. An empty list throws, and a node that is not a
            // Semaphore throws InvalidCastException.
            manualSignalToReplace = (Semaphore)context[0];
            return true;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.SemaphoreBuilt += OnSemaphoreBuilt;
            Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
            Ctx.Deps.EventManager.StartListening(
                Ctx.Deps.EventManager.PathCreated, OnPathCreated);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            // Played through NarrationController directly, not through RunNarration like the later
            // narrations here.
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("learn_auto_signal_intro").Immediately());
            // Time stays paused until OnDestroy resumes it.
            Ctx.Deps.GameControllers.TimeController.PauseTime();
            trigger.Clear();
        }

        private void OnNarrationStopped(Narration narration)
        {
            if (narration.Voiceover == "learn_auto_signal_intro")
            {
                // An auto signal was already built on the spot during the intro, so the task is
                // skipped and only the failure narration plays.
                if (chapterWasFailed)
                {
                    RunNarration(new NarrationDefinition("auto_signal_learn_failed"));
                }
                else
                {
                    // The semaphore is looked up again from the grid cell at the saved GridPoint,
                    // not taken from manualSignalToReplace. The task receives whatever semaphore
                    // currently stands there, and whether a path from it already exists.
                    lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(
                        LearnAutoSignalTask.Create(
                            Ctx.Deps.GameGrid.GetGridCell(manualSignalToReplace.GridPoint).GetBoardSemaphore().Semaphore,
                            pathCreated));
                }
            }
        }

        private void OnSemaphoreBuilt(Semaphore semaphore)
        {
            // Both the position and the Auto type must match. Building a manual semaphore there,
            // or an auto one elsewhere, changes nothing.
            if (semaphore.GridPoint.Equals(manualSignalToReplace.GridPoint) &&
                semaphore.Type == Semaphore.SemaphoreType.Auto)
            {
                chapterWasFailed = true;
            }
        }

        private void OnTaskFulfilled(Task task)
        {
            // Responds only when the learn task completes after the failure flag was set. It then
            // drops lastTask before playing the failure narration.
            if (task is LearnAutoSignalTask && chapterWasFailed)
            {
                lastTask = null;
                RunNarration(new NarrationDefinition("auto_signal_learn_failed"));
            }
        }

        public override void OnFinish()
        {
            base.OnFinish();
            // Queues the next tutorial chapter, built with the argument 30 and a Timer made from
            // zero and five minutes.
            Ctx.Deps.StoryController.RegisterChapter(
                new UnlockSensorsNoteChapter(30, new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            trigger.Destroy();

            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.SemaphoreBuilt -= OnSemaphoreBuilt;
            Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
            Ctx.Deps.EventManager.StopListening(
                Ctx.Deps.EventManager.PathCreated, OnPathCreated);
            // Undoes the PauseTime from OnActivate.
            Ctx.Deps.GameControllers.TimeController.ResumeTime();
        }

        private void OnPathCreated(object[] args)
        {
            // origin is null when args[0] is not a Path, and then the comparison does not match.
            var origin = (args[0] as Path)?.Origin.GridPoint;
            if (origin == manualSignalToReplace.GridPoint)
            {
                pathCreated = true;
            }
        }
        
        public override Chapter.SavedChapterState GetSavedState()
        {
            return new LearnAutoSignalChapterState(this);
        }
        
        [Serializable]
        public class LearnAutoSignalChapterState : TriggerBasedChapterState
        {
            private SavedNodeReference manualSignalToReplace;
            private bool chapterWasFailed;
            private bool pathCreated;
            
            private LearnAutoSignalChapterState(){}

            public LearnAutoSignalChapterState(LearnAutoSignalChapter item) : base(item)
            {
                if (item.manualSignalToReplace != null)
                {
                    // The semaphore is stored by name reference and only when it is set. A chapter
                    // saved before triggering stores none.
                    manualSignalToReplace = new SavedNodeNameReference(item.manualSignalToReplace);
                }

                chapterWasFailed = item.chapterWasFailed;
                pathCreated = item.pathCreated;
                trigger = new LearnAutoSignalTrigger.LearnAutoSignalTriggerState((LearnAutoSignalTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var result = new LearnAutoSignalChapter
                {
                    chapterWasFailed = chapterWasFailed,
                    manualSignalToReplace = manualSignalToReplace?.GetNode() as Semaphore,
                    pathCreated = pathCreated,
                };

                LoadBase(result);

                return result;
            }
        }
    }
}
