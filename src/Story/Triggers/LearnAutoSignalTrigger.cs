/*
 * Fires on the first click on an automatic signal, passing a list holding that signal and a
 * neighbouring switch. The first-click flag is saved, so after a reload a trigger that has seen
 * that click cannot fire again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Object = UnityEngine.Object;

namespace Game.Story.Triggers
{
	public class LearnAutoSignalTrigger : AbstractChapterTrigger<List<Node>>
	{
		[Serializable]
		public class LearnAutoSignalTriggerState : SavedTriggerState
		{
			private bool isFirstSemaphore;

			private LearnAutoSignalTriggerState()
			{
			}
			
			public LearnAutoSignalTriggerState(LearnAutoSignalTrigger item) : base(item)
			{
				isFirstSemaphore = item.isFirstSemaphore;
			}
			
			public override AbstractChapterTrigger<List<Node>> Load()
			{
				LearnAutoSignalTrigger item = new LearnAutoSignalTrigger
				{
					isFirstSemaphore = isFirstSemaphore,
				};
				LoadBase(item);
				return item;
			}
		}
		
		private bool isFirstSemaphore = true;

		public LearnAutoSignalTrigger() : base(null)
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
			
			if (args[0] is not Semaphore)
				return;

			Semaphore node = (Semaphore)args[0];
			if (node.Type != Semaphore.SemaphoreType.Auto)
				return;
			

			// Only the first automatic signal clicked is used; the flag is cleared before the
			// lookup, so later clicks return here even if no switch was found.
			if(!isFirstSemaphore)
				return;
			isFirstSemaphore = false;

			Switch nextSwitch;
			// An east-facing signal searches the endpoints at its Front, any other direction those
			// at its Rear; with no switch there, the list holds null.
			if (node.GridDirection.IsEast)
			{
				nextSwitch = (Switch)node.Front.EndPoints.FirstOrDefault(point => point is Switch);
			}
			else
			{
				nextSwitch = (Switch)node.Rear.EndPoints.FirstOrDefault(point => point is Switch);
			}

			if (node.Type == Semaphore.SemaphoreType.Auto)
				OnEventTriggered(new List<Node>() {node, nextSwitch});
		}
	}
}
