/*
 * Fires when a click on an automatic signal shows at least the configured number of possible
 * destinations and none of them is Free, checked on each NodeClicked event while the timer allows.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Railroad;

namespace Game.Story.Triggers
{
	public class RoutingQueueTrigger : AbstractChapterTrigger<object>
	{
		[Serializable]
		public class RoutingQueueTriggerState : SavedTriggerState
		{
			private int numOfPossiblePathsToTrigger;

			private RoutingQueueTriggerState()
			{
			}
			
			public RoutingQueueTriggerState(RoutingQueueTrigger item) : base(item)
			{
				this.numOfPossiblePathsToTrigger = item.numOfPossiblePathsToTrigger;;
			}
			
			public override AbstractChapterTrigger<object> Load()
			{
				// LoadBase restores the timer from the base state.
				RoutingQueueTrigger item = new RoutingQueueTrigger(numOfPossiblePathsToTrigger);
				LoadBase(item);
				return item;
			}
		}
		
		private readonly int numOfPossiblePathsToTrigger;
		
		public RoutingQueueTrigger(int numOfPossiblePathsToTrigger, Timer timer = null) : base(timer)
		{
			this.numOfPossiblePathsToTrigger = numOfPossiblePathsToTrigger;
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
		}
		private void OnNodeClicked(object[] args)
		{
			if (HasBeenTriggered() || !Timer.ShouldActivate)
				return;
			
			if (args[0] is not Semaphore)
				return;

			Semaphore node = (Semaphore)args[0];

			if (node.Type != Semaphore.SemaphoreType.Auto)
				return;

			var possibleDestinations = Ctx.Deps.GameControllers.Interlocking.GetPossibleDestinations(node, false, true, false).ToList();

			// A signal with no destinations returns early, so a threshold of 0 never fires from
			// it.
			if (possibleDestinations.Count == 0)
				return;
			
			// numOfBlocked holds the count of Free destinations, so zero means every destination
			// is in another state.
			var numOfBlocked = possibleDestinations.Count(destination => destination.AllocationState == Node.State.Free);

			// For example, with a threshold of 2, three destinations with none Free fire, while
			// three with one Free do not.
			if (possibleDestinations.Count >= numOfPossiblePathsToTrigger && numOfBlocked == 0)
				OnEventTriggered();
		}
	}
}
