/*
 * Has the player unlock a given station for a given amount of money. Its timer trigger blocks
 * activation for good if that station is already active or if more stations are active than
 * activeStationsAllowed. Once active, the chapter stops time and plays an intro narration. When
 * the intro ends, it adds an UnlockNewStationTask unless the chapter has already failed. While
 * active, it warns when an accepted contract never visits the station. It also marks failure when
 * a platform purchase opens a different station while the target is inactive, and then plays a
 * failure narration when the task is fulfilled. Destroying it registers UnlockAutoblocksChapter.
 */
using System;
using System.Linq;
using FMODUnity;
using Game.Context;
using Game.Contract;
using Game.Level;
using Game.Narrations;
using Game.Railroad;
using Game.Schedule;
using Game.Story.Triggers;
using Game.Story.Tutorial.EventBasedChapters;
using Game.Tasks;
using MessagePack;
using UnityEngine.Events;
using Task = Game.Tasks.Task;

namespace Game.Story.Tutorial
{
	public class UnlockNewStationChapter : TriggerBasedChapter<object>
	{
		private readonly Station stationToUnlock;
		private readonly int moneyToGet;
		/// <summary>
		/// Set only by OnPlatformBought. Checked when the intro ends and when the unlock task is
		/// fulfilled.
		/// </summary>
		private bool chapterFailed;

		/// <summary>
		/// Upper bound on active stations. Example: with 3 allowed, 4 active stations block
		/// activation, while 3 do not.
		/// </summary>
		private readonly int activeStationsAllowed;

		#region TriggerBasedChapter Getters

		protected override bool DelayedActivationAllowed => false;

		#endregion

		#region Constructor

		public UnlockNewStationChapter(Station stationToUnlock, int moneyToGet, int activeStationsAllowed, Timer timer = null)
		{
			this.moneyToGet = moneyToGet;
			this.stationToUnlock = stationToUnlock;
			this.activeStationsAllowed = activeStationsAllowed;

			SetTrigger(new TimerTrigger(timer));
		}

		#endregion

		#region StoryElement

		protected override void AfterActivationOrLoadAsActive()
		{
			base.AfterActivationOrLoadAsActive();
			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
			Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;
			Ctx.Deps.EventManager.PlatformBought += OnPlatformBought;
			Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.ContractAccepted, OnContractAccepted);

			Ctx.Deps.GameControllers.TimeController.TimeZero();
		}

		#endregion

		#region TriggerBasedChapter Trigger Methods

		protected override bool OnTrigger(object context)
		{
			// CanNotBeActivated is only ever set to true here, so one failed check keeps this and
			// every later call returning false.
			if (stationToUnlock.Active || Ctx.Deps.StationRepository.GetStations().Count(station => station.Active) > activeStationsAllowed)
			{
				CanNotBeActivated = true;
			}

			return !CanNotBeActivated;
		}

		#endregion

		#region StoryElement Register Activation etc.

		public override void OnActivate()
		{
			base.OnActivate();

			Ctx.Deps.NarrationController.Play(new NarrationDefinition("unlock_station_intro"));
			trigger.Clear();
		}

		public override void OnFinish()
		{
			base.OnFinish();
			Ctx.Deps.GameControllers.TimeController.TimeNormal();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
			Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
			Ctx.Deps.EventManager.PlatformBought -= OnPlatformBought;
			Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.ContractAccepted, OnContractAccepted);

			// The next chapter gets a Timer built from 15 minutes and zero, and is registered
			// whenever this chapter is destroyed.
			Ctx.Deps.StoryController.RegisterChapter(new UnlockAutoblocksChapter(new Timer(TimeSpan.FromMinutes(15), TimeSpan.Zero)));
		}

		#endregion

		#region EventManager Handlers

		private void OnContractAccepted(object[] args)
		{
			// Contract acceptances are ignored while no task is pending. That covers the time
			// before the intro ends and the time after a failure clears lastTask.
			if (lastTask == null)
			{
				return;
			}

			var contract = (Contract.Contract)args[0];

			// A count of zero means none of the contract prototype's next station visits targets
			// the station to unlock.
			if (contract.Prototype.NextStationVisits.Count(visit => Equals(visit.Station, stationToUnlock)) <= 0)
			{
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("wrong_contract_accepted").Immediately());
			}
		}

		private void OnPlatformBought(Track platform)
		{
			// Reads Active on the repository's station with the target's name.
			var newStationWasDestroyed = !Ctx.Deps.StationRepository.GetStationByName(stationToUnlock.Name).Active;

			// Failure needs three things. The target station is inactive, the bought platform is
			// the only active track of its station (so this purchase just opened that station),
			// and that station is not the target.
			if (newStationWasDestroyed && platform.Station.Tracks.Values.Count(track => track.Active) == 1 && !Equals(platform.Station, stationToUnlock))
			{
				chapterFailed = true;
			}
		}

		private void OnTaskFulfilled(Task task)
		{
			// dont unlock any task, where it should be fine.
			if (task is UnlockNewStationTask && chapterFailed)
			{
				// Clearing lastTask makes OnContractAccepted ignore later contracts.
				lastTask = null;
				RunNarration(new NarrationDefinition("unlock_station_failed").Immediately());
			}
		}

		private void OnNarrationStarted(Narration narration)
		{
			if (narration.Voiceover == "open_shop_end")
			{
				// When open_shop_end starts, the zoom changes by -500; when it stops,
				// OnNarrationStopped focuses the camera on the target station.
				Ctx.Deps.CameraController.BoardCamera.AdjustZoom(-500);
			}
		}

		private void OnNarrationStopped(Narration narration)
		{
			// add a task 
			if (narration.Voiceover == "unlock_station_intro")
			{
				if (!chapterFailed)
				{
					// If OnPlatformBought has already marked failure, no task is added and the
					// failure narration plays instead.
					lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(UnlockNewStationTask.Create(stationToUnlock, moneyToGet));
				}
				else
				{
					RunNarration(new NarrationDefinition("unlock_station_failed").Immediately());
				}
				return;
			}

			// position camera to defined site
			if (narration.Voiceover == "open_shop_end")
			{
				Ctx.Deps.CameraController.FocusToStation(stationToUnlock, true, true);
			}
		}

		#endregion

		#region Saving and Loading a Chapter

		public override SavedChapterState GetSavedState()
		{
			return new UnlockNewStationChapterState(this);
		}

		[Serializable]
		[MessagePackObject(true)]
		public class UnlockNewStationChapterState : TriggerBasedChapterState
		{
			#region Attributes

			private int moneyToGet;
			private SavedStationReference stationToUnlock;
			private int activeStationsAllowed;

			#endregion

			#region Constructors

			private UnlockNewStationChapterState()
			{
			} // for MessagePack Deserialization

			public UnlockNewStationChapterState(UnlockNewStationChapter item) : base(item)
			{
				moneyToGet = item.moneyToGet;
				// The station is stored as a SavedStationReference; Load turns it back into a
				// Station.
				stationToUnlock = new SavedStationReference(item.stationToUnlock);
				activeStationsAllowed = item.activeStationsAllowed;
				trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
			}

			#endregion

			public override Chapter Load()
			{
				// No timer is passed, so TimerTrigger gets null; LoadBase then restores the base
				// chapter state.
				var chapter = new UnlockNewStationChapter(stationToUnlock.Load(), moneyToGet, activeStationsAllowed);
				LoadBase(chapter);

				return chapter;
			}
		}

		#endregion
	}
}
