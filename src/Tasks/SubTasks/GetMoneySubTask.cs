/*
 * Asks the player to hold at least a given amount of money, compared on every evaluation with the
 * wallet's MoneyAmount. The amount is set once, fed to SetDescription, and round-tripped through
 * the nested saved state.
 */
using System;
using Game.Board;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class GetMoneySubTask : AbstractNarrationSubTask
    {
        private readonly int amountOfMoneyToHave;

        protected override string LsKey => "subtask_get_money";

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => null;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public GetMoneySubTask(int amountOfMoneyToHave, string narrationKey = null,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true) : 
            base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.amountOfMoneyToHave = amountOfMoneyToHave;
            SetDescription(amountOfMoneyToHave);
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            return Ctx.Deps.GameControllers.Wallet.MoneyAmount < amountOfMoneyToHave ? 
                SubTaskStatus.ToDo : SubTaskStatus.Fulfilled;
        }

        [Serializable]
        public class GetMoneySubTaskState : SavedAbstractNarrationSubTaskState
        {
            private int amountOfMoneyToHave;

            private GetMoneySubTaskState() { }

            public GetMoneySubTaskState(GetMoneySubTask item) : base(item)
            {
                amountOfMoneyToHave = item.amountOfMoneyToHave;
            }

            public override SubTask Load()
            {
                // Only the amount is passed, so narrationKey and the narration flags take the
                // constructor defaults before LoadBase runs.
                GetMoneySubTask loaded = new GetMoneySubTask(amountOfMoneyToHave);

                LoadBase(loaded);
                return loaded;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new GetMoneySubTaskState(this);
        }
    }
}
