/*
 * Tutorial sub-task completed by the first camera movement. It detects that movement either
 * through the event manager's camera-moved event or by polling whether the camera was panned this
 * frame. Once marked moved, it stays Done.
 */
using System;
using Game.Board;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class CameraMoveSubTask : SubTask
    {
        private bool cameraMoved;
        
        protected override string LsKey => "subtask_camera_move";
        public override string NarrationKey => "move";
        public override bool HasNarrationStart => true;
        public override bool HasNarrationRepeat => true;
            
        public CameraMoveSubTask() : base()
        {
            SetDescription();
            SetActionToDo();
            Ctx.Deps.EventManager.CameraMovedAction += CameraMoved;
        }

        public override IFocusable GameBoardAreaToTag => null;
        public override GameObject UiElementToTag => null;

        private void CameraMoved(float distance)
        {
            cameraMoved = true;
            // Unsubscribes on the first call, so the handler runs at most once per instance.
            Ctx.Deps.EventManager.CameraMovedAction -= CameraMoved;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Both sources set the same flag, and nothing in this class resets it.
            if (Ctx.Deps.CameraController.CameraPannedThisFrame)
            {
                cameraMoved = true;
            }
            return cameraMoved ? SubTaskStatus.Done : SubTaskStatus.ToDo;
        }
        
        [Serializable]
        public new class CameraMoveSubTaskState : SavedSubTaskState
        {
            private CameraMoveSubTaskState() : base() {}

            public CameraMoveSubTaskState(CameraMoveSubTask item) : base(item)
            {
            }
            public override SubTask Load()
            {
                // The moved flag is not part of the saved state, so a loaded instance starts with
                // it false and subscribes again.
                var loadedItem = new CameraMoveSubTask();
                LoadBase(loadedItem);
                return loadedItem;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new CameraMoveSubTaskState(this);
        }
    }
}
