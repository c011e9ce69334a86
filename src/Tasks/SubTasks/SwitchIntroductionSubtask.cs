/*
 * Tutorial step that asks the player to set a specific switch. It is Done once any entry of that
 * switch's Connected list is also one of a specific semaphore's connections, with both nodes
 * looked up by name. All three narrations under "learn_switch" are enabled, and the highlight
 * points at the switch's board node.
 */
using System.Linq;
using Game.Board;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks {
    public class SwitchIntroductionSubtask : SubTask {
        public override bool HasNarrationStart => true;
        public override bool HasNarrationRepeat => true;
        public override bool HasNarrationEnd => true;
        public override string NarrationKey => "learn_switch";
        protected override string LsKey => "subtask_switch_introduction";
        public SwitchIntroductionSubtask() {
            SetDescription();
            SetActionToDo();
        }

        public override IFocusable GameBoardAreaToTag => Context.Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:33:32").GetBoardNode();

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo) {
            // Both casts throw InvalidCastException if the named nodes are not a Semaphore and a
            // Switch.
            var semaphore = (Semaphore) Context.Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:33");
            var switch1 = (Switch) Context.Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:33:32");

            // Every entry in the switch's Connected list is compared with every connection of the
            // semaphore. Done is final, so changing the switch afterwards does not reopen the
            // step.
            bool isTaskFulfilled = switch1.Connected.Any(swCon => semaphore.Connections.Any(sigCon => sigCon == swCon));

            return isTaskFulfilled ? SubTaskStatus.Done : SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState() {
            return new SwitchIntroductionSubtaskState(this);
        }

        [System.Serializable]
        public class SwitchIntroductionSubtaskState : SavedSubTaskState {
            private SwitchIntroductionSubtaskState() { }

            public SwitchIntroductionSubtaskState(SwitchIntroductionSubtask item) : base(item) { }

            public override SubTask Load() {
                SwitchIntroductionSubtask item = new SwitchIntroductionSubtask();
                LoadBase(item);
                return item;
            }
        }
    }
}
