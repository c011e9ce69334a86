/*
 * Fires on the first platform purchase reported by PlatformBought, ignoring the bought track and
 * any later purchases.
 */
using Game.Context;
using Game.Railroad;

namespace Game.Story.Triggers
{
	public class OnPlatformBoughtTrigger : AbstractChapterTrigger<object>
	{
		public OnPlatformBoughtTrigger() : base(null)
		{
			Ctx.Deps.EventManager.PlatformBought += OnPlatformBought;
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.PlatformBought -= OnPlatformBought;
		}

		private void OnPlatformBought(Track track)
		{
			if (HasBeenTriggered())
				return;

			OnEventTriggered();
		}
	}
}
