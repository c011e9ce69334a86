/*
 * Defines a task tied to a trail train, with one subtask that runs the train and a second that
 * offers the train's contract for acceptance or rejection. The task's own goal is met by the
 * contract-accepted or contract-rejected event for that contract. Listening starts only after the
 * task is activated or loaded as active, and OnDestroy stops it. The saved state holds just the
 * train, and the handler reads the contract from that train.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Tasks.SubTasks;
using Game.Train;
using TMPro;
using UnityEngine;
using Utils;
using static IEventManager;
using Object = UnityEngine.Object;

namespace Game.Tasks
{
    public class RunTrailTrainTask : Task
    {
        [Serializable]
        public class RunTrailTrainTaskState : SavedTaskState
        {
            private Train.Train.SavedTrainReference train;
            private RunTrailTrainTaskState() {}
            
            public RunTrailTrainTaskState(RunTrailTrainTask item) : base(item)
            {
                // Only the train is saved; its contract is reached through the restored train.
                train = new Train.Train.SavedTrainReference(item.trailTrain);
            }
            
            public override Task Load()
            {
                var task = new RunTrailTrainTask(train.Load(), uuid);
                LoadBase(task);
                return task;
            }
        }
        
        private readonly Train.Train trailTrain;

        private RunTrailTrainTask(Train.Train trailTrain, string uuid = null) : base(uuid)
        {
            var descriptionText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_run_trail_train_text");
            
            SetDescription(descriptionText);
            this.trailTrain = trailTrain;
        }

        public static RunTrailTrainTask Create(Train.Train trailTrain)
        {
            RunTrailTrainTask task = new RunTrailTrainTask(trailTrain);
            task.AddSubTask(new RunTrailTrainSubTask(trailTrain));
            // The contract is read from the train when the task is created and handed to the
            // subtask.
            task.AddSubTask(new AcceptOrDeclineTrailTrainContractSubTask(trailTrain.Contract));

            return task;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            // Both events share one handler, so accepting the contract and declining it have the
            // same effect on the goal.
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.ContractAccepted, OnAcceptOrDeclineContractSubtaskFinished);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.ContractRejected, OnAcceptOrDeclineContractSubtaskFinished);
        }

        private void OnAcceptOrDeclineContractSubtaskFinished(object[] args)
        {
            // Only a Contract other than the train's contract is ignored; an argument that is not
            // a Contract, including null, still fulfils the goal.
            if (args[0] is Contract.Contract contract && !contract.Equals(trailTrain.Contract))
            {
                return;
            }
            OnPrincipalGoalFulfilled();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Both handlers are removed here, even if the task never became active.
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.ContractAccepted, OnAcceptOrDeclineContractSubtaskFinished);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.ContractRejected, OnAcceptOrDeclineContractSubtaskFinished);
        }

        public override SavedTaskState GetSavedState()
        {
            return new RunTrailTrainTaskState(this);
        }
    }
}
