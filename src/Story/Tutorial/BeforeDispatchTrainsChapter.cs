/*
 * Plays a paused scene. Activation stops game time, sets music intensity to 0.1, plays
 * "waiting_task3_end" at once and starts an illustration. The chapter reports finished once any
 * IllustrationEnded event arrives, whatever its id, and OnFinish then resumes time and clears the
 * music override.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Tasks;

namespace Game.Story.Tutorial
{
	/**
	 * Player arrives in Jozic, where he freaks out and Jozic explains dispatch train.
	 */
	public class BeforeDispatchTrainsChapter : NarrativeChapter
	{
		/// <summary>
		/// Not saved by the state class, so a chapter loaded during the illustration starts with
		/// this flag false again.
		/// </summary>
		private bool illustrationEnded;

		public override bool IsFinished()
		{
			return illustrationEnded;
		}

		/// <summary>
		/// Subscribed on load as well as on activation, so an illustration that ends after a load
		/// still finishes the chapter.
		/// </summary>
		protected override void AfterActivationOrLoadAsActive()
		{
			Ctx.Deps.EventManager.IllustrationEnded += IllustrationEnded;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.IllustrationEnded -= IllustrationEnded;
		}

		private void IllustrationEnded(string id)
		{
			illustrationEnded = true;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			Ctx.Deps.GameControllers.TimeController.PauseTime();
			Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
			Ctx.Deps.NarrationController.Play(new NarrationDefinition("waiting_task3_end").Immediately());
			Ctx.Deps.IllustrationController.StartJozicWatchIllustration();
		}

		public override void OnFinish()
		{
			base.OnFinish();
			Ctx.Deps.GameControllers.TimeController.ResumeTime();
			Ctx.Deps.MusicController.ClearIntensityOverride();
		}

		#region Saving/Loading

		public override SavedChapterState GetSavedState()
		{
			return new BeforeDispatchTrainsChapterState(this);
		}
		
		[Serializable]
		public class BeforeDispatchTrainsChapterState : SavedNarrativeChapterState
		{
			private BeforeDispatchTrainsChapterState() { }

			public BeforeDispatchTrainsChapterState(BeforeDispatchTrainsChapter item) : base(item)
			{
			}

			public override Chapter Load()
			{
				BeforeDispatchTrainsChapter item = new BeforeDispatchTrainsChapter();
				LoadBase(item);
				return item;
			}
		}

		#endregion
	}
}
