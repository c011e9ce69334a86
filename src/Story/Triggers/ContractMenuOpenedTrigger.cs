/*
 * Fires when the offered-contracts panel is shown, at most once, and only while the optional timer
 * allows it.
 */
using System;
using Game.Context;
using UnityEngine;

namespace Game.Story.Triggers
{
	public class ContractMenuOpenedTrigger : AbstractChapterTrigger<object>
	{
		[Serializable]
		public class ContractMenuOpenedTriggerState : SavedTriggerState
		{
			private ContractMenuOpenedTriggerState()
			{
			}

			public ContractMenuOpenedTriggerState(ContractMenuOpenedTrigger item) : base(item)
			{
			}

			public override AbstractChapterTrigger<object> Load()
			{
				ContractMenuOpenedTrigger item = new ContractMenuOpenedTrigger(null);
				LoadBase(item);
				return item;
			}
		}
		
		public ContractMenuOpenedTrigger(Timer timer) : base(timer)
		{
			Ctx.Deps.EventManager.OfferedContractsPanelShown += OnOfferedContractsPanelShown;
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.OfferedContractsPanelShown -= OnOfferedContractsPanelShown;
		}

		private void OnOfferedContractsPanelShown()
		{
			// The null-conditional comparison lets a missing timer count as ready: null == false
			// is false, so only a timer reporting false blocks the trigger.
			if (HasBeenTriggered() || Timer?.ShouldActivate == false)
				return;

			OnEventTriggered();
		}
	}
}
