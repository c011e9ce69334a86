using System;
using Game.Context;
using Game.Narrations;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class NoticeAutoAcceptTrainsCheckboxSubtask : SubTask
    {
        /// <summary>
        /// Set when the start narration's voiceover stops; apart from the handler, only Load
        /// assigns it.
        /// </summary>
        private bool noticeNarrationEndWasPlayed;

        public override bool HasNarrationStart => true;
        public override string NarrationKey => "notice_auto_accept_box";
        protected override string LsKey => "subtask_notice_auto_accept_box";
        public override bool DisplayTagWhenDone => false;
        public override bool SuspendedByPreceding => true;

        public NoticeAutoAcceptTrainsCheckboxSubtask()
        {
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            SetDescription();
        }

        public override Game.Board.IFocusable GameBoardAreaToTag => null;

        public override UnityEngine.GameObject UiElementToTag {
            get
            {
                // Returns null unless both the station detail panel and its auto-accept toggle are
                // active, so no tag is shown while either is hidden.
                if (!Ctx.Deps.GameControllers.DetailPanel.StationDetail.gameObject.activeSelf ||
                        !Ctx.Deps.GameControllers.DetailPanel.StationDetail.AutoAcceptToggle.gameObject.activeSelf)
                {
                    return null;
                }

                // The tag goes on the toggle's first child rather than on the toggle object
                // itself.
                return Ctx.Deps.GameControllers.DetailPanel.StationDetail.AutoAcceptToggle.transform.GetChild(0)
                    .gameObject;
            }
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
            // Removing the handler here keeps a destroyed task from still receiving narration
            // events.
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!noticeNarrationEndWasPlayed)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Done;
        }

        private void OnNarrationStopped(Narration narration)
        {
            // The voiceover matched is NarrationKey plus _start, so stopping any other narration
            // leaves the flag unchanged.
            if (narration.Voiceover.Equals("notice_auto_accept_box_start"))
            {
                noticeNarrationEndWasPlayed = true;
            }
        }
        
        [Serializable]
        public class NoticeAutoAcceptTrainsCheckboxSubtaskState : SavedSubTaskState
        {
            private readonly bool noticeNarrationEndWasPlayed;

            private NoticeAutoAcceptTrainsCheckboxSubtaskState() { }

            public NoticeAutoAcceptTrainsCheckboxSubtaskState(NoticeAutoAcceptTrainsCheckboxSubtask item) : base(item)
            {
                noticeNarrationEndWasPlayed = item.noticeNarrationEndWasPlayed;
            }
            
            public override SubTask Load()
            {
                NoticeAutoAcceptTrainsCheckboxSubtask loaded = new NoticeAutoAcceptTrainsCheckboxSubtask()
                {
                    noticeNarrationEndWasPlayed = noticeNarrationEndWasPlayed
                };

                LoadBase(loaded);
                return loaded;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new NoticeAutoAcceptTrainsCheckboxSubtaskState(this);
        }
    }
}
