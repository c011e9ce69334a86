using System;
using System.Linq;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class RouteUsingAutoSignalSubTask : AbstractNarrationSubTask
    {
        private readonly Semaphore autoSignal;
        /// <summary>
        /// Set only by OnPathCreated and not saved, so a loaded subtask starts with it false until
        /// another path is created.
        /// </summary>
        private bool trackWasSelected;

        protected override string LsKey => "subtask_route_using_auto_signal";
        
        /// <summary>
        /// Picks the last free node among the currently possible destinations, or tags nothing when
        /// none is free.
        /// </summary>
        public override Game.Board.IFocusable GameBoardAreaToTag => Ctx.Deps.GameControllers.RoutingController.GetPossibleDestinations()
            .LastOrDefault(node => node.AllocationState == Node.State.Free)?.GetBoardNode();

        public override GameObject UiElementToTag => null;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public RouteUsingAutoSignalSubTask(Semaphore autoSignal, string narrationKey = null,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true) : base(narrationKey, hasNarrationStart,
            hasNarrationRepeat, hasNarrationEnd)
        {
            this.autoSignal = autoSignal;
            SetDescription();
            SetActionToDo();

            // The listener is tied to this object's lifetime; OnDestroy must run to remove it.
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!trackWasSelected)
                return SubTaskStatus.ToDo;

            return SubTaskStatus.Done;
        }

        private void OnPathCreated(object[] args)
        {
            Path path = args[0] as Path;

            // Overwritten on every created path, so a later path from another origin turns it back
            // to false. A null or non-Path first argument also gives false unless autoSignal is
            // null.
            trackWasSelected = path?.Origin == autoSignal;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Called after base.OnDestroy so the base cleanup runs first.
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.PathCreated, OnPathCreated);
        }

        public override SavedSubTaskState GetSavedState() => new RouteUsingAutoSignalSubTaskState(this);

        [Serializable]
        public class RouteUsingAutoSignalSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private SavedNodeReference autoSignal;

            private RouteUsingAutoSignalSubTaskState()
            {
            }

            public RouteUsingAutoSignalSubTaskState(RouteUsingAutoSignalSubTask item) : base(item)
            {
                // A null signal is saved as a null reference.
                if (item.autoSignal != null)
                {
                    autoSignal = new SavedNodeNameReference(item.autoSignal);
                }
            }
            
            public override SubTask Load()
            {
                // Both a null reference and a node that is not a Semaphore load as a null signal.
                RouteUsingAutoSignalSubTask subTask = new RouteUsingAutoSignalSubTask(autoSignal?.GetNode() as Semaphore);
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
