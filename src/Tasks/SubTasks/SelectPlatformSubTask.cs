using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;
using Object = System.Object;

namespace Game.Tasks.SubTasks
{
    public class SelectPlatformSubTask : AbstractNarrationSubTask
    {
        private readonly Station fromStation;
        private Track selectedPlatform;

        protected override string LsKey => "subtask_select_platform_woc";

        public SelectPlatformSubTask(Station fromStation, string narrationKey = null,
            bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true,
            bool suspendedByPreceding = false) : base(narrationKey, hasNarrationStart, hasNarrationRepeat,
            hasNarrationEnd)
        {
            SuspendedByPreceding = suspendedByPreceding;
            this.fromStation = fromStation;
            // Subscribing in the constructor means every instance, including one built by Load,
            // receives clicks until OnDestroy removes the handler.
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
            
            SetDescription();
            SetActionToDo();
        }

        /// <summary>
        /// Tags the board node of the first station track whose connection's first Semaphore
        /// endpoint has more than one connection; when no track matches, the null-conditional makes
        /// the tag null.
        /// </summary>
        public override IFocusable GameBoardAreaToTag => // focus on the entry platform with its outgoing paths
            fromStation.Tracks.Values
                .FirstOrDefault(track => // find the platform that is connected to a junction
                    track.Connection.EndPoints.OfType<Semaphore>().First().Connections.Count > 1)
                ?.GetBoardNode();

        public override GameObject UiElementToTag => null;
        public override bool SuspendedByPreceding { get; }
        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (anyPreviousToDo)
                selectedPlatform = null; // indicate an earlier sub task was not done
            
            if (selectedPlatform == null)
                return SubTaskStatus.ToDo;
            return SubTaskStatus.Fulfilled;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
        }

        /// <summary>
        /// args[0] is taken as the clicked node; clicks on anything other than one of fromStation's
        /// tracks leave the current selection unchanged.
        /// </summary>
        private void OnNodeClicked(Object[] args)
        {
            var node = args[0];
            if (node is Track track && fromStation.Tracks.Values
                    .FirstOrDefault(t => t.Equals(track)) != null)
            {
                selectedPlatform = track;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new SelectPlatformSubTaskState(this);
        }

        [Serializable]
        public class SelectPlatformSubTaskState : SavedAbstractNarrationSubTaskState
        {
            /// <summary>
            /// Filled from Application.version when saving, so a save written without this field
            /// loads it as null, which HandleOldSubtaskCompatibility reads as the older format.
            /// </summary>
            [CanBeNull] private string gameVersion;
            private readonly SavedStationReference fromStation;
            private SavedNodeReference selectedPlatform;
            private bool suspendedByPreceding;

            private SelectPlatformSubTaskState()
            { }

            public SelectPlatformSubTaskState(SelectPlatformSubTask item) : base(item)
            {
                gameVersion = Application.version;
                fromStation = new SavedStationReference(item.fromStation);
                suspendedByPreceding = item.SuspendedByPreceding;
                
                if (item.selectedPlatform != null)
                    selectedPlatform = new SavedNodeNameReference(item.selectedPlatform);
            }
            
            /// <summary>
            /// For saves with no version, all narration is switched off: empty key and all three
            /// flags false. This overwrites the restored narration fields before Load hands them to
            /// the constructor.
            /// </summary>
            private void HandleOldSubtaskCompatibility()
            {
                if (gameVersion != null)
                    return;

                narrationKey = "";
                hasNarrationStart = false;
                hasNarrationRepeat = false;
                hasNarrationEnd = false;
            }

            public override SubTask Load()
            {
                HandleOldSubtaskCompatibility();
                var item = new SelectPlatformSubTask(fromStation.Load(), narrationKey, hasNarrationStart, 
                    hasNarrationRepeat, hasNarrationEnd, suspendedByPreceding);
                
                if (selectedPlatform != null)
                    item.selectedPlatform = selectedPlatform.GetNode() as Track;
                
                LoadBase(item);
                return item;
            }
        }
    }
}
