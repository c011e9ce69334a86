/*
 * Comments on the player's play on the Wakefield map. Activation fades the overlay out, hides the
 * detail panel, adds a PlayWakefieldMapTask and sets normal time; train and narration events are
 * handled while the chapter is active. Six event kinds each play their narration at most once,
 * guarded by a flag that is saved and restored: a late or an on-time schedule finish, a stop at
 * the wrong platform of the next station, a penalized semaphore stop, a waiting train that is not
 * OnBoard, and running through a switch. Each of these sets normal speed and caps it before
 * playing. Any narration stopping lifts the cap, and destroying the chapter lifts it too.
 */
using System;
using System.Linq;
using FMODUnity;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Schedule;
using Game.Tasks;
using Game.Train;
using MessagePack;
using UnityEngine.Events;

namespace Game.Story.Tutorial
{
	public class WakefieldChapter : Chapter
	{
		#region Attributes

		/// <summary>
		/// Each flag is set before its narration plays, so repeated events of that kind skip it.
		/// </summary>
		private bool delayNarrationWasPlayed;
		private bool wrongPlatformNarrationWasPlayed;
		private bool breakingPenaltyNarrationWasPlayed;
		
		private bool trainSuccessNarrationWasPlayed;
		private bool trainWaitingNarrationWasPlayed;
		private bool trainRunThroughSwitchWasPlayed;

		#endregion
		
		public override bool ShouldActivate => true;

