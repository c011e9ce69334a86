/*
 * Drives the story as a list of chapters kept sorted by priority, with at most one active at a
 * time. Each fixed step first applies any pending skip and updates every chapter. It then either
 * ends the active chapter once that chapter reports finished, or, when none is active, activates
 * the first ready chapter in priority order. Finished chapters are destroyed and removed, while
 * reusable ones are only deactivated and stay in the list to run again. The saved form keeps the
 * active chapter apart from the rest and re-registers all of them on load.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Controller;
using Game.Context;
using UnityEngine;

namespace Game.Story
{
    public class StoryController : AbstractController, IStoryController
    {
        public Chapter? ActiveChapter => activeChapter;
        private Chapter? activeChapter;
        private Chapter? skipTo;

        private List<Chapter> Chapters = new();

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // A skip requested through SkipToChapterLate is applied here, at the start of a step;
            // reaching the target clears it.
            if (skipTo != null)
            {
                SkipToChapter(skipTo);
            }

            // The active chapter is updated once in this step, just below; this loop updates the
            // others.
            Chapters.ForEach(chapter => { if (chapter != activeChapter) chapter.OnFixedUpdateCall(); });

            if (activeChapter is not null)
            {
                activeChapter.OnFixedUpdateCall();
                foreach (var c in Chapters)
                    if (c != activeChapter)
                        c.OnAnotherActiveChapterUpdate(activeChapter);

                if (activeChapter.IsFinished())
                {
                    if (activeChapter.Reusable)
                    {
                        ReuseChapter();
                        return;
                    }

                    FinishChapter();
                }

                return;
            }

            Chapter? chapterToUnregister = null;

            // The list is in ascending LevelOfPriority, so lower values win. A chapter that can no
            // longer be activated is only recorded here, because removing it inside the foreach
            // would break the enumeration. If several are found, only the last one seen before any
            // activation is removed in this step.
            foreach (var chapter in Chapters)
            {
                if (chapter.CanNotBeActivated)
                {
                    chapterToUnregister = chapter;
                }
                else if (chapter.ShouldActivate)
                {
                    Debug.Log($"Activating the chapter: {chapter}");
                    activeChapter = chapter;
                    chapter.OnActivate();
                    // Analytics errors are logged and swallowed, so they cannot block the
                    // activation.
                    try
                    {
                        Deps.AnalyticsController.SendStoryStep(chapter.GetType().Name);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning($"Exception occured during analytics event, {ex}");
                    }

                    break;
                }
            }

            if (chapterToUnregister != null)
            {
                UnregisterChapter(chapterToUnregister);
            }
        }

        public void RegisterChapter(Chapter chapter)
        {
            Debug.Log("Registering the chapter: " + chapter);

            Chapters.Add(chapter);
            chapter.OnRegister();

            // The list is sorted again after each addition. OrderBy is stable, so chapters with
            // equal priority keep their registration order.
            Chapters = Chapters.OrderBy(ch => ch.LevelOfPriority).ToList();
        }

        public void FinishChapter()
        {
            Debug.Log("Finishing the chapter: " + activeChapter);
            if (activeChapter is null) return;

            activeChapter.OnFinish();
            activeChapter.OnDestroy();

            Chapters.Remove(activeChapter);
            var finishedChapter = activeChapter;
            // The active slot is cleared before the event fires, so handlers see no active
            // chapter.
            activeChapter = null;

            Deps.EventManager.TriggerChapterFinishedHandler(finishedChapter);
        }

        public void SkipActiveChapter()
        {
            if (activeChapter is null) return;

            if (activeChapter.Reusable)
            {
                ReuseChapter();
                return;
            }

            FinishChapter();
        }

        private void UnregisterChapter(Chapter? chapter)
        {
            if (chapter is null) return;

            chapter.OnDestroy();

            Chapters.Remove(chapter);
        }

        private void ReuseChapter()
        {
            Debug.Log("Reusing the chapter: " + activeChapter);
            if (activeChapter is null) return;

            // Unlike FinishChapter, this neither destroys nor removes the chapter, so it can be
            // activated again later.
            activeChapter.OnFinish();
            activeChapter = null;
        }

        public void Clear()
        {
            foreach (var chapter in Chapters)
            {
                chapter.OnDestroy();
            }

            activeChapter = null;
            Chapters.Clear();
        }

        public void SkipToChapter(Type chapter)
        {
            // Matches the exact runtime type only, not subclasses; if no chapter has that type,
            // nothing happens.
            var chapterToSkipTo = Chapters.FirstOrDefault(ch => ch.GetType() == chapter);
            if (chapterToSkipTo is null) return;

            SkipToChapter(chapterToSkipTo);
        }

        public void SkipToChapter(Chapter chapterToSkipTo)
        {
            // Works recursively from the front. The active chapter, or else the first in priority
            // order, is skipped and finished and the tasks are cleared, until the target is at the
            // front. Example: with A, B, C and target C, A and then B are finished, and the third
            // call finds C and clears the pending skip.
            var chapter = activeChapter ?? Chapters.First();
            if (chapter is null) return;

            if (chapter == chapterToSkipTo)
            {
                skipTo = null;
                return;
            }

            // Making the chosen chapter active lets FinishChapter, which acts only on the active
            // chapter, finish it.
            activeChapter = chapter;

            chapter.OnSkip();
            FinishChapter();
            
            Deps.GameControllers.TasksController.Clear();

            SkipToChapter(chapterToSkipTo);
        }

        public void SkipToChapterLate(Chapter chapter)
        {
            skipTo = chapter;
        }

        public T? GetChapter<T>() where T : Chapter =>
            Chapters.OfType<T>()
                .FirstOrDefault();

        [System.Serializable]
        public class SavedStoryController
        {
            private readonly Chapter.SavedChapterState? activeChapter;
            private readonly List<Chapter.SavedChapterState> chapters = new();

            private SavedStoryController()
            {
            }

            public SavedStoryController(StoryController controller)
            {
                if (controller.activeChapter != null)
                {
                    activeChapter = controller.activeChapter.GetSavedState();
                }

                // Apart from the active chapter, only unfinished or reusable chapters are saved,
                // and chapters that return no state are left out.
                controller.Chapters.Where(chapter =>
                        (!chapter.IsFinished() || chapter.Reusable) && controller.activeChapter != chapter)
                    .Select(chapter => chapter.GetSavedState())
                    .Where(Utils.ObjectUtils.NotNull)
                    .ForEach(state => chapters.Add(state));
            }

            public void Load(StoryController controller)
            {
                // Note: This fixes the active chapter
                controller.activeChapter = activeChapter?.Load();
                if (controller.activeChapter != null)
                    controller.RegisterChapter(controller.activeChapter);

                foreach (var state in chapters)
                {
                    var chapter = state.Load();

                    controller.RegisterChapter(chapter);
                }

                // Note: Invoke code that is not called due to a late registration
                if (controller.activeChapter is not null and {Active: false})
                {
                    controller.activeChapter.OnActivate();
                }

                // With no other chapter left to restore, the research unlocking constraint is
                // lifted.
                if (chapters.Count == 0)
                    Ctx.Deps.ResearchController.UnlockingConstraint = null;
            }
        }
    }
}
