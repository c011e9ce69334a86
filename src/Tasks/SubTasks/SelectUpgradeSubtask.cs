/*
 * A tutorial sub task that is fulfilled while the research panel's button for one research item is
 * selected. That panel entry is both the UI element it highlights and the thing EvaluateState
 * checks. The entry is looked up from the research panel on first need and then cached. Unlike the
 * narration-based sub tasks, it keeps its own narration key and flags from the constructor. Saving
 * stores the research item only by Id, and loading finds the item again by that Id in the research
 * controller.
 */
using System;
using JetBrains.Annotations;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Hud.Menu;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class SelectUpgradeSubtask : SubTask
    {
        /// <summary>
        /// Cached by GetResearchPanelItem; while the panel returns null, the lookup is repeated on
        /// each call.
        /// </summary>
        private ResearchPanelItem researchPanelItem;

        private readonly ResearchController.ResearchItem researchItem;
        private readonly string narrationKey;
        private readonly bool hasNarrationStart;
        private readonly bool hasNarrationRepeat;
        private readonly bool hasNarrationEnd;

        public override bool HasNarrationStart => hasNarrationStart;
        public override bool HasNarrationRepeat => hasNarrationRepeat;
        public override bool HasNarrationEnd => hasNarrationEnd;
        public override string NarrationKey => narrationKey;
        protected override string LsKey => "subtask_select_upgrade";
        protected override float TimeBetweenRepeatNarrations => 10f;
        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        public override bool SuspendedByPreceding => true;
        public override IFocusable GameBoardAreaToTag => null;

        /// <summary>
        /// Unity's implicit bool conversion counts a missing or destroyed panel item as false, so
        /// no object is tagged until the entry exists.
        /// </summary>
        public override GameObject UiElementToTag =>
            GetResearchPanelItem() ? GetResearchPanelItem().gameObject : null;

        public SelectUpgradeSubtask(ResearchController.ResearchItem researchItem, string narrationKey,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true)
        {
            this.researchItem = researchItem;
            this.narrationKey = narrationKey;
            this.hasNarrationStart = hasNarrationStart;
            this.hasNarrationRepeat = hasNarrationRepeat;
            this.hasNarrationEnd = hasNarrationEnd;
            
            // The constructor reads researchItem.Title, so it needs a non-null research item.
            SetDescription(researchItem.Title);
        }

        private ResearchPanelItem GetResearchPanelItem()
        {
            // Unity's overloaded != also treats a destroyed component as null, so a destroyed
            // cached entry triggers a fresh lookup.
            if (researchPanelItem != null)
            {
                return researchPanelItem;
            }
            
            researchPanelItem = Ctx.Deps.GameButtons.ResearchPanel.GetResearchPanelItem(researchItem);
            return researchPanelItem;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (GetResearchPanelItem() == null)
            {
                return SubTaskStatus.ToDo;
            }

            if (GetResearchPanelItem().ResearchButton.IsSelected() == false)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState() => new SelectUpgradeSubtaskState(this);

        [Serializable]
        public class SelectUpgradeSubtaskState : SavedSubTaskState
        {
            private string researchId;
            private string narrationKey;
            private bool hasNarrationStart;
            private bool hasNarrationRepeat;
            private bool hasNarrationEnd;

            private SelectUpgradeSubtaskState()
            { }

            public SelectUpgradeSubtaskState(SelectUpgradeSubtask item) : base(item)
            {
                // Only the Id is stored; Load resolves it against
                // ResearchController.ResearchItems.
                researchId = item.researchItem.Id;
                narrationKey = item.narrationKey;
                hasNarrationStart = item.hasNarrationStart;
                hasNarrationRepeat = item.hasNarrationRepeat;
                hasNarrationEnd = item.hasNarrationEnd;
            }

            public override SubTask Load()
            {
                // FirstOrDefault yields null when no research item has the saved Id, and that
                // value goes straight to the constructor.
                var item = new SelectUpgradeSubtask(
                    Ctx.Deps.ResearchController.ResearchItems.FirstOrDefault(research => research.Id == researchId),
                    narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd);
                
                LoadBase(item);
                return item;
            }
        }
    }
}
