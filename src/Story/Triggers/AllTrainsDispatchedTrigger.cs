/*
 * Fires when the whole timetable has played out. It rechecks on every TrainScheduleFinished event
 * and fires only when nothing is still scheduled or waiting to spawn.
 */
using System.Linq;
using Game.Context;

namespace Game.Story.Triggers
{
	public class AllTrainsDispatchedTrigger : AbstractChapterTrigger<object>
	{
		public AllTrainsDispatchedTrigger() : base(null)
		{
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, CheckAndTrigger);
		}

		private void CheckAndTrigger(object[] args)
		{
			var timetable = Ctx.Deps.GameControllers.Timetable;
			// wait for all waiting visits to spawn
			if (timetable.GetScheduledTrainsCount() > 0)
				return;
			
			// wait for all trains to spawn
			var spawnController = Ctx.Deps.GameControllers.TrainSpawnController;
			if (spawnController.WaitingTrains.Count > 0)
				return;

			// A train still counts as active until it has both finished its schedule and departed
			// its last visited stop.
			if (spawnController.TrainsOnBoard.Any(train => !train.FinishedSchedule || !train.LastVisited.Departed))
				return;
			
			OnEventTriggered();
		}

		public override void Destroy()
		{
			base.Destroy();
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished, CheckAndTrigger);
		}
	}
}
