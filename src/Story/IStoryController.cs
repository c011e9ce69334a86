/*
 * Declares chapter flow. Chapters are registered and one is active, and it can be finished or
 * skipped. Play can also jump to a chapter given as a Type or as an instance, or use a late
 * variant.
 */
using System;

namespace Game.Story
{
   public interface IStoryController
   {
      void RegisterChapter(Chapter chapter);
      void Clear();
      void FinishChapter();
      Chapter ActiveChapter { get; }
      void SkipToChapter(Type chapter);
      void SkipToChapter(Chapter chapter);
      void SkipToChapterLate(Chapter chapter);
      /// <summary>
      /// The generic constraint limits T to Chapter subtypes.
      /// </summary>
      T GetChapter<T>() where T : Chapter;
      void SkipActiveChapter();
   }
}
