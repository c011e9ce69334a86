/*
 * Fires when rejecting a contract tips a balanced coach yard out of balance. The ContractRejected
 * event carries the contract, its status and the origin and destination yard balances from before
 * the rejection, which the handler compares with the current balances.
 */
using System;
using Game.Context;
using Game.Contract;
using UnityEngine;

namespace Game.Story.Triggers
{
	public class CoachYardImbalancedWarningTrigger : AbstractChapterTrigger<object>
	{
		[Serializable]
		public class CoachYardImbalancedWarningTriggerState : SavedTriggerState
		{
			private CoachYardImbalancedWarningTriggerState()
			{
			}

			public CoachYardImbalancedWarningTriggerState(CoachYardImbalancedWarningTrigger item) : base(item)
			{
			}
			
			public override AbstractChapterTrigger<object> Load()
			{
				CoachYardImbalancedWarningTrigger item = new CoachYardImbalancedWarningTrigger();
				LoadBase(item);
				return item;
			}
		}
		
		public CoachYardImbalancedWarningTrigger(Timer timer = null) : base(timer)
		{
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.ContractRejected, OnContractRejected);
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.ContractRejected, OnContractRejected);
		}

		private void OnContractRejected(object[] args)
		{
			Contract.Contract contract = (Contract.Contract)args[0];
			ContractStatus status = (ContractStatus)args[1];
			// Declining a contract that was only offered is not considered.
			if (status == ContractStatus.OFFERED) 
				return;
			if (!Timer.ShouldActivate)
				return;
			
			Balance? preRejectionOriginBalance = args[2] as Balance?;
			Balance? preRejectionDestinationBalance = args[3] as Balance?;
			Balance? currentOriginBalance = contract.Prototype?.FirstScheduled.Station?.CoachYard?.Balance;
			Balance? currentDestinationBalance = contract.Prototype?.LastScheduled.Station?.CoachYard?.Balance;
			// Reuse contracts are judged by the origin yard and keep contracts by the destination
			// yard; for example a reuse contract whose origin was BALANCED and is now anything
			// else, or null, fires.
			if (contract.IsReuseType && preRejectionOriginBalance == Balance.BALANCED && currentOriginBalance != Balance.BALANCED || 
			    contract.IsKeepType && preRejectionDestinationBalance == Balance.BALANCED && currentDestinationBalance != Balance.BALANCED)
			{
				Timer.Reset();
				OnEventTriggered();
			}
			
		}
	}
}
