/*
 * Builds a tutorial task that takes the player through opening the contracts panel and then
 * accepting a given contract. Create adds the two subtasks in that order and puts the first one's
 * icon above. The private constructor only sets the localized description, so a task rebuilt from
 * a save gets everything else through LoadBase. While active, the task holds time speed at the
 * normal multiplier and listens for both contract events, and OnDestroy undoes both.
 */
using Game.Context;
using Game.Tasks.SubTasks;
using Utils;
using UnityEngine.Events;
using Game.Contract;

namespace Game.Tasks
{
    public class AcceptContractTask : Task
    {
        public static AcceptContractTask Create(Contract.Contract contract)
        {
            var task = new AcceptContractTask();
            task.AddSubTask(new OpenContractsPanelSubTask(contract));
            task.AddSubTask(new AcceptContractSubTask(contract));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private AcceptContractTask(string? uuid = null) : base(uuid)
        {
            var text = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_accept_contract_text");
            SetDescription(text);
        }

        /// <summary>
        /// This runs on first activation and also when a task that was already active is loaded.
        /// That way the time constraint and both listeners come back after a save is loaded.
        /// </summary>
        protected override void AfterActivationOrLoadAsActive()
        {
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = Game.Time.TimeController.TimeNormalMultiplier;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.ContractAccepted, OnAcceptContractSubtaskFinished);
            // A rejection is routed to the same handler, so either decision on the contract meets
            // the goal, not only acceptance.
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.ContractRejected, OnAcceptContractSubtaskFinished);
        }

        public override SavedTaskState GetSavedState()
        {
            return new AcceptContractTaskState(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Setting the constraint to null lifts the time speed limit that was set on
            // activation.
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.ContractAccepted, OnAcceptContractSubtaskFinished);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.ContractRejected, OnAcceptContractSubtaskFinished);
        }

        private void OnAcceptContractSubtaskFinished(object[] args)
        {
            OnPrincipalGoalFulfilled();
        }

        #region Serialization

        [System.Serializable]
        public class AcceptContractTaskState : SavedTaskState
        {
            private AcceptContractTaskState()
            {
            }

            public AcceptContractTaskState(Task item) : base(item)
            {
            }

            public override Task Load()
            {
                var task = new AcceptContractTask(uuid);
                LoadBase(task);
                return task;
            }
        }

        #endregion
    }
}
