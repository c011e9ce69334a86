/*
 * Sub-task for a contract the player must either accept or reject; both outcomes count as Done. It
 * turns Erroneous when the contract's prototype has been disposed while it still has a next
 * station visit. Saving stores a contract reference that is resolved again through the contract
 * controller on load.
 */
using System;
using Game.Board;
using Game.Contract;

namespace Game.Tasks.SubTasks
{
    public class AcceptOrDeclineTrailTrainContractSubTask : SubTask
    {
        private readonly Contract.Contract contract;
        public override bool SuspendedByPreceding => true;
        public override string NarrationKey => "accept_or_decline_contract";
        protected override string LsKey => "subtask_accept_or_decline_contract";
        public override IFocusable GameBoardAreaToTag => null;
        public override UnityEngine.GameObject UiElementToTag => null;

        public AcceptOrDeclineTrailTrainContractSubTask(Contract.Contract contract) : base()
        {
            this.contract = contract;
            SetDescription();
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // With no prototype, both null-conditional calls yield null, the ?? turns the first
            // into false, and the check is skipped.
            if ((contract.Prototype?.Disposed ?? false) && contract.Prototype?.NextStationVisit() != null) return SubTaskStatus.Erroneous;
            return contract.Status.Equals(ContractStatus.ACCEPTED) || contract.Status.Equals(ContractStatus.REJECTED) ? SubTaskStatus.Done : SubTaskStatus.ToDo;
        }

        [Serializable]
        public new class AcceptOrRejectTrailTrainContractSubTaskState : SavedSubTaskState
        {
            public Contract.Contract.SavedContractReference contract;
            
            private AcceptOrRejectTrailTrainContractSubTaskState() : base() { }
            
            public AcceptOrRejectTrailTrainContractSubTaskState(AcceptOrDeclineTrailTrainContractSubTask item) :
                base(item)
            {
                contract = new Contract.Contract.SavedContractReference(item.contract);
            }
            
            public override SubTask Load()
            {
                // LoadBase runs after construction, so the saved base state is applied last.
                var loadedItem = new AcceptOrDeclineTrailTrainContractSubTask(contract.Load(Context.Ctx.Deps.GameControllers.ContractController));
                LoadBase(loadedItem);
                return loadedItem;
            }
        }
        
        public override SavedSubTaskState GetSavedState()
        {
            return new AcceptOrRejectTrailTrainContractSubTaskState(this);
        }
    }
}
