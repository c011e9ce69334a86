/*
 * Counts finished time cycles and, on reaching the configured number, fires with a verdict on the
 * last cycle: true if few enough trains starting in it ran late. The cycle count and threshold are
 * saved; the cycle window is recomputed on each event.
 */
using System;
using System.Linq;
using Game.Context;
using Object = UnityEngine.Object;

namespace Game.Story.Triggers
{
	public class CycleFinishedTrigger : AbstractChapterTrigger<bool>
	{
		[Serializable]
		public class CycleFinishedTriggerState : SavedTriggerState
		{
			private int numOfFinishedCyclesToTrigger;
			private int numOfFinishedCycles;

			private CycleFinishedTriggerState()
			{
			}
			
			public CycleFinishedTriggerState(CycleFinishedTrigger item) : base(item)
			{
				numOfFinishedCyclesToTrigger = item.numOfFinishedCyclesToTrigger;
				numOfFinishedCycles = item.numOfFinishedCycles;
			}
			
			public override AbstractChapterTrigger<bool> Load()
			{
				CycleFinishedTrigger item = new CycleFinishedTrigger(numOfFinishedCyclesToTrigger)
				{
					numOfFinishedCycles = numOfFinishedCycles
				};
				LoadBase(item);
				return item;
			}
		}

		private TimeSpan finishedCycleStartTime;
		private TimeSpan finishedCycleEndTime;
		private readonly int numOfFinishedCyclesToTrigger;
		private int numOfFinishedCycles;
		
		public CycleFinishedTrigger(int numOfFinishedCyclesToTrigger = 1) : base(null)
		{
			this.numOfFinishedCyclesToTrigger = numOfFinishedCyclesToTrigger;
			Ctx.Deps.EventManager.TimeCycleFinished += OnTimeCycleFinished;
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.TimeCycleFinished -= OnTimeCycleFinished;
		}

		private void OnTimeCycleFinished()
		{
			if (HasBeenTriggered())
				return;

			if (Timer?.ShouldActivate == false)
				return;

			numOfFinishedCycles++;
			finishedCycleEndTime = Ctx.Deps.GameControllers.TimeController.CurrentCycleStart;
			// The finished cycle is taken as the hour ending at the current cycle's start; for
			// example a start of 09:00 gives the window from 08:00 up to 09:00.
			finishedCycleStartTime = finishedCycleEndTime.Subtract(TimeSpan.FromHours(1));
			
			// Trains count when not all their visits were on time and their first scheduled visit
			// starts inside the window; four or fewer gives true.
			if (numOfFinishedCycles >= numOfFinishedCyclesToTrigger)
				OnEventTriggered(Ctx.Deps.TrainRepository.Trains.Count(train => 
				                 	!train.AllVisitsOnTime &&
				                 	train.FirstScheduled?.From >= finishedCycleStartTime &&
				                 	train.FirstScheduled?.From < finishedCycleEndTime) <= 4);
		}
	}
}
