/*
 * Base for tutorial sub-tasks. Each subclass supplies EvaluateState, and a caller polls
 * GetOrEvaluateState, passing whether an earlier sub-task is still to do. The status it returns
 * also takes in the principal goal's success or failure and the suspension rule. The same poll
 * drives the sub-task's narrations: a start narration and timed repeats while it is the first
 * to-do item, and an end narration once it is done or fulfilled, with the others stopped as the
 * state moves. Done and Erroneous are final and are never re-evaluated. SavedSubTaskState captures
 * the shared fields for saving, and each subclass's nested state rebuilds the sub-task through
 * Load and LoadBase.
 */
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Narrations;
using Utils;
using UnityEngine;

namespace Game.Tasks.SubTasks {
    public abstract class SubTask {
        /// <summary>
        /// Narrations currently held by this sub-task. Each is null until played and is set back to
        /// null when stopped, which is what lets GetOrEvaluateState play it again later.
        /// </summary>
        protected Narration startNarration;
        protected Narration repeatNarration;
        protected Narration endNarration;
        /// <summary>
        /// Prefix of the localization keys: SetDescription reads "&lt;LsKey&gt;_desc" and
        /// SetActionToDo reads "&lt;LsKey&gt;_todo" from the tutorial table.
        /// </summary>
        protected abstract string LsKey { get; }
        public abstract IFocusable GameBoardAreaToTag { get; }
        public abstract GameObject UiElementToTag { get; }
        public enum TaskIconPlacement {
            Above,
            Below
        }
        public string Description { get; private set; }
        public string ActionToDo { get; private set; }
        /// <summary>
        /// Prefix for the keys built in the Get*Narration methods; when null, those methods return
        /// null.
        /// </summary>
        public virtual string NarrationKey => null;
        /// <summary>
        /// These three flags gate which narrations GetOrEvaluateState may play, and all are off by
        /// default.
        /// </summary>
        public virtual bool HasNarrationStart => false;
        public virtual bool HasNarrationRepeat => false;
        public virtual bool HasNarrationEnd => false;
        public SubTaskStatus Status { get => status;
            private set {
                // Calls TimeController.TimeNormal only on a step into Done or Erroneous from a
                // status that was neither Fulfilled nor already final, so a move from Fulfilled to
                // Done leaves the time controller alone. The null-conditional skips the call when
                // GameControllers is null.
                if (status != SubTaskStatus.Fulfilled && !IsFinal() &&  IsFinalState(value))
                    Context.Ctx.Deps.GameControllers?.TimeController.TimeNormal();
                
                status = value; 
            }}
        /// <summary>
        /// Starts as Suspended, the enum's first member, until the first evaluation or LoadBase
        /// sets it.
        /// </summary>
        private SubTaskStatus status  ;
        /// <summary>
        /// Behaviour switches that subclasses override; of these, only SuspendedByPreceding is used
        /// by GetOrEvaluateState.
        /// </summary>
        public virtual bool RequiresAction => true;
        public virtual bool SuspendedByPreceding => false;
        public virtual bool DisplayTagWhenSuspended => true;
        public virtual bool DisplayTagWhenDone => true;
        public TaskIconPlacement IconPlacement;
        public enum SubTaskStatus {
            Suspended, ToDo, Fulfilled, Done, Erroneous
        }
        public bool FirstToDo { get; private set; }

        /// <summary>
        /// Description is assigned inside the callback, after StringUtils.ReplaceHighlight
        /// processes the localized text; args are passed on to the localized string.
        /// </summary>
        protected void SetDescription(params object[] args) {
            var key = new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, $"{LsKey}_desc");
            key.FillLocalizedStringOnce(s => Description = StringUtils.ReplaceHighlight(s), args);
        }

