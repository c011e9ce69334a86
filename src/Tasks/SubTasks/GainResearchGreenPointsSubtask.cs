/*
 * Asks the player to reach a target number of green research points, compared on each evaluation
 * against the wallet's ResearchPointsPrimary counter. Besides the usual narration flags, the
 * constructor takes a pause between repeat narrations and forwards it to the base, with null in
 * the argument slot before it. The saved state keeps the target together with the inherited
 * narration data.
 */
using System;
using Game.Board;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class GainResearchGreenPointsSubtask : AbstractNarrationSubTask
    {
        /// <summary>
        /// Target amount, carried through the nested saved state.
        /// </summary>
        private readonly int numOfPoints;

        protected override string LsKey => "subtask_gain_green_points";

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool SuspendedByPreceding => true;

        /// <param name="narrationKey">Null means key = VoiceOver key for DefaultNaration class(s) [start, repeat, end]</param>
        public GainResearchGreenPointsSubtask(int numOfPoints, string narrationKey = null,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true, float timeBetweenRepeatNarrations = 0f) : 
            base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, null, timeBetweenRepeatNarrations)
        {
            this.numOfPoints = numOfPoints;
            SetDescription(numOfPoints);
            SetActionToDo();
        }

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            return Ctx.Deps.GameControllers.Wallet.ResearchPointsPrimary < numOfPoints ?
                SubTaskStatus.ToDo : SubTaskStatus.Fulfilled;
        }

        [Serializable]
        public class GainResearchGreenPointsState : SavedAbstractNarrationSubTaskState
        {
            private int numOfPoints;

            private GainResearchGreenPointsState() { }

            public GainResearchGreenPointsState(GainResearchGreenPointsSubtask item) : base(item)
            {
                numOfPoints = item.numOfPoints;
            }

            public override SubTask Load()
            {
                // A state whose key is null or empty gets the fixed key gain_green_points, so the
                // rebuilt task always receives a non-empty key.
                if (string.IsNullOrEmpty(narrationKey))
                {
                    narrationKey = "gain_green_points";
                }
                GainResearchGreenPointsSubtask loaded = new GainResearchGreenPointsSubtask(numOfPoints, narrationKey);

                LoadBase(loaded);
                return loaded;
            }
        }

        public override SavedSubTaskState GetSavedState()
            => new GainResearchGreenPointsState(this);
    }
}
