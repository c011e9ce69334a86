/*
 * Highlights the construction-menu button for one building item until the task's start narration
 * has played. The button is looked up once in the constructor. A NarrationStopped handler,
 * subscribed there and removed in OnDestroy, sets a flag when the voiceover equal to narrationKey
 * plus _start stops, and EvaluateState reports Fulfilled from then on. The saved state stores the
 * item's Id and the flag, and Load looks the item up in the building item repository to rebuild
 * the task.
 */
using System;
using Game.Building;
using Game.Context;
using Game.Narrations;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class NoticeItemInConstructionMenuSubTask : AbstractNarrationSubTask
    {
        private readonly IBuildingItem buildingItem;
        /// <summary>
        /// Fixed at construction, since the field is readonly.
        /// </summary>
        private readonly GameObject buttonToHighlight;
        private bool narrationFinished;

        protected override string LsKey => "subtask_notice_auto_signal";

        public override Game.Board.IFocusable GameBoardAreaToTag => null;

        public override UnityEngine.GameObject UiElementToTag => buttonToHighlight;

        public override bool SuspendedByPreceding => true;

        public NoticeItemInConstructionMenuSubTask(IBuildingItem buildingItem,
            string narrationKey = null, bool hasNarrationStart = true,
            bool hasNarrationRepeat = true, bool hasNarrationEnd = true) :
            base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.buildingItem = buildingItem;
            // The highlighted object is the button's first child's first child; if GetButtonFor
            // returns null, the null-conditional chain leaves the field null and nothing is
            // tagged.
            buttonToHighlight = Ctx.Deps.GameButtons.BuildButtons.GetButtonFor(buildingItem)?.transform.GetChild(0).GetChild(0).gameObject;
            SetDescription();
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            return narrationFinished ? SubTaskStatus.Fulfilled : SubTaskStatus.ToDo;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        private void OnNarrationStopped(Narration narration)
        {
            if (narration.Voiceover == narrationKey + "_start")
            {
                narrationFinished = true;
            }
        }

        [Serializable]
        public class NoticeItemInConstructionMenuSubTaskState : SavedAbstractNarrationSubTaskState
        {
            private string buildingItemId;
            private bool narrationFinished;

            private NoticeItemInConstructionMenuSubTaskState() { }

            public NoticeItemInConstructionMenuSubTaskState(NoticeItemInConstructionMenuSubTask item) : base(item)
            {
                narrationFinished = item.narrationFinished;
                // buildingItem must be non-null here, since its Id is read directly.
                buildingItemId = item.buildingItem.Id;
            }

            public override SubTask Load()
            {
                var buildingItem = Ctx.Deps.BuildingItemRepository.GetItem(buildingItemId);
                // The initializer restores the flag after the constructor has already subscribed
                // the handler.
                NoticeItemInConstructionMenuSubTask loaded = new NoticeItemInConstructionMenuSubTask(buildingItem)
                {
                    narrationFinished = narrationFinished
                };
                
                LoadBase(loaded);
                return loaded;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new NoticeItemInConstructionMenuSubTaskState(this);
        }
    }
}
