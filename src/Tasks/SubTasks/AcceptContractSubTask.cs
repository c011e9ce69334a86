/*
 * Sub-task that is done once a given contract reaches TRIAL status, erroneous if that contract is
 * rejected or purged, and otherwise still to do. While pending, it tags the accept button of the
 * matching entry in the new-contracts panel. Its saved state keeps only a contract reference,
 * which is resolved back through the contract controller on load.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.Hud.LeftPanel;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class AcceptContractSubTask : SubTask
    {
        private readonly Contract.Contract contract;

        public override bool HasNarrationStart => true;
        public override bool HasNarrationRepeat => true;
        public override IFocusable GameBoardAreaToTag => null;
        public override GameObject UiElementToTag
        {
            get
            {
                // Searches the panel's children on every read for the entry whose Item equals this
                // contract; if none is listed, no UI element is tagged.
                NewContractItem contractItem = Ctx.Deps.GameControllers.NewContractsPanel.Content.GetComponentsInChildren<NewContractItem>().FirstOrDefault(item => Equals(item.Item, contract));
                return contractItem is null ? null : contractItem.AcceptButton.gameObject;
            }
        }
        public override string NarrationKey => "contract_select";
        protected override string LsKey => "subtask_accept_contract";
        public override bool SuspendedByPreceding => true;

        public AcceptContractSubTask(Contract.Contract contract) : base()
        {
            this.contract = contract;
            SetDescription();
            SetActionToDo();
        }
        
        
        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            return contract.Status switch
            {
                ContractStatus.TRIAL   => SubTaskStatus.Done,
                ContractStatus.REJECTED or ContractStatus.PURGED   => SubTaskStatus.Erroneous,
                _              => SubTaskStatus.ToDo
            };
        }
        
        [Serializable]
        public new class AcceptContractSubTaskState : SavedSubTaskState
        {
            private Contract.Contract.SavedContractReference contract;

            private AcceptContractSubTaskState() : base() { }

            public AcceptContractSubTaskState(AcceptContractSubTask item) : base(item)
            {
                contract = new Contract.Contract.SavedContractReference(item.contract);
            }

            public override SubTask Load()
            {
                // The constructor rebuilds the description and action text, then LoadBase applies
                // the saved base state on top.
                var loadedItem = new AcceptContractSubTask(contract.Load(Ctx.Deps.GameControllers.ContractController));
                LoadBase(loadedItem);
                return loadedItem;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new AcceptContractSubTaskState(this);
        }
    }
}
