using System;
using Game.Board;
using Game.Context;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class OpenBuildMenuSubTask : AbstractNarrationSubTask
    {
        private readonly bool doneWhenPrincipalGoalFulfilled;
        /// <summary>
        /// Chooses Done over Fulfilled once the menu is open; Load restores it through an object
        /// initializer.
        /// </summary>
        private bool doneWhenOpenedOnce;
        public override bool DisplayTagWhenDone => false;

        public override string NarrationKey => narrationKey;

        protected override string LsKey => "subtask_open_build_menu";

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => Ctx.Deps.GameButtons.BuildButton.gameObject;

        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => doneWhenPrincipalGoalFulfilled;

        /// <param name="narrationKey">Null means key = VoiceOver key for DefaultNaration class(s) [start, repeat, end]</param>
        public OpenBuildMenuSubTask(string narrationKey = null, bool doneWhenPrincipalGoalFulfilled = true,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true,
            bool doneWhenOpenedOnce = false) : 
            base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.doneWhenOpenedOnce = doneWhenOpenedOnce;
            this.doneWhenPrincipalGoalFulfilled = doneWhenPrincipalGoalFulfilled;
            SetDescription();
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            return Ctx.Deps.GameGrid.CurrentTypeToBuild == Board.Build.GameGrid.TypeToBuild.Nothing || anyPreviousToDo ? SubTaskStatus.ToDo :
                doneWhenOpenedOnce ? SubTaskStatus.Done : SubTaskStatus.Fulfilled;
        }

        [Serializable]
        public class OpenBuildMenuSubTaskState : SavedAbstractNarrationSubTaskState
        {
            [CanBeNull]
            private string gameVersion;
            private bool doneWhenPrincipalGoalFulfilled;
            private bool doneWhenOpenedOnce;

            private OpenBuildMenuSubTaskState() { }

            public OpenBuildMenuSubTaskState(OpenBuildMenuSubTask item) : base(item)
            {
                doneWhenPrincipalGoalFulfilled = item.doneWhenPrincipalGoalFulfilled;
                gameVersion = Application.version;
                doneWhenOpenedOnce = item.doneWhenOpenedOnce;
            }

            private void HandleOldSubtaskCompatibility()
            {
                // States that stored a version keep their own settings.
                if (gameVersion != null)
                {
                    return;
                }

                // A state without a version gets the build_open key, all three narration flags on,
                // and doneWhenPrincipalGoalFulfilled turned off.
                narrationKey = "build_open";
                hasNarrationStart = true;
                hasNarrationRepeat = true;
                hasNarrationEnd = true;
                doneWhenPrincipalGoalFulfilled = false;
            }

            public override SubTask Load()
            {
                HandleOldSubtaskCompatibility();

                // Only the key and doneWhenPrincipalGoalFulfilled go through the constructor; the
                // narration flags use its defaults, and doneWhenOpenedOnce is set by the
                // initializer afterwards.
                OpenBuildMenuSubTask loaded = new OpenBuildMenuSubTask(narrationKey, doneWhenPrincipalGoalFulfilled)
                {
                    doneWhenOpenedOnce = doneWhenOpenedOnce
                };

                LoadBase(loaded);
                return loaded;
            }
        }

        public override SavedSubTaskState GetSavedState()
            => new OpenBuildMenuSubTaskState(this);
    }
}
