using System.Linq;
using Game.Board;
using Game.Hud.Menu;
using Utils;
using UnityEngine;

namespace Game.Tasks.SubTasks {
    public class UnlockAutoAcceptTrainsUpgradeSubtask : SubTask {
        private ResearchPanelItem researchPanelItem;
        private readonly ResearchController.ResearchItem researchItem;
        public override bool HasNarrationRepeat => true;
        public override bool HasNarrationEnd => true;
        public override string NarrationKey => "unlock_auto_accept_trains_upgrade";
        protected override string LsKey => "subtask_unlock_auto_accept_trains_upgrade";
        protected override bool DoneWhenPrincipalGoalFulfilled => true;
        public override bool SuspendedByPreceding => true;
        public UnlockAutoAcceptTrainsUpgradeSubtask() {
            researchItem = Context.Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.AutomationAutoAccept);
            SetDescription();
        }

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => GetResearchPanelItem() == null ? null : GetResearchPanelItem().gameObject;

        /// <summary>
        /// Searches only while the automation research page is shown, scanning the scene for the
        /// item whose research id matches and keeping the first match. A null result is not cached,
        /// so the search repeats on later calls until the item is found.
        /// </summary>
        private ResearchPanelItem GetResearchPanelItem() {
            if(researchPanelItem != null) return researchPanelItem;
            if(!Context.Ctx.Deps.GameButtons.ResearchPanel.AutomationResearch.IsShown()) return null;
            researchPanelItem = Object.FindObjectsOfType<ResearchPanelItem>()
                .FirstOrDefault(researchPanel => researchPanel.Item.Id == researchItem.Id);
            return researchPanelItem;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo) {
            // A null research item counts as unfinished.
            if (researchItem?.IsFinished() ?? false) return SubTaskStatus.Done;
            if (GetResearchPanelItem() == null) return SubTaskStatus.ToDo;
            if (!GetResearchPanelItem().ResearchButton.IsSelected()) return SubTaskStatus.ToDo;
            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState() {
            return new UnlockAutoAcceptTrainsUpgradeSubtaskState(this);
        }

        [System.Serializable]
        public class UnlockAutoAcceptTrainsUpgradeSubtaskState : SavedSubTaskState {
            private UnlockAutoAcceptTrainsUpgradeSubtaskState() { }

            public UnlockAutoAcceptTrainsUpgradeSubtaskState(UnlockAutoAcceptTrainsUpgradeSubtask item) : base(item) { }

            public override SubTask Load() {
                var item = new UnlockAutoAcceptTrainsUpgradeSubtask();
                LoadBase(item);
                return item;
            }
        }
    }
}
