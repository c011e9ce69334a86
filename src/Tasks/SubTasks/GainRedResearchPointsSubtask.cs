/*
 * Asks the player to reach a target number of red research points, read from the wallet's
 * ResearchPointsSecondary counter on every evaluation. The target is fixed at construction, passed
 * to SetDescription for the text, and saved with the inherited narration state so Load can rebuild
 * the task.
 */
using System;
using Game.Board;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class GainRedResearchPointsSubtask : AbstractNarrationSubTask
    {
        /// <summary>
        /// Target amount; reaching it exactly counts, since the check is a strict less-than.
        /// </summary>
        private readonly int numOfPoints;

        protected override string LsKey => "subtask_gain_red_points";

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool SuspendedByPreceding => true;

        /// <param name="narrationKey">Null means key = VoiceOver key for DefaultNaration class(s) [start, repeat, end]</param>
        public GainRedResearchPointsSubtask(int numOfPoints, string narrationKey = null,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true) : 
            base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.numOfPoints = numOfPoints;
            SetDescription(numOfPoints);
            SetActionToDo();
        }

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            return Ctx.Deps.GameControllers.Wallet.ResearchPointsSecondary < numOfPoints ? 
                SubTaskStatus.ToDo : SubTaskStatus.Fulfilled;
        }

        [Serializable]
        public class GainRedResearchPointsSubtaskState : SavedAbstractNarrationSubTaskState
        {
            private int numOfPoints;

            private GainRedResearchPointsSubtaskState() { }

            public GainRedResearchPointsSubtaskState(GainRedResearchPointsSubtask item) : base(item)
            {
                numOfPoints = item.numOfPoints;
            }

            public override SubTask Load()
            {
                // Only the target and the narration key are passed, so the narration flags start
                // from the constructor defaults before LoadBase is called.
                GainRedResearchPointsSubtask loaded = new GainRedResearchPointsSubtask(numOfPoints, narrationKey);

                LoadBase(loaded);
                return loaded;
            }
        }

        public override SavedSubTaskState GetSavedState()
            => new GainRedResearchPointsSubtaskState(this);
    }
}