		protected override void AfterActivationOrLoadAsActive()
		{
			Ctx.Deps.EventManager.TrainWaiting += OnTrainWaiting;
			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;

			// Three handlers use the args-array form of StartListening and two use plain events;
			// OnDestroy detaches all five.
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainStopped, OnTrainStopped);
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.RunThrough, RunThroughSwitch);
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.TrainWaiting -= OnTrainWaiting;
			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;

			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainStopped, OnTrainStopped);
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.RunThrough, RunThroughSwitch);

			// Removes the speed cap when the chapter is destroyed, so it does not remain in effect
			// afterwards.
			SetTimeConstraint(false);
		}
		
		private void OnTrainScheduleFinished(object[] args)
		{
			var train = (Train.Train)args[0];

			if (train == null)
			{
				return;
			}

			// This check has no flag and leaves the speed cap alone. timetable_half plays on every
			// schedule finish at which exactly two trains in the repository are disposed.
			if (Ctx.Deps.TrainRepository.Trains.Count(t => t.Disposed) == 2)
			{
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("timetable_half"));
			}
			
			// Only one branch can run per call. A late train after the delay narration has played
			// falls to the else-if, which fails because AllVisitsOnTime is false, so nothing
			// plays.
			if (!train.AllVisitsOnTime && !delayNarrationWasPlayed)
			{
				delayNarrationWasPlayed = true;
				SetTimeConstraint(true);
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("timetable_delay"));
			}
			else if (train.AllVisitsOnTime && !trainSuccessNarrationWasPlayed)
			{
				trainSuccessNarrationWasPlayed = true;
				SetTimeConstraint(true);
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("timetable_train_success"));
			}
		}
		
		private void OnTrainStopped(object[] args)
		{
			var train = (Train.Train)args[0];

			if (train == null)
			{
				return;
			}

			// The wrong platform case needs three things. The train has stopped for a station, its
			// first occupied Connection is a Platform of the next visit's station, and that
			// platform is not the planned one.
			if (train.StopReasons.Contains(StopReason.Station) && !wrongPlatformNarrationWasPlayed)
			{
				var connection = train.OccupiedNodes?.OfType<Connection>().FirstOrDefault();

				if (connection is Platform platform && Equals(platform.Station, train.NextStationVisit()?.Station) && connection != train.NextStationVisit()?.Platform)
				{
					wrongPlatformNarrationWasPlayed = true;
					SetTimeConstraint(true);
					Ctx.Deps.NarrationController.Play(new NarrationDefinition("timetable_wrong_platform"));
				}
			}
			else if (train.StopReasons.Contains(StopReason.Semaphore) && !breakingPenaltyNarrationWasPlayed)
			{
				// Returns without setting the flag, so a later penalized semaphore stop can still
				// play the narration.
				if (train.NoBrakingPenalization)
				{
					return;
				}

				breakingPenaltyNarrationWasPlayed = true;
				SetTimeConstraint(true);
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("timetable_braking_penalty"));
			}
		}

		private void OnTrainWaiting(Train.Train train)
		{
			// A null train, an OnBoard train or an already played narration all return before
			// anything changes.
			if (train == null || train.OnBoard || trainWaitingNarrationWasPlayed)
			{
				return;
			}

			trainWaitingNarrationWasPlayed = true;
			SetTimeConstraint(true);
			
			Ctx.Deps.NarrationController.Play(new NarrationDefinition("timetable_train_waiting"));
		}

		private void RunThroughSwitch(object[] args)
		{
			if (trainRunThroughSwitchWasPlayed)
			{
				return;
			}

			trainRunThroughSwitchWasPlayed = true;
			SetTimeConstraint(true);

			Ctx.Deps.NarrationController.Play(new NarrationDefinition("run_through_switch"));
		}

		private void SetTimeConstraint(bool hasToConstrain)
		{
			// With true, the game switches to normal speed and TimeSpeedConstraint holds it at
			// TimeNormalMultiplier. With false, the constraint becomes null.
			if (hasToConstrain)
			{
				Ctx.Deps.GameControllers.TimeController.TimeNormal();
				Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = Game.Time.TimeController.TimeNormalMultiplier;
			}
			else
			{
				Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
			}
		}
		
		private void OnNarrationStopped(Narration narration)
		{
			// The cap is cleared when any narration stops, not only one this chapter started.
			SetTimeConstraint(false);
		}

		public override void OnActivate()
		{
			base.OnActivate();

			Ctx.Deps.OverlayController.FadeOut(0.5f);
			Ctx.Deps.GameControllers.DetailPanel.Hide();

			lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(PlayWakefieldMapTask.Create());
			Ctx.Deps.GameControllers.TimeController.TimeNormal();
		}

		public override SavedChapterState GetSavedState()
		{
			return new WakefieldChapterState(this);
		}

		[Serializable]
		[MessagePackObject(true)]
		public class WakefieldChapterState : SavedChapterState
		{
			#region Attributes

			private bool delayNarrationWasPlayed;
			private bool wrongPlatformNarrationWasPlayed;
			private bool breakingPenaltyNarrationWasPlayed;

			private bool trainSuccessNarrationWasPlayed;
			private bool trainWaitingNarrationWasPlayed;
			private bool trainRunThroughSwitchWasPlayed;

			#endregion

			private WakefieldChapterState() {} // for MessagePack Serialization

			public WakefieldChapterState(WakefieldChapter item) : base(item)
			{
				delayNarrationWasPlayed = item.delayNarrationWasPlayed;
				wrongPlatformNarrationWasPlayed = item.wrongPlatformNarrationWasPlayed;
				breakingPenaltyNarrationWasPlayed = item.breakingPenaltyNarrationWasPlayed;
				trainSuccessNarrationWasPlayed = item.trainSuccessNarrationWasPlayed;
				trainWaitingNarrationWasPlayed = item.trainWaitingNarrationWasPlayed;
				trainRunThroughSwitchWasPlayed = item.trainRunThroughSwitchWasPlayed;
			}

			public override Chapter Load()
			{
				// The object initializer restores all six flags, so narrations that already played
				// before saving stay silent after loading.
				var chapter = new WakefieldChapter
				{
					delayNarrationWasPlayed = delayNarrationWasPlayed,
					wrongPlatformNarrationWasPlayed = wrongPlatformNarrationWasPlayed,
					breakingPenaltyNarrationWasPlayed = breakingPenaltyNarrationWasPlayed,
					trainSuccessNarrationWasPlayed = trainSuccessNarrationWasPlayed,
					trainWaitingNarrationWasPlayed = trainWaitingNarrationWasPlayed,
					trainRunThroughSwitchWasPlayed = trainRunThroughSwitchWasPlayed
				};

				LoadBase(chapter);
				return chapter;
			}
		}
	}
}
