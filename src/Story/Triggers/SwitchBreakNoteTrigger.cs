/*
 * Counts consecutive clicks on the same switch and fires, with no payload, when that count reaches
 * the configured number. Clicks on non-switch nodes and on switches in the Free state are ignored.
 * Clicking a different switch restarts the count. The save state stores the last switch as a name
 * reference, along with the target and the count.
 */
using System;
using Game.Railroad;
using UnityEngine.Events;
using static IEventManager;

namespace Game.Story.Triggers
{
	public class SwitchBreakNoteTrigger : AbstractChapterTrigger<Object>
	{
		/// <summary>
		/// The switch whose clicks are currently being counted; it stays null until the first
		/// counted click.
		/// </summary>
		private Switch lastSwitchClicked;
		private readonly int numOfClicksToTrigger;
		private int numOfClicks;

		public SwitchBreakNoteTrigger(int numOfClicksToTrigger) : base(null)
		{
			this.numOfClicksToTrigger = numOfClicksToTrigger;

			Game.Context.Ctx.Deps.EventManager.StartListening(Game.Context.Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
		}

		public override void Destroy()
		{
			Game.Context.Ctx.Deps.EventManager.StopListening(Game.Context.Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
        }

		private void OnNodeClicked(object[] args)
		{
			if (HasBeenTriggered())
				return;

			if (!(args[0] is Switch))
				return;

			Switch switchClicked = (Switch)args[0];

			if (switchClicked.AllocationState == Node.State.Free)
				return;

			// With a target of 3, clicks A, A, B, B, B give the counts 1, 2, then 1, 2, 3, and the
			// trigger fires on the third B.
			if (switchClicked != lastSwitchClicked)
				{
					lastSwitchClicked = switchClicked;
					numOfClicks = 0;
				}

			numOfClicks = numOfClicks + 1;

			// Equality is used, so firing happens exactly when the count reaches the target.
			if (numOfClicks == numOfClicksToTrigger)
			{
				OnEventTriggered();
			}
		}

		[System.Serializable]
		public new class SwitchBreakNoteTriggerState : SavedTriggerState
		{
			private SavedNodeReference lastSwitchClicked;
			private int numOfClicksToTrigger;
			private int numOfClicks;

			private SwitchBreakNoteTriggerState()
			{
			}

			public SwitchBreakNoteTriggerState(SwitchBreakNoteTrigger item) : base(item)
			{
				// A null switch stays unsaved, and the null-conditional in Load turns it back into
				// null.
				if (item.lastSwitchClicked != null)
					lastSwitchClicked = new SavedNodeNameReference(item.lastSwitchClicked);
				numOfClicksToTrigger = item.numOfClicksToTrigger;
				numOfClicks = item.numOfClicks;
			}

			public override AbstractChapterTrigger<object> Load()
			{
				// The target goes through the constructor because it is readonly. The switch and
				// the count are restored through the initializer, which the nested class may reach
				// because it can see private members.
				SwitchBreakNoteTrigger trigger = new SwitchBreakNoteTrigger(numOfClicksToTrigger)
				{
					lastSwitchClicked = (Switch)lastSwitchClicked?.GetNode(),
					numOfClicks = numOfClicks
				};
				LoadBase(trigger);
				return trigger;
			}
		}
	}
}
