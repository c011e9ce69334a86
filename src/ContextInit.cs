/*
 * Hands this controller's dependencies to the shared context on Awake.
 */
using Game.Controller;

namespace Game
{
	public class ContextInit : AbstractController
	{
		protected override void Awake()
		{
			base.Awake();
			Context.Ctx.ContextChanged(Deps);
		}
	}
}
