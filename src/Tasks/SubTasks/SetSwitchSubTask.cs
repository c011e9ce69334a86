using System;
using System.Linq;
using Game.Board;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class SetSwitchSubTask : AbstractNarrationSubTask
    {
        private readonly Switch swic;
        private readonly Connection connection1;
        private readonly Connection connection2;

        protected override string LsKey => "subtask_set_switch";

        public SetSwitchSubTask(Switch swic, Connection connection1, Connection connection2, string narrationKey = null,
            bool hasNarrationStart = false, bool hasNarrationRepeat = false, bool hasNarrationEnd = false) : base(
            narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            SetDescription();
            SetActionToDo();

            this.swic = swic;
            this.connection1 = connection1;
            this.connection2 = connection2;
        }

        public override IFocusable GameBoardAreaToTag => swic.GetBoardNode();

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Both connections must be present and their order does not matter. For example, with
            // a train on the switch and only connection1 linked, connected is false and the result
            // is Erroneous.
            var connected = swic.Connected.Contains(connection1) && swic.Connected.Contains(connection2);
            // no train on the switch yet: link established or still to do
            if (swic.Trains.Count == 0)
            {
                if (!connected)
                {
                    return SubTaskStatus.ToDo;
                }

                return SubTaskStatus.Fulfilled;
            }

            // train arrived without proper link => error
            if (!connected)
            {
                return SubTaskStatus.Erroneous;
            }

            // train passed properly => done
            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState() => new SetSwitchSubTaskState(this);

        [Serializable]
        public class SetSwitchSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private SavedNodeReference swic;
            private SavedNodeReference connection1;
            private SavedNodeReference connection2;

            private SetSwitchSubTaskState()
            { }

            public SetSwitchSubTaskState(SetSwitchSubTask item) : base(item)
            {
                swic = new SavedNodeNameReference(item.swic);
                connection1 = new SavedNodeNameReference(item.connection1);
                connection2 = new SavedNodeNameReference(item.connection2);
            }

            public override SubTask Load()
            {
                // Only the three nodes are passed, so the narration arguments take the constructor
                // defaults: null key and all flags false.
                var item = new SetSwitchSubTask(
                    (Switch) swic.GetNode(),
                    (Connection) connection1.GetNode(),
                    (Connection) connection2.GetNode()
                );
                LoadBase(item);
                return item;
            }
        }
    }
}
