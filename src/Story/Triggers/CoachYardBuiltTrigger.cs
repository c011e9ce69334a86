/*
 * Fires on each CoachYardBuilt event, passing no data; the yard itself is not inspected.
 */
using Game.Context;
using Game.Railroad;

namespace Game.Story.Triggers
{
	public class CoachYardBuiltTrigger : AbstractChapterTrigger<object>
	{
		public CoachYardBuiltTrigger() : base(null)
		{
			Ctx.Deps.EventManager.CoachYardBuilt += CoachYardBuilt;
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.CoachYardBuilt -= CoachYardBuilt;
		}

		private void CoachYardBuilt(CoachYard coachYard)
		{
			OnEventTriggered();
		}
	}
}
