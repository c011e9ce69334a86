/*
 * Checks that the player has routed on their own between two signals and a switch, tagging the
 * switch on the board. The step is Done only when the switch is connected through one of the docks
 * signal's connections and the bubny signal is allocated; both are read live on each evaluation.
 * The saved state stores the three nodes as name references and casts them back to their types on
 * load.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class PracticeRoutingIndependentlySubtask : SubTask
    {
        /// <summary>
        /// Its allocation state is one half of the completion check.
        /// </summary>
        private readonly Semaphore bubnySignal;
        private readonly Semaphore docksSignal;
        private readonly Switch targetSwitch;

        public override bool HasNarrationStart => true;
        public override bool HasNarrationEnd => true;

        public override string NarrationKey => "practice_route_independent";
        protected override string LsKey => "subtask_Practice_Routing_Independently";

        public PracticeRoutingIndependentlySubtask(Semaphore bubnySignal, Semaphore docksSignal, Switch targetSwitch)
        {
            this.bubnySignal = bubnySignal;
            this.targetSwitch = targetSwitch;
            this.docksSignal = docksSignal;
            
            SetDescription();
            SetActionToDo();
        }

        public override Game.Board.IFocusable GameBoardAreaToTag => targetSwitch.GetBoardNode();

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!targetSwitch.Connected.Any(swCon => docksSignal.Connections.Any(sigCon => sigCon == swCon)) || bubnySignal.AllocationState != Node.State.Allocated)
                return SubTaskStatus.ToDo;

            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState() => new PracticeRoutingIndependentlySubtaskState(this);

        [Serializable]
        public class PracticeRoutingIndependentlySubtaskState : SavedSubTaskState
        {
            private SavedNodeReference bubnySignal;
            private SavedNodeReference targetSwitch;
            private SavedNodeReference docksSignal;

            private PracticeRoutingIndependentlySubtaskState()
            {
            }

            public PracticeRoutingIndependentlySubtaskState(PracticeRoutingIndependentlySubtask item) : base(item)
            {
                // Nodes are saved by name, so loading depends on nodes with the same names
                // existing in the loaded map.
                bubnySignal = new SavedNodeNameReference(item.bubnySignal);
                targetSwitch = new SavedNodeNameReference(item.targetSwitch);
                docksSignal = new SavedNodeNameReference(item.docksSignal);
            }
            
            public override SubTask Load()
            {
                // The casts throw InvalidCastException if a saved name resolves to a node of
                // another type.
                PracticeRoutingIndependentlySubtask subTask = new PracticeRoutingIndependentlySubtask((Semaphore) bubnySignal.GetNode(), (Semaphore) docksSignal.GetNode(), (Switch) targetSwitch.GetNode());
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
