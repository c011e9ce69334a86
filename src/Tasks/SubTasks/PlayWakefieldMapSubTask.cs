/*
 * A step that needs no player action and completes when the timetable has no trains left to
 * dispatch. It has start and end narration but tags nothing on the board or in the UI. The saved
 * state carries only what the base class stores, and Load builds a fresh instance before applying
 * LoadBase.
 */
using System;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class PlayWakefieldMapSubTask : SubTask
    {
        public override bool HasNarrationStart => true;
        public override bool HasNarrationEnd => true;
        /// <summary>
        /// False, so this step is only satisfied by watching the timetable empty out rather than by
        /// an input.
        /// </summary>
        public override bool RequiresAction => false;

        public override string NarrationKey => "timetable";
        protected override string LsKey => "subtask_play_wakefield_map";


        public PlayWakefieldMapSubTask()
        {
            SetDescription();
            SetActionToDo();
        }

        public override Game.Board.IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (Ctx.Deps.Timetable.TrainsToDispatchCount() != 0)
                return SubTaskStatus.ToDo;

            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState() => new PlayWakefieldMapSubTaskState(this);

        [Serializable]
        public class PlayWakefieldMapSubTaskState : SavedSubTaskState
        {
            private PlayWakefieldMapSubTaskState()
            {
            }

            public PlayWakefieldMapSubTaskState(PlayWakefieldMapSubTask item) : base(item)
            {
            }

            public override SubTask Load()
            {
                PlayWakefieldMapSubTask subTask = new PlayWakefieldMapSubTask();
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
