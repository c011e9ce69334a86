/*
 * Fires the first time a sink entry is clicked, reacting to NodeClicked and ignoring clicks on
 * every other node type; it keeps no saved state.
 */
using System;
using Game.Context;
using Game.Railroad;
using Object = UnityEngine.Object;

namespace Game.Story.Triggers
{
	public class SinkNoteTrigger : AbstractChapterTrigger<object>
	{
		public SinkNoteTrigger() : base(null)
		{
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
		}

		private void OnNodeClicked(object[] args)
		{
			if (HasBeenTriggered())
				return;
			
			if (args[0] is not SinkEntry)
				return;

			OnEventTriggered();
		}
	}
}
