/*
 * Runs the tutorial step for the basic tracks upgrade. Its timer trigger allows activation only
 * once the wallet holds at least one secondary research point. When active, it clears the research
 * unlocking constraint, stops time and plays an intro narration whose end adds an
 * UnlockBasicTracksUpgradeTask. Finishing marks the campaign script, restores normal time and
 * registers two follow-up chapters.
 */
using System;
using Game.Context;
using static Game.Level.Campaign;
using Game.Narrations;
using Game.Story.Triggers;
using Game.Story.Tutorial.EventBasedChapters;
using Game.Tasks;
using MessagePack;
using UnityEngine.Events;

namespace Game.Story.Tutorial
{
	public class UnlockBasicTracksUpgradeChapter : TriggerBasedChapter<object>
	{
		protected override bool DelayedActivationAllowed => false;

		public override int LevelOfPriority => 0;

		#region Constructor

		public UnlockBasicTracksUpgradeChapter(Timer timer)
		{
			SetTrigger(new TimerTrigger(timer));
		}

		/// <summary>
		/// Used by the saved state's Load. Unlike the public constructor, it installs no trigger.
		/// </summary>
		private UnlockBasicTracksUpgradeChapter()
		{
		}

		#endregion

		protected override bool OnTrigger(object context)
		{
			// Example: 0 points keeps returning false, while 1 or more returns true.
			return Ctx.Deps.GameControllers.Wallet.ResearchPointsSecondary >= 1;
		}

		protected override void AfterActivationOrLoadAsActive()
		{
			base.AfterActivationOrLoadAsActive();

			// Done on both activation and load, so research unlocking has no constraint while this
			// chapter is active.
			Ctx.Deps.ResearchController.UnlockingConstraint = null;
			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
			Ctx.Deps.GameControllers.TimeController.TimeZero();
		}

		private void OnNarrationStopped(Narration narration)
		{
			if (narration.Voiceover.Equals("unlock_basic_tracks_intro"))
			{
				// lastTask is set to the new task when the intro narration ends.
				lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(UnlockBasicTracksUpgradeTask.Create());
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			Ctx.Deps.NarrationController.Play(new NarrationDefinition("unlock_basic_tracks_intro").Immediately());
		}

		public override void OnFinish()
		{
			base.OnFinish();

			((CampaignScript)Ctx.Deps.LevelController.CurrentLevel.LevelScript).HasFinishedBasicTracksUpgrade = true;
			Ctx.Deps.GameControllers.TimeController.TimeNormal();

			// create new Chapter
			Ctx.Deps.StoryController.RegisterChapter(new StoryS3P1Chapter(new Timer(TimeSpan.Zero)));
			// StoryS3P1Chapter gets a zero timer. UnlockFasterTracksNoteChapter gets a Timer built
			// from 60 and 5 minutes.
			Ctx.Deps.StoryController.RegisterChapter(new UnlockFasterTracksNoteChapter(new Timer(TimeSpan.FromMinutes(60), TimeSpan.FromMinutes(5))));
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
		}

		public override SavedChapterState GetSavedState()
		{
			return new UnlockBasicTracksUpgradeChapterState(this);
		}

		[Serializable]
		[MessagePackObject(true)]
		public class UnlockBasicTracksUpgradeChapterState : TriggerBasedChapterState
		{
			#region Constructor

			private UnlockBasicTracksUpgradeChapterState()
			{
			} // for MessagePack Deserialization

			public UnlockBasicTracksUpgradeChapterState(UnlockBasicTracksUpgradeChapter item) : base(item)
			{
				trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
			}

			#endregion

			public override Chapter Load()
			{
				var chapter = new UnlockBasicTracksUpgradeChapter();
				LoadBase(chapter);

				return chapter;
			}
		}
	}
}
