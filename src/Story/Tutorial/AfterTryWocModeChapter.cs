/*
 * Handles the return from WOC mode. When HasPlayedWocMode is set, activation plays
 * "woc_back_to_prague"; after that, a timer must fire before "woc_jozic_back" runs once.
 * OnFixedUpdateCall starts waiting through PlayJozicNarrationAfterTime only after
 * OnNarrationStopped has seen the back narration end, or immediately if WOC mode was not played.
 * The timer trigger is created paused in the constructor, then reset and resumed on first use.
 * Setting jozicBackNarrationWasPlayed stops all later fixed-update work.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using Game.Tasks;

namespace Game.Story.Tutorial
{
	/**
	 * Player completed his shift and switched back from WOC to Normal
	 */
	public class AfterTryWocModeChapter : TriggerBasedChapter<object>
	{
		public bool HasPlayedWocMode;

		public override bool ShouldActivate => true;

		private bool backNarrationWasPlayed = false;
		private bool jozicBackNarrationWasPlayed = false;
		/// <summary>
		/// Not part of the saved state, so after a load the timer is reset and resumed again on the
		/// next fixed update that reaches it.
		/// </summary>
		private bool jozicTimerStarted = false;

		protected override bool DelayedActivationAllowed => false;

		/// <summary>
		/// The given timer, or null, goes straight to TimerTrigger, and the trigger is paused until
		/// PlayJozicNarrationAfterTime resumes it.
		/// </summary>
		public AfterTryWocModeChapter(Timer timer = null)
		{
			SetTrigger(new TimerTrigger(timer));
			trigger.PauseTimer();
		}

		protected override bool OnTrigger(object context)
		{
			return true;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			if (HasPlayedWocMode)
			{
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("woc_back_to_prague").Immediately());
			}
			trigger.Clear();
		}

		protected override void AfterActivationOrLoadAsActive()
		{
			base.AfterActivationOrLoadAsActive();
			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
		}

		private void OnNarrationStopped(Narration narration)
		{
			if (narration.Voiceover == "woc_back_to_prague")
			{
				backNarrationWasPlayed = true;
			}
		}

		public override void OnFixedUpdateCall()
		{
			// Returns before the base update while the chapter is inactive or after the final
			// narration has run, so neither the base update nor the timer check runs again.
			if (!active || jozicBackNarrationWasPlayed)
				return;
			base.OnFixedUpdateCall();
			if (HasPlayedWocMode)
			{
				if (backNarrationWasPlayed)
				{
					PlayJozicNarrationAfterTime();
				}
			}
			else
			{
				PlayJozicNarrationAfterTime();
			}
		}

		private void PlayJozicNarrationAfterTime()
		{
			// The guard means the timer is reset and resumed only once per chapter instance, not
			// on every fixed update.
			if (!jozicTimerStarted)
			{
				trigger.ResetTimer();
				trigger.ResumeTimer();
				jozicTimerStarted = true;
			}
			if (trigger.Timer.ShouldActivate)
			{
				jozicBackNarrationWasPlayed = true;
				RunNarration(new NarrationDefinition("woc_jozic_back").Immediately());
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
		}

		#region Saving/Loading

		public override SavedChapterState GetSavedState()
		{
			return new AfterTryWocModeChapterState(this);
		}
		
		[Serializable]
		public class AfterTryWocModeChapterState : TriggerBasedChapterState
		{
			private bool hasPlayedWocMode;
			private bool backNarrationWasPlayed;
			private bool jozicBackNarrationWasPlayed;
		
			private AfterTryWocModeChapterState() { }
		
			public AfterTryWocModeChapterState(AfterTryWocModeChapter item) : base(item)
			{
				hasPlayedWocMode = item.HasPlayedWocMode;
				backNarrationWasPlayed = item.backNarrationWasPlayed;
				jozicBackNarrationWasPlayed = item.jozicBackNarrationWasPlayed;
				// The trigger is cast to TimerTrigger and saved in that trigger's own state type.
				trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
			}
		
			public override Chapter Load()
			{
				AfterTryWocModeChapter item = new AfterTryWocModeChapter()
				{
					HasPlayedWocMode = hasPlayedWocMode,
					backNarrationWasPlayed = this.backNarrationWasPlayed,
					jozicBackNarrationWasPlayed = this.jozicBackNarrationWasPlayed
				};
				if (item.trigger == null)
					item.SetTrigger(new TimerTrigger(new Timer(TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(5))));
				LoadBase(item);
				return item;
			}
		}

		#endregion
	}
}
