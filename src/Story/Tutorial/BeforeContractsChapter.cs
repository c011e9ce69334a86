/*
 * Sends the player to wait at "Dejvice" for the next commuter contract. Activation plays
 * "prepare_for_contract" and sets normal time. When that narration stops, a
 * PrepareForNewContractTask is added with a deadline worked out from the upcoming commuter
 * contract trains.
 */
using System;
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.Narrations;
using Game.Tasks;

namespace Game.Story.Tutorial
{
	/**
	 * After second or third contract, they notice that there are not many contracts for the next shift, so
	 * they wait in Dejvice train station for new contracts.
	 */
	public class BeforeContractsChapter : Chapter
	{
		public override bool ShouldActivate => true;

		protected override void AfterActivationOrLoadAsActive()
		{
			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
		}

		private void OnNarrationStopped(Narration narration)
		{
			switch (narration.Voiceover)
			{
				case "prepare_for_contract":
					Railroad.Station station = Ctx.Deps.StationRepository.GetStationByName("Dejvice");
					// A train counts only if its last scheduled visit starts at least 3 minutes
					// after the current time.
					var pauseNeeded = Ctx.Deps.GameControllers.TimeController.CurrentTime.Add(TimeSpan.FromMinutes(3));
					// Among commuter contracts with a qualifying current or next train, this picks
					// the earliest last-visit start. The current train's time is used whenever the
					// current train qualifies; otherwise the next train's time is used.
					var nextContract = Ctx.Deps.GameControllers.ContractController.Contracts.Where(c =>
							c.TrainType == TrainType.COMMUTER && ((c.CurrentTrain != null && c.CurrentTrain.LastScheduled.From >= pauseNeeded) ||
							                                      (c.NextTrain != null && c.NextTrain.LastScheduled.From >= pauseNeeded)))
						.OrderBy(c => c.CurrentTrain != null && c.CurrentTrain.LastScheduled.From >= pauseNeeded ? c.CurrentTrain.LastScheduled.From : c.NextTrain.LastScheduled.From)
						.FirstOrDefault();
					// With no qualifying contract, the deadline is now plus 2 minutes; otherwise
					// it is 1 minute before the chosen train's last scheduled visit. Example: at
					// 08:00 the threshold is 08:03. A current train with LastScheduled.From at
					// 08:10 qualifies, and if ScheduledVisits.Last().From is also 08:10, the task
					// waits until 08:09.
					TimeSpan waitForContractsTill = nextContract == null
						? Ctx.Deps.GameControllers.TimeController.CurrentTime.Add(TimeSpan.FromMinutes(2))
						: nextContract.CurrentTrain != null && nextContract.CurrentTrain.LastScheduled.From >= pauseNeeded
							? nextContract.CurrentTrain.ScheduledVisits.Last().From.Subtract(TimeSpan.FromMinutes(1))
							: nextContract.NextTrain.ScheduledVisits.Last().From.Subtract(TimeSpan.FromMinutes(1));
					lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(PrepareForNewContractTask.Create(station, waitForContractsTill));
					break;
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();
			
			Ctx.Deps.NarrationController.Play(new NarrationDefinition("prepare_for_contract", true));
			Ctx.Deps.GameControllers.TimeController.TimeNormal(); 
		}

		#region Saving/Loading

		public override SavedChapterState GetSavedState()
		{
			return new BeforeContractsChapterState(this);
		}
		
		[Serializable]
		public class BeforeContractsChapterState : SavedChapterState
		{
			private BeforeContractsChapterState() { }
			public BeforeContractsChapterState(BeforeContractsChapter item) : base(item)
			{
				
			}
			
			public override Chapter Load()
			{
				BeforeContractsChapter item = new BeforeContractsChapter();
				LoadBase(item);
				return item;
			}
		}

		#endregion
	}
}
