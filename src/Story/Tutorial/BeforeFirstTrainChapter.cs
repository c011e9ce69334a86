/*
 * Bridges routing practice to the first live train. Activation frees every semaphore held by
 * manual routing, sets music intensity to 1 and plays "routing_practice_finished". When that
 * narration stops, the train arrival illustration starts and time resumes at normal speed. Coffee
 * and Contract are public entry points; Contract creates the first accepted contract and calls for
 * a spawn from the timetable before running "coffee2". Skipping the chapter creates the contract
 * only when no contracts exist yet.
 */
using System;
using Game.Contract;
using Game.Context;
using Game.Level;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks;
using UnityEngine;

namespace Game.Story.Tutorial
{
	/**
	 * After spawn controllers showcase, Jozic and player talks, some basic overview is shown before first trains appear
	 */
	public class BeforeFirstTrainChapter : NarrativeChapter
	{
		protected override void AfterActivationOrLoadAsActive()
		{
			Ctx.Deps.EventManager.NarrationStopped += NarrationStopped;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.NarrationStopped -= NarrationStopped;
		}

		public void Coffee()
		{
			Ctx.Deps.NarrationController.Play(new NarrationDefinition("coffee1"));
		}

		public void Contract()
		{
			GenerateContract();
			RunNarration(new NarrationDefinition("coffee2"));
		}

		private void NarrationStopped(Narration narration)
		{
			switch (narration.Voiceover)
			{
				case "routing_practice_finished":
					// start timer after the last practice train
					Ctx.Deps.IllustrationController.StartTrainArrivalIllustration();
					Ctx.Deps.GameControllers.TimeController.ResumeTime();
					Ctx.Deps.GameControllers.TimeController.TimeNormal();
					break;
			}
		}

		private void GenerateContract()
		{
			var initialTime = Ctx.Deps.GameControllers.TimeController.CurrentTime;
			// The train "Com101" is scheduled from the current game time, and its name matches the
			// contract number 101 passed below.
			var train = TrainLibray.DejviceBubnyDejvice("Com101", initialTime);
			Ctx.Deps.GameControllers.ContractController.CreateAcceptedContractFromSchedule(train, TrainType.COMMUTER,
				ReuseMode.ARRIVE_EXIT, 101,
				true, TimeSpan.FromHours(1), 1, null, 4000, 400, 100);
			Ctx.Deps.GameControllers.TrainSpawnController.SpawnFromTimetable();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			// Releases every semaphore allocation, so no route set earlier stays held when live
			// trains begin.
			foreach (Semaphore item in Ctx.Deps.NodeRepository.GetSemaphores())
			{
				Ctx.Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(item);
			}

			Ctx.Deps.MusicController.SetIntensityOverride(1f);

			Ctx.Deps.NarrationController.Play(new NarrationDefinition("routing_practice_finished", true));
		}

		public override void OnFinish()
		{
			base.OnFinish();

			Ctx.Deps.OverlayController.FadeOut(0.5f); // needed for switching chapters in development
		}

		public override void OnSkip()
		{
			base.OnSkip();

			// The count check keeps a second Com101 contract from being created if Contract()
			// already ran before the skip.
			if (Ctx.Deps.GameControllers.ContractController.Contracts.Count == 0)
				GenerateContract();
		}

		#region Saving/Loading

		public override SavedChapterState GetSavedState()
		{
			return new BeforeFirstTrainChapterState(this);
		}
		
		[Serializable]
		public class BeforeFirstTrainChapterState : SavedNarrativeChapterState
		{
			private BeforeFirstTrainChapterState() { }

			public BeforeFirstTrainChapterState(BeforeFirstTrainChapter item) : base(item)
			{
			}

			public override Chapter Load()
			{
				BeforeFirstTrainChapter item = new BeforeFirstTrainChapter();
				LoadBase(item);
				return item;
			}
		}

		#endregion
	}
}
