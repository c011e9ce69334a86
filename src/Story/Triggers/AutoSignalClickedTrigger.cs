/*
 * Counts clicks on automatic signals and fires once the count reaches the configured number. Each
 * NodeClicked event is filtered by trigger state, timer and node, and the running count is saved
 * with the threshold so progress survives a reload.
 */
using Game.Context;
using Game.Railroad;

namespace Game.Story.Triggers
{
	public class AutoSignalClickedTrigger : AbstractChapterTrigger<object>
	{
		[System.Serializable]
		public class AutoSignalClickedTriggerState : SavedTriggerState
		{
			private int numOfClicksToTrigger;
			private int numOfSignalsClicks;

			private AutoSignalClickedTriggerState()
			{
			}

			public AutoSignalClickedTriggerState(AutoSignalClickedTrigger item) : base(item)
			{
				numOfClicksToTrigger = item.numOfClicksToTrigger;
				numOfSignalsClicks = item.numOfSignalsClicks;
			}
			
			public override AbstractChapterTrigger<object> Load()
			{
				// The saved count is assigned after construction, since the constructor leaves it
				// at zero.
				AutoSignalClickedTrigger item = new AutoSignalClickedTrigger(numOfClicksToTrigger, null)
				{
					numOfSignalsClicks = numOfSignalsClicks
				};
				LoadBase(item);
				return item;
			}
		}
		
		private int numOfSignalsClicks;

		private readonly int numOfClicksToTrigger;
		
		public AutoSignalClickedTrigger(int numOfClicksToTrigger, Timer timer) : base(timer)
		{
			this.numOfClicksToTrigger = numOfClicksToTrigger;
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

			if (!Timer.ShouldActivate)
				return;

			if (args[0] is not Semaphore)
				return;

			Semaphore node = (Semaphore)args[0];
			Node.State state = (Node.State)args[1];

			// Only clicks on automatic signals count, and a click reporting the Allocated state is
			// ignored; with a threshold of 2, two such clicks fire the trigger.
			if (node == null || node.Type != Semaphore.SemaphoreType.Auto || state == Node.State.Allocated)
				return;

			numOfSignalsClicks++;
			if (numOfSignalsClicks >= numOfClicksToTrigger)
			{
				OnEventTriggered();
			}
		}
	}
}
