using System;
using Game.Context;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class OpenUpgradesPanelSubtask : AbstractNarrationSubTask
    {
        protected override string LsKey => "subtask_open_upgrades_panel";

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool SuspendedByPreceding => true;
        public override bool DisplayTagWhenDone => false;

        protected override float TimeBetweenRepeatNarrations => 10;

        public OpenUpgradesPanelSubtask(string narrationKey = null, bool hasNarrationStart = true,
            bool hasNarrationRepeat = true, bool hasNarrationEnd = true) : base(narrationKey, hasNarrationStart,
            hasNarrationRepeat, hasNarrationEnd)
        {
            SetDescription();
            SetActionToDo();
        }

        public override Game.Board.IFocusable GameBoardAreaToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!Ctx.Deps.GameButtons.ResearchPanel.IsShown()) return SubTaskStatus.ToDo;
            return SubTaskStatus.Fulfilled;
        }

        public override GameObject UiElementToTag => Ctx.Deps.GameButtons.ResearchButton.gameObject;


        public override SavedSubTaskState GetSavedState() => new OpenUpgradesPanelSubtaskState(this);

        [Serializable]
        public class OpenUpgradesPanelSubtaskState : SavedAbstractNarrationSubTaskState
        {
            /// <summary>
            /// Null only in a state that was not filled by the public constructor, which is what
            /// triggers the compatibility defaults.
            /// </summary>
            [CanBeNull] private string gameVersion;

            private OpenUpgradesPanelSubtaskState()
            {
            }

            public OpenUpgradesPanelSubtaskState(OpenUpgradesPanelSubtask item) : base(item)
            {
                // Any non-null value marks the state as already carrying its own narration
                // settings.
                gameVersion = Application.version;
            }

            private void HandleOldSubtaskCompatibility()
            {
                // States with a recorded version are left untouched.
                if (gameVersion != null) return;
                narrationKey = "open_upgrades_panel";
                hasNarrationStart = true;
                hasNarrationRepeat = true;
                hasNarrationEnd = true;
            }

            public override SubTask Load()
            {
                // Must run before LoadBase so the narration fields hold their defaults when they
                // are applied to the new subtask.
                HandleOldSubtaskCompatibility();
                OpenUpgradesPanelSubtask subTask = new OpenUpgradesPanelSubtask();
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
