/*
 * Finishes a fixed span of game time after activation. The constructor stores the span. OnActivate
 * turns it into a deadline by adding the current game time. IsFinished is true once the chapter is
 * active and the current time has passed that deadline.
 */
using System;
using Game.Context;
using MessagePack;

namespace Game.Story.Tutorial
{
	public class WaitChapter : Chapter
	{
		/// <summary>
		/// The same field holds the wait duration before activation and the deadline after it.
		/// Example: waiting 10 minutes from game time 2:00 gives a deadline of 2:10.
		/// </summary>
		private TimeSpan waitUntil;

		public override bool ShouldActivate => true;

		public WaitChapter(TimeSpan waitTime)
		{
			waitUntil = waitTime;
		}

		public override void OnActivate()
		{
			base.OnActivate();

			waitUntil = Ctx.Deps.GameControllers.TimeController.CurrentTime.Add(waitUntil);
		}

		public override bool IsFinished()
		{
			// The comparison is strict, so at exactly the deadline the chapter is not yet
			// finished.
			return Active && Ctx.Deps.GameControllers.TimeController.CurrentTime > waitUntil;
		}

		public override SavedChapterState GetSavedState()
		{
			return new SavedWaitChapterState(this);
		}

		[Serializable]
		[MessagePackObject(true)]
		public class SavedWaitChapterState : SavedChapterState
		{
			#region Attributes

			private readonly TimeSpan waitUntil;

			#endregion

			#region Constructors

			private SavedWaitChapterState() {} // for MessagePack Deserialization

			public SavedWaitChapterState(WaitChapter item) : base(item)
			{
				// Copies whichever meaning the field has at save time: a duration if saved before
				// activation, a deadline if saved after.
				waitUntil = item.waitUntil;
			}

			#endregion

			public override Chapter Load()
			{
				// The constructor stores the saved value as it is, so Load keeps the meaning the
				// field had when it was saved.
				var chapter = new WaitChapter(waitUntil);
				LoadBase(chapter);

				return chapter;
			}
		}
	}
}