        /// <summary>
        /// Same as SetDescription, but fills ActionToDo from the "_todo" key.
        /// </summary>
        protected void SetActionToDo(params object[] args) {
            var key = new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, $"{LsKey}_todo");
            key.FillLocalizedStringOnce(s => ActionToDo = StringUtils.ReplaceHighlight(s), args);
        }

        /// <summary>
        /// Unlike IsFinal, this includes Fulfilled and excludes Erroneous.
        /// </summary>
        public bool IsOk() => Status == SubTaskStatus.Done || Status == SubTaskStatus.Fulfilled;
        public bool IsFinal() => IsFinalState(Status);

        private static bool IsFinalState(SubTaskStatus status) => status == SubTaskStatus.Done || status == SubTaskStatus.Erroneous;

        /// <summary>
        /// Read on the next evaluation; it forces Done only in subclasses that return true from
        /// DoneWhenPrincipalGoalFulfilled.
        /// </summary>
        private bool principalGoalFulfilled;
        public void OnPrincipalGoalFulfilled() {
            principalGoalFulfilled = true;
        }

        /// <summary>
        /// Once set, the next evaluation marks the sub-task Erroneous, which then stays final.
        /// </summary>
        private bool principalGoalFailed;
        public void OnPrincipalGoalFailed() {
            principalGoalFailed = true;
        }

        protected virtual bool DoneWhenPrincipalGoalFulfilled => false;

        /// <summary>
        /// The subclass's EvaluateState result is overridden in priority order: principal goal
        /// failed, then principal goal fulfilled, then suspension behind an earlier to-do sub-task.
        /// </summary>
        public SubTaskStatus GetOrEvaluateState(bool anyPreviousToDo) {
            // Final states stick: EvaluateState is not called again and no narration logic runs.
            if (IsFinal())
                return Status;
            
            Status = EvaluateState(anyPreviousToDo);

            if (principalGoalFailed) {
                Status = SubTaskStatus.Erroneous;
            }
            else if (DoneWhenPrincipalGoalFulfilled && principalGoalFulfilled) {
                Status = SubTaskStatus.Done;
            }
            else if (!IsFinal() && SuspendedByPreceding && anyPreviousToDo) {
                Status = SubTaskStatus.Suspended;
            } 

            FirstToDo = !anyPreviousToDo && Status == SubTaskStatus.ToDo;
            // For Done, Fulfilled or Erroneous, start and repeat narrations are stopped and the
            // end narration is played once, except when Erroneous. endNarration staying non-null
            // prevents replaying it on later polls.
            if (IsFinal() || IsOk()) {
                StopNarrationsButEnd();
                if (status != SubTaskStatus.Erroneous && HasNarrationEnd && endNarration == null)
                    endNarration = Context.Ctx.Deps.NarrationController.Play(GetEndNarration());
            } else {
                StopEndNarration();
                if (FirstToDo && HasNarrationStart && startNarration == null)
                    startNarration = Context.Ctx.Deps.NarrationController.Play(GetStartNarration());
                
                // While the sub-task is not the first to-do item, the repeat timer keeps being
                // pushed forward, so repeats start only TimeBetweenRepeatNarrations after it
                // becomes first. For example, if the last push happens at 99.0 with the default 5,
                // the repeat becomes due after 104.0.
                if (!FirstToDo ) {
                    nextRepeatNarrationTime = UnityEngine.Time.realtimeSinceStartup + TimeBetweenRepeatNarrations;
                }
                if (FirstToDo && HasNarrationRepeat) {
                    // With the timer still at its initial 0, as when the sub-task is first to do
                    // on its very first evaluation, the repeat is due at once. After a repeat
                    // finishes, the next one is scheduled TimeBetweenRepeatNarrations later.
                    if (repeatNarration == null && nextRepeatNarrationTime < UnityEngine.Time.realtimeSinceStartup) {
                        repeatNarration = Context.Ctx.Deps.NarrationController.Play(GetRepeatNarration());
                    } else if (repeatNarration != null && repeatNarration.Finished) {
                        repeatNarration = null;
                        nextRepeatNarrationTime = UnityEngine.Time.realtimeSinceStartup + TimeBetweenRepeatNarrations;
                    }
                }
            }

            return Status;
        }

        private bool onceFulfilled;
        /// <summary>
        /// Measured with realtimeSinceStartup, so the repeat interval follows real seconds rather
        /// than game speed.
        /// </summary>
        private float nextRepeatNarrationTime;
        protected virtual float TimeBetweenRepeatNarrations { get; set; } = 5.0f;

        /// <summary>
        /// Stops the controller only if the end narration has not finished, then marks it finished
        /// and drops it so a later final state can play it afresh.
        /// </summary>
        private void StopEndNarration() {
            if (endNarration != null) {
                if (!endNarration.Finished) {
                    Context.Ctx.Deps.NarrationController.StopPlaying();
                }
                endNarration.Finished = true;
                endNarration = null;
            }
        }
        
        /// <summary>
        /// StopPlaying is called only when the controller reports that exact narration as playing.
        /// Each narration is marked finished before being released, and the end narration is left
        /// to keep playing after the sub-task completes.
        /// </summary>
        private void StopNarrationsButEnd() {
            if (repeatNarration != null) {
                if (Context.Ctx.Deps.NarrationController.IsPlaying(repeatNarration)) {
                    Context.Ctx.Deps.NarrationController.StopPlaying();
                }
                repeatNarration.Finished = true;
                repeatNarration = null;
            }
                
            if (startNarration != null) {
                if (Context.Ctx.Deps.NarrationController.IsPlaying(startNarration)) {
                    Context.Ctx.Deps.NarrationController.StopPlaying();
                }
                startNarration.Finished = true;
                startNarration = null;
            }
        }
    
        /// <summary>
        /// Stops all three narrations held by this sub-task.
        /// </summary>
        public virtual void OnDestroy() {
            StopNarrationsButEnd();
            StopEndNarration();
        }

        /// <summary>
        /// Raw status for this poll; GetOrEvaluateState may still override it.
        /// </summary>
        protected abstract SubTaskStatus EvaluateState(bool anyPreviousToDo);
        /// <summary>
        /// Each subclass returns its own nested SavedSubTaskState type, which needs an entry in the
        /// Union list below.
        /// </summary>
        public abstract SavedSubTaskState GetSavedState();

        protected virtual NarrationDefinition GetStartNarration() {
            if (NarrationKey == null)
                return null;
            return new NarrationDefinition($"{NarrationKey}_start", true);
        }
        
        /// <summary>
        /// The delay applies only when a start narration exists, which GetOrEvaluateState plays on
        /// the same poll where the repeat may first become due.
        /// </summary>
        protected virtual NarrationDefinition GetRepeatNarration() {
            if (NarrationKey == null)
                return null;
            var narration = new NarrationDefinition($"{NarrationKey}_repeat", false);
            if (HasNarrationStart)
                narration = narration.WithDelay(1.5f);
            return narration;
        }
        
        protected virtual NarrationDefinition GetEndNarration() {
            if (NarrationKey == null)
                return null;
            return new NarrationDefinition($"{NarrationKey}_end", true);
        }

        /// <summary>
        /// True only while the end narration is held, not finished and not dequeued.
        /// </summary>
        public bool IsNarrationEndPlaying() {
            return HasNarrationEnd && endNarration != null && !endNarration.Finished && !endNarration.Dequeued;
        }

        /// <summary>
        /// Union keys let MessagePack record which concrete state type was serialized. Each
        /// subclass state needs its own key, and existing keys must keep their number and type for
        /// earlier saves to load.
        /// </summary>
        [System.Serializable]
        [MessagePack.Union(0, typeof(AcceptContractSubTask.AcceptContractSubTaskState))]
        [MessagePack.Union(1, typeof(AcceptOrDeclineTrailTrainContractSubTask.AcceptOrRejectTrailTrainContractSubTaskState))]
        [MessagePack.Union(2, typeof(AcceptTrainToPlatformSubTask.AcceptTrainToPlatformSubTaskState))]
        [MessagePack.Union(3, typeof(BuildClickSubTask.BuildEndClickSubTaskState))]
        [MessagePack.Union(4, typeof(BuildNodeSubTask.BuildNodeSubTaskState))]
        [MessagePack.Union(5, typeof(CameraMoveSubTask.CameraMoveSubTaskState))]
        [MessagePack.Union(6, typeof(CameraZoomSubTask.CameraZoomSubTaskState))]
        [MessagePack.Union(7, typeof(CheckTimetableSubtask.CheckTimetableSubtaskState))]
        [MessagePack.Union(8, typeof(ClickBuyAutoblockButtonSubTask.ClickBuyAutoblockButtonSubTaskState))]
        [MessagePack.Union(9, typeof(ClickBuyPlatformButtonSubTask.ClickBuyPlatformButtonSubTaskState))]
        [MessagePack.Union(10, typeof(ClickShopButtonSubTask.ClickShopButtonSubTaskState))]
        [MessagePack.Union(11, typeof(ClickTrainCircleSubTask.ClickTrainCircleSubTaskState))]
        [MessagePack.Union(12, typeof(ClickUpgradeButtonSubtask.ClickUpgradeButtonSubtaskState))]
        [MessagePack.Union(13, typeof(CloseBuildMenuSubTask.CloseBuildMenuSubTaskState))]
        [MessagePack.Union(14, typeof(CloseUpgradesPanelSubtask.CloseUpgradesPanelSubtaskState))]
        [MessagePack.Union(15, typeof(ConnectStationsSubTask.ConnectStationsSubTaskState))]
        [MessagePack.Union(16, typeof(CreateRouteSubTask.SavedCreateRouteSubTask))]
        [MessagePack.Union(17, typeof(DispatchTrainOnTimeSubTask.DispatchTrainOnTimeSubTaskState))]
        [MessagePack.Union(18, typeof(EnableAutoAcceptTrainsOnStationSubtask.EnableAutoAcceptTrainsOnStationSubtaskState))]
        [MessagePack.Union(19, typeof(FindContractSubTask.FindContractSubTaskState))]
        [MessagePack.Union(20, typeof(FlipSignalSubTask.FlipSignalSubTaskState))]
        [MessagePack.Union(21, typeof(GainRedResearchPointsSubtask.GainRedResearchPointsSubtaskState))]
        [MessagePack.Union(22, typeof(GainResearchGreenPointsSubtask.GainResearchGreenPointsState))]
        [MessagePack.Union(23, typeof(GetMoneySubTask.GetMoneySubTaskState))]
        [MessagePack.Union(24, typeof(InspectScheduleSubTask.InspectScheduleSubTaskState))]
        [MessagePack.Union(25, typeof(LeftClickAutoSignalSubTask.LeftClickAutoSignalSubTaskState))]
        [MessagePack.Union(26, typeof(NoticeAutoAcceptTrainsCheckboxSubtask.NoticeAutoAcceptTrainsCheckboxSubtaskState))]
        [MessagePack.Union(27, typeof(NoticeItemInConstructionMenuSubTask.NoticeItemInConstructionMenuSubTaskState))]
        [MessagePack.Union(28, typeof(OpenAutomationPageSubtask.OpenAutomationPageSubtaskState))]
        [MessagePack.Union(29, typeof(OpenBuildMenuSubTask.OpenBuildMenuSubTaskState))]
        [MessagePack.Union(30, typeof(OpenContractsPanelSubTask.OpenContractsPanelSubTaskState))]
        [MessagePack.Union(31, typeof(OpenStationDetailSubTask.OpenStationDetailSubTaskState))]
        [MessagePack.Union(32, typeof(OpenStationPanelSubtask.OpenStationPanelSubtaskState))]
        [MessagePack.Union(33, typeof(OpenUpgradesPanelSubtask.OpenUpgradesPanelSubtaskState))]
        [MessagePack.Union(34, typeof(OpenWaitingTrainDetailSubTask.OpenWaitingTrainDetailSubTaskState))]
        [MessagePack.Union(35, typeof(PlayWakefieldMapSubTask.PlayWakefieldMapSubTaskState))]
        [MessagePack.Union(36, typeof(PracticeRoutingIndependentlySubtask.PracticeRoutingIndependentlySubtaskState))]
        [MessagePack.Union(37, typeof(ReverseTrainSubTask.ReverseTrainSubTaskState))]
        [MessagePack.Union(38, typeof(RouteUsingAutoSignalSubTask.RouteUsingAutoSignalSubTaskState))]
        [MessagePack.Union(39, typeof(RunTrailTrainSubTask.RunTrailTrainSubTaskState))]
        [MessagePack.Union(40, typeof(SelectBuildingItemSubTask.SelectBuildingItemSubTaskState))]
        [MessagePack.Union(41, typeof(SelectPlatformSubTask.SelectPlatformSubTaskState))]
        [MessagePack.Union(42, typeof(SelectUpgradeSubtask.SelectUpgradeSubtaskState))]
        [MessagePack.Union(43, typeof(SetSwitchSubTask.SetSwitchSubTaskState))]
        [MessagePack.Union(44, typeof(SignalChangeStateSubTask.SignalChangeStateSubTaskState))]
        [MessagePack.Union(45, typeof(SignalIntroductionSubtask.SignalIntroductionSubtaskState))]
        [MessagePack.Union(46, typeof(SwitchIntroductionSubtask.SwitchIntroductionSubtaskState))]
        [MessagePack.Union(47, typeof(UnlockAutoAcceptTrainsUpgradeSubtask.UnlockAutoAcceptTrainsUpgradeSubtaskState))]
        [MessagePack.Union(48, typeof(WaitForArrivalSubTask.WaitForArrivalSubTaskState))]
        [MessagePack.Union(49, typeof(WaitForDepartureSubTask.WaitForDepartureSubTaskState))]
        [MessagePack.Union(50, typeof(WaitForTimeSubTask.WaitForTimeSubTaskState))]
        [MessagePack.Union(51, typeof(OpenOnBoardTrainDetailSubTask.OpenOnBoardTrainDetailSubTaskState))]
        [MessagePack.Union(52, typeof(SelectBuildTrackSubTask.SelectBuildTrackSubTaskState))]
        public abstract class SavedSubTaskState {
            // The nested class reads SubTask's private flags directly, which C# allows for nested
            // types.
            protected readonly string description;
            protected readonly string actionToDo;
            protected readonly SubTaskStatus status;
            protected readonly bool onceFulfilled;
            protected readonly bool principalGoalFulfilled;

            public abstract SubTask Load();

            protected SavedSubTaskState() { }

            // Captures the status as it is, so a sub-task saved in Fulfilled reloads as Fulfilled
            // and is re-evaluated on the next poll.
            protected SavedSubTaskState(SubTask item) {
                description = item.Description;
                actionToDo = item.ActionToDo;
                status = item.Status;
                onceFulfilled = item.onceFulfilled;
                principalGoalFulfilled = item.principalGoalFulfilled;
            }

            // Status goes through the property setter. A fresh sub-task starts as Suspended, so
            // restoring Done or Erroneous calls TimeController.TimeNormal just as a live
            // transition would. Load implementations call this after the constructor, so the saved
            // texts are assigned after whatever the constructor set.
            protected void LoadBase(SubTask item) {
                item.Description = description;
                item.ActionToDo = actionToDo;
                item.Status = status;
                item.onceFulfilled = onceFulfilled;
                item.principalGoalFulfilled = principalGoalFulfilled;
            }
        }
    }
}
