/*
 * Offers the player an optional WocMode tutorial. After activation a departure narration plays,
 * and when it stops a paused timer resumes. When that timer fires during a fixed update, an offer
 * narration plays, and its end opens a modal with yes and no buttons. After yes, the ending of the
 * yes narration passes the choice to AfterTryWocModeChapter, saves the game and starts the
 * "prague-waves" level with that save as its previous save. Both flags go through the nested saved
 * state, so a reloaded chapter can finish itself when it is registered.
 */
using System;
using FMODUnity;
using Game.Context;
using Game.Level;
using Game.Narrations;
using Game.Story.Triggers;
using MessagePack;

namespace Game.Story.Tutorial
{
	public class TryWocModeChapter : TriggerBasedChapter<object>
	{
		/// <summary>
		/// Set by the modal's buttons and read when the yes narration ends. After a reload, a true
		/// value lets OnRegister finish the chapter.
		/// </summary>
		private bool hasPlayedWocMode = false;
		/// <summary>
		/// Once true, OnFixedUpdateCall returns before the base update. The timer check stops and
		/// the offer cannot play a second time, even after a reload, because the flag is saved.
		/// </summary>
		private bool wasOfferNarrationPlayed = false;

		public override bool ShouldActivate
		{
			get { return true; }
		}

		protected override bool DelayedActivationAllowed
		{
			get { return false; }
		}

		// Timer

		public TryWocModeChapter(Timer timer = null)
		{
			// The timer starts paused. It resumes only when woc_jozic_leave stops, and OnActivate
			// plays that narration, so the countdown begins after it.
			SetTrigger(new TimerTrigger(timer));
			trigger.PauseTimer();
		}

		protected override void AfterActivationOrLoadAsActive()
		{
			// Runs both on activation and on loading as active, so the handler works in either
			// case; OnDestroy removes it.
			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
		}

		public override void OnFixedUpdateCall()
		{
			if (wasOfferNarrationPlayed)
			{
				return;
			}

			base.OnFixedUpdateCall();

			if (trigger.Timer.ShouldActivate)
			{
				wasOfferNarrationPlayed = true;

				Ctx.Deps.NarrationController.Play(new NarrationDefinition("woc_offer").Immediately());

				// The trigger is cleared once its timer has fired and the offer has started.
				trigger.Clear();
			}

		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
		}

		protected override bool OnTrigger(object context)
		{
			return true;
		}

		private void OnNarrationStopped(Narration narration)
		{
			switch (narration.Voiceover)
			{
				case "woc_jozic_leave":
				{
					trigger.ResumeTimer();
					break;
				}
				case "woc_offer":
				{
					// IsCloseable(false) leaves the two buttons as the only way out of the modal,
					// so the player must pick one of the follow-up narrations.
					Hud.ModalDialogUiController.CreateStatic()
						.WithTitle(TutorialTableReference, "modal_try_woc_tutorial_title")
						.WithText(TutorialTableReference, "modal_try_woc_tutorial_desc")
						.WithButton(UiTableReference, "yes", delegate
						{
							// Yes fade modal, player wants to play WocMode tutorial

							hasPlayedWocMode = true;
							// This fade-in is undone by the FadeOut in OnActivate.
							Ctx.Deps.OverlayController.FadeIn(0.5f);
							RunNarration(new NarrationDefinition("woc_play_yes").Immediately());
						})
						.WithButton(UiTableReference, "no", delegate
						{
							// No close modal, player does not want to play WocMode tutorial.

							hasPlayedWocMode = false;
							RunNarration(new NarrationDefinition("woc_play_no").Immediately());
						})
						.IsCloseable(false)
						.Show();
					break;
				}
				case "woc_play_yes":
				{
					// Only the yes narration reaches this case, so the value passed on is the one
					// the yes button set.
					Ctx.Deps.StoryController.GetChapter<AfterTryWocModeChapter>().HasPlayedWocMode = hasPlayedWocMode;

					// Save curent level in order to get back it one rush houre is complete

					LoadTimetableMap();
					break;
				}
			}

		}

		private void LoadTimetableMap()
		{
			// The level start waits for the save to finish. The callback gets the save's name and
			// passes it to the map settings as PreviousSave.
			Ctx.Deps.GameController.SaveGameAndWait("Before Rush Hour", delegate(string saveName)
			{
				var settings =
					new MapStartSettings.MapSettingsBuilder()
						.PreviousSave(saveName)
						.Build();

				var definition = Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague-waves");

				SceneController.Instance.StartNewGameWithoutReloadingScene(definition, settings);
			});
		}

		public override void OnRegister()
		{
			base.OnRegister();

			// If the player plays WocMode tutorial, finish this early.

			if (hasPlayedWocMode && Ctx.Deps.StoryController.ActiveChapter.GetType() == typeof(TryWocModeChapter))
			{
				// The chapter finishes only when it is the active chapter; a restored true flag
				// while another chapter is active changes nothing.
				Ctx.Deps.StoryController.FinishChapter();
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			Ctx.Deps.OverlayController.FadeOut(0.5f);
			Ctx.Deps.GameControllers.DetailPanel.Hide();

			Ctx.Deps.NarrationController.Play(new NarrationDefinition("woc_jozic_leave").Immediately());

			Ctx.Deps.GameControllers.TimeController.TimeNormal();
		}

		public override SavedChapterState GetSavedState()
		{
			return new TryWocModeChapterState(this);
		}

		[Serializable]
		[MessagePackObject(true)]
		public class TryWocModeChapterState : TriggerBasedChapterState
		{
			private bool hasPlayedWocMode = false;
			private bool wasOfferNarrationPlayed = false;

			private TryWocModeChapterState()
			{
			}

			public TryWocModeChapterState(TryWocModeChapter item) : base(item)
			{
				hasPlayedWocMode = item.hasPlayedWocMode;
				wasOfferNarrationPlayed = item.wasOfferNarrationPlayed;
				// Saves the timer trigger's own state, so its countdown is stored with the
				// chapter.
				trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
			}

			public override Chapter Load()
			{
				// The parameterless constructor has already installed a paused TimerTrigger with a
				// null timer. The object initializer then restores both flags.
				var chapter = new TryWocModeChapter
				{
					hasPlayedWocMode = hasPlayedWocMode,
					wasOfferNarrationPlayed = wasOfferNarrationPlayed
				};

				if (chapter.trigger == null)
				{
					chapter.SetTrigger(new TimerTrigger(new Timer(TimeSpan.FromMinutes(5))));
				}

				LoadBase(chapter);

				return chapter;
			}
		}
	}
}
