/*
 * Closes the timetable-map step. If HasPlayedTimetableMap is set, activation plays
 * "back_to_prague" at once; otherwise activation asks the story controller to finish the chapter
 * right away. The public flag is copied into the nested state class on save and copied back onto a
 * new chapter on load.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Tasks;

namespace Game.Story.Tutorial
{
	/**
	 * Player opens timetable map for 1st time
	 */
	public class AfterFirstTimetableMapChapter : NarrativeChapter
	{
		public bool HasPlayedTimetableMap;
		
		public override void OnActivate()
		{
			base.OnActivate();
			
			if (HasPlayedTimetableMap)
			{
				RunNarration(new NarrationDefinition("back_to_prague").Immediately());
			} 
			else 
			{
				Ctx.Deps.StoryController.FinishChapter();
			}
		}

		#region Saving/Loading

		public override SavedChapterState GetSavedState()
		{
			return new AfterFirstTimetableMapChapterState(this);
		}
		
		[Serializable]
		public class AfterFirstTimetableMapChapterState : SavedNarrativeChapterState
		{
			private bool hasPlayedTimetableMap;

			private AfterFirstTimetableMapChapterState() { }
		
			public AfterFirstTimetableMapChapterState(AfterFirstTimetableMapChapter item) : base(item)
			{
				hasPlayedTimetableMap = item.HasPlayedTimetableMap;
			}
		
			public override Chapter Load()
			{
				AfterFirstTimetableMapChapter item = new AfterFirstTimetableMapChapter()
				{
					HasPlayedTimetableMap = hasPlayedTimetableMap
				};
				LoadBase(item);
				return item;
			}
		}

		#endregion
	}
}
