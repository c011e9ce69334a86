/*
 * When the reject-contract confirmation opens for a mandatory contract, decides which warning to
 * show, passing true or false as the trigger payload.
 */
using System;
using Game.Context;
using Game.Contract;
using UnityEngine;

namespace Game.Story.Triggers
{
	public class ContractRejectWarningTrigger : AbstractChapterTrigger<bool>
	{
		[Serializable]
		public class ContractRejectWarningTriggerState : SavedTriggerState
		{
			private ContractRejectWarningTriggerState()
			{
			}

			public ContractRejectWarningTriggerState(ContractRejectWarningTrigger item) : base(item)
			{
			}
			
			public override AbstractChapterTrigger<bool> Load()
			{
				ContractRejectWarningTrigger item = new ContractRejectWarningTrigger();
				LoadBase(item);
				return item;
			}
		}
		
		public ContractRejectWarningTrigger(Timer timer = null) : base(timer)
		{
			Ctx.Deps.EventManager.RejectContractConfirmationShown += RejectContractConfirmationShown;
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.RejectContractConfirmationShown -= RejectContractConfirmationShown;
		}

		private void RejectContractConfirmationShown(Contract.Contract contract)
		{
			if (!Timer.ShouldActivate)
				return;
			
			if (contract.Status != ContractStatus.MANDATORY)
				return;
			
			// Reuse contracts look at the origin station's coach yard, all others at the
			// destination's.
			var coachYard = contract.IsReuseType ? contract.Origin.Station.CoachYard : contract.Destination.Station.CoachYard;

			// True means the yard is balanced and the train is not urban; the method returns so
			// the false case cannot also fire.
			if (coachYard?.Balance == Balance.BALANCED && contract.TrainType != TrainType.URBAN)
			{
				ResetTimer();
				OnEventTriggered(true);
				return;
			}

			// False is sent only for an active contract that is neither reuse nor keep; any other
			// case fires nothing.
			if (!contract.IsReuseType && !contract.IsKeepType && contract.IsActive)
			{
				ResetTimer();
				OnEventTriggered(false);
			}
		}
	}
}
