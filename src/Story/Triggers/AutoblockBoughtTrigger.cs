/*
 * Fires on the first autoblock purchase reported by AutoblockBought; later purchases are ignored
 * because the handler returns once the trigger has fired, and no state is saved.
 */
using Game.Context;
using Game.Railroad;

namespace Game.Story.Triggers
{
	public class AutoblockBoughtTrigger : AbstractChapterTrigger<object>
	{
		public AutoblockBoughtTrigger() : base(null)
		{
			Ctx.Deps.EventManager.AutoblockBought += OnAutoblockBought;	
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.AutoblockBought -= OnAutoblockBought;	
		}

		private void OnAutoblockBought(AutoBlock autoBlock)
		{
			if (HasBeenTriggered())
				return;

			OnEventTriggered();
		}
	}
}
