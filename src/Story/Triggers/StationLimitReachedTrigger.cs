/*
 * Fires once when StationLimitReached is raised; the event carries no data, and the handler
 * ignores it after the first firing.
 */
using Game.Context;
using UnityEngine.Events;

namespace Game.Story.Triggers
{
	public class StationLimitReachedTrigger : AbstractChapterTrigger<object>
	{
		public StationLimitReachedTrigger() : base(null)
		{
			Ctx.Deps.EventManager.StationLimitReached += OnStationLimitReached;
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.StationLimitReached -= OnStationLimitReached;
		}

		private void OnStationLimitReached()
		{
			if (HasBeenTriggered())
				return;

			OnEventTriggered();
		}
	}
}
