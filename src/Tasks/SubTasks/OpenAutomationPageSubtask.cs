using System;
using Game.Board;
using Game.Context;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class OpenAutomationPageSubtask : AbstractNarrationSubTask
    {
        public override bool HasNarrationStart => hasNarrationStart;

        public override bool HasNarrationRepeat => hasNarrationRepeat;

        public override bool HasNarrationEnd => hasNarrationEnd;

        public override string NarrationKey => narrationKey;

        protected override string LsKey => "subtask_open_automation_page";

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        /// <summary>
        /// A fixed pause of 10 between repeat narrations, overriding the base value.
        /// </summary>
        protected override float TimeBetweenRepeatNarrations => 10f;
        public override bool SuspendedByPreceding => true;

        public override IFocusable GameBoardAreaToTag => null;

        /// <summary>
        /// Returns null while the research panel is inactive, so a hidden button is never tagged.
        /// </summary>
        public override UnityEngine.GameObject UiElementToTag =>
            !Ctx.Deps.GameButtons.ResearchPanel.gameObject.activeSelf ? null : Ctx.Deps.GameButtons.ResearchPanel.AutomationResearchButton.gameObject;

        public OpenAutomationPageSubtask(string narrationKey = null, bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true) : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            SetDescription();
            SetActionToDo();
        }
        
        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Each evaluation reads the page's current visibility.
            if (!Ctx.Deps.GameButtons.ResearchPanel.AutomationResearch.IsShown())
            {
                return SubTaskStatus.ToDo;
            }
            
            return SubTaskStatus.Fulfilled;
        }

        [Serializable]
        public class OpenAutomationPageSubtaskState : SavedAbstractNarrationSubTaskState
        {
            [CanBeNull]
            private string gameVersion;
            
            private OpenAutomationPageSubtaskState() { }

            public OpenAutomationPageSubtaskState(OpenAutomationPageSubtask item) : base(item)
            {
                gameVersion = Application.version;
            }

            private void HandleOldSubtaskCompatibility()
            {
                // A non-null gameVersion means the stored narration settings are kept as they are.
                if (gameVersion != null)
                {
                    return;
                }

                // With no stored version, the narration key and flags are replaced by fixed
                // values: start and repeat on, end off.
                narrationKey = "open_automation_page";
                hasNarrationStart = true;
                hasNarrationRepeat = true;
                hasNarrationEnd = false;
            }
            
            public override SubTask Load()
            {
                HandleOldSubtaskCompatibility();
                
                // The constructor gets no arguments; the narration settings adjusted above stay on
                // this state object when LoadBase is called.
                OpenAutomationPageSubtask loaded = new OpenAutomationPageSubtask();

                LoadBase(loaded);
                return loaded;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new OpenAutomationPageSubtaskState(this);
        }
    }
}
