/*
 * Counts declined offered contracts and fires once the count reaches the number given to the
 * constructor. ContractRejected events for contracts in any other status are ignored, and the
 * count is saved with the threshold so a reload resumes it.
 */
using Game.Context;
using Game.Contract;

namespace Game.Story.Triggers
{
	public class OfferedContractDeclinedTrigger : AbstractChapterTrigger<object>
	{
		[System.Serializable]
		public class OfferedContractDeclinedTriggerState : SavedTriggerState
		{
			private int numOfDeclinedContractsToTrigger;

			private int numOfDeclinedContracts;

			private OfferedContractDeclinedTriggerState()
			{
			}

			public OfferedContractDeclinedTriggerState(OfferedContractDeclinedTrigger item) : base(item)
			{
				numOfDeclinedContracts = item.numOfDeclinedContracts;
				numOfDeclinedContractsToTrigger = item.numOfDeclinedContractsToTrigger;
			}
			
			public override AbstractChapterTrigger<object> Load()
			{
				// The count is set after the constructor, which starts it at zero, and LoadBase
				// then restores the base state.
				OfferedContractDeclinedTrigger item = new OfferedContractDeclinedTrigger(numOfDeclinedContractsToTrigger)
				{
					numOfDeclinedContracts = numOfDeclinedContracts
				};
				LoadBase(item);
				return item;
			}
		}
		
		private int numOfDeclinedContracts;

		private readonly int numOfDeclinedContractsToTrigger;

		public OfferedContractDeclinedTrigger(int numOfDeclinedContractsToTrigger) : base(null)
		{
			this.numOfDeclinedContractsToTrigger = numOfDeclinedContractsToTrigger;
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.ContractRejected, OnContractRejected);
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.ContractRejected, OnContractRejected);
		}

		private void OnContractRejected(object[] args)
		{
			if (HasBeenTriggered())
				return;
			
			// Rejections of contracts that were not offered are not counted.
			if ((ContractStatus)args[1] != ContractStatus.OFFERED)
				return;

			numOfDeclinedContracts++;
			// A threshold of 0 or 1 fires on the first declined offer, since the count is already
			// 1 when compared.
			if (numOfDeclinedContracts >= numOfDeclinedContractsToTrigger)
				OnEventTriggered();
		}
	}
}
