using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Contract;
using UnityEngine;
using UnityEngine.Serialization;

namespace Game.Tasks.SubTasks
{
    public class OpenContractsPanelSubTask : SubTask
    {
        /// <summary>
        /// May be null, and then only the panel visibility decides the status.
        /// </summary>
        private readonly Contract.Contract contract;

        public override bool HasNarrationStart => true;
        public override bool HasNarrationRepeat => true;
        public override bool HasNarrationEnd => true;

        public override string NarrationKey => "contracts_open";
        protected override string LsKey => "subtask_open_contracts_panel";
        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => Ctx.Deps.GameButtons.ContractsButton.gameObject;

        public OpenContractsPanelSubTask(Contract.Contract contract)
        {
            this.contract = contract;
            
            SetDescription();
            SetActionToDo();
        }


        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // This check comes first, so once the contract is active the step is Done even with
            // the panel closed.
            if (contract != null && Ctx.Deps.GameControllers.ContractController.ActiveContracts.Contains(contract)) return SubTaskStatus.Done;
            if (!Ctx.Deps.GameButtons.ContractsPanel.IsShown()) return SubTaskStatus.ToDo;
            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState() => new OpenContractsPanelSubTaskState(this);

        [Serializable]
        public class OpenContractsPanelSubTaskState : SavedSubTaskState
        {
            private readonly Contract.Contract.SavedContractReference contract;

            private OpenContractsPanelSubTaskState()
            {
            }

            public OpenContractsPanelSubTaskState(OpenContractsPanelSubTask item) : base(item)
            {
                contract = new Contract.Contract.SavedContractReference(item.contract);
            }

            public override SubTask Load()
            {
                // The null-conditional lets a state with no stored reference load as a subtask
                // whose contract is null.
                OpenContractsPanelSubTask subTask = new OpenContractsPanelSubTask(contract?.Load(Ctx.Deps.GameControllers.ContractController));
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
