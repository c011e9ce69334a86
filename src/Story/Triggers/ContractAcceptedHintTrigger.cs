/*
 * Fires when an accepted contract is not one-off and starts at a station with at least two tracks,
 * checked on each ContractAccepted event once the timer allows.
 */
using Game.Context;
using Game.Contract;

namespace Game.Story.Triggers
{
	public class ContractAcceptedHintTrigger : AbstractChapterTrigger<object>
	{
		[System.Serializable]
		public class ContractAcceptedHintTriggerState : SavedTriggerState
		{
			private ContractAcceptedHintTriggerState()
			{
			}

			public ContractAcceptedHintTriggerState(ContractAcceptedHintTrigger item) : base(item)
			{
			}

			public override AbstractChapterTrigger<object> Load()
			{
				ContractAcceptedHintTrigger item = new ContractAcceptedHintTrigger();
				LoadBase(item);
				return item;
			}
		}
		
		public ContractAcceptedHintTrigger(Timer timer = null) : base(timer)
		{
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.ContractAccepted, OnContractAccepted);
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.ContractAccepted, OnContractAccepted);
		}

		private void OnContractAccepted(object[] args)
		{
			if (!Timer.ShouldActivate)
				return;

			Contract.Contract contract = (Contract.Contract)args[0];

			// An origin station with fewer than two tracks, including zero, ends the check.
			if (contract.Origin.Station.Tracks.Count < 2)
				return;

			if (contract.ContractType == ContractType.OneOff)
				return;

			// Resetting the timer before firing means the next acceptance must again wait until
			// the timer allows it.
			ResetTimer();

			OnEventTriggered();
		}
	}
}
