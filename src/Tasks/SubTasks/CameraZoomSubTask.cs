/*
 * Tutorial sub-task completed by a camera zoom, but only a zoom that happens while this sub-task
 * is the first one still to do. It listens to the event manager's camera-zoomed event and
 * unsubscribes after the counted zoom or on destroy.
 */
using System;
using Game.Board;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class CameraZoomSubTask : SubTask
    {
        private bool cameraZoomed;
        
        protected override string LsKey => "subtask_camera_zoom";
        public override string NarrationKey => "zoom";
        public override bool HasNarrationStart => true;
        public override bool HasNarrationRepeat => true;
        public override bool HasNarrationEnd => true;
            
        public CameraZoomSubTask() : base()
        {
            SetDescription();
            SetActionToDo();
            Ctx.Deps.EventManager.CameraZoomedAction += CameraZoomed;
        }

        public override IFocusable GameBoardAreaToTag => null;
        public override GameObject UiElementToTag => null;

        private void CameraZoomed(float distance)
        {
            // Zooms made while an earlier sub-task is pending are ignored, and the handler stays
            // subscribed for later ones.
            if (FirstToDo)
            {
                cameraZoomed = true;
                Ctx.Deps.EventManager.CameraZoomedAction -= CameraZoomed;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Covers the case where no counted zoom ever happened; removing a handler that is no
            // longer subscribed does nothing for C# events.
            Ctx.Deps.EventManager.CameraZoomedAction -= CameraZoomed;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            return cameraZoomed ? SubTaskStatus.Done : SubTaskStatus.ToDo;
        }
        
        [Serializable]
        public new class CameraZoomSubTaskState : SavedSubTaskState
        {
            private CameraZoomSubTaskState() : base() {}

            public CameraZoomSubTaskState(CameraZoomSubTask item) : base(item)
            {
            }
            public override SubTask Load()
            {
                // The zoomed flag is not saved, so a loaded instance starts with it false.
                var loadedItem = new CameraZoomSubTask();
                LoadBase(loadedItem);
                return loadedItem;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new CameraZoomSubTaskState(this);
        }
    }
}
