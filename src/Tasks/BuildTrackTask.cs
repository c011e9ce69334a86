/*
 * Builds an optional tutorial task for laying a track: open the build menu, select the track item
 * with speed index 0, click a start cell and an end cell, then close the menu. Creating or loading
 * the task releases the allocated manual semaphores and sets a routing constraint that returns
 * false for every input. Activation also holds time speed at normal. Any TrackBuilt event meets
 * the goal. OnDestroy clears the building, routing and time constraints and plays a narration.
 */
using System.Linq;
using Game.Board.Build;
using Game.Building.Track;
using Game.Context;
using Game.Narrations;
using Game.Tasks.SubTasks;
using Utils;
using UnityEngine.Events;

namespace Game.Tasks
{
    public class BuildTrackTask : Task
    {
        public override bool Additional => true;

        public static BuildTrackTask Create(GridCell buildStartCell, GridCell buildEndCell)
        {
            var task = new BuildTrackTask();
            var taskText = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_build_track");
            task.SetDescription(taskText);
            task.AddSubTask(new OpenBuildMenuSubTask("build_open"));
            task.AddSubTask(
                new SelectBuildingItemSubTask(
                    Ctx.Deps.BuildingItemRepository.GetItems<TrackItem>().First(trackItem => trackItem.TrackSpeedIdx == 0),
                    "select_track"));
            task.AddSubTask(new BuildClickSubTask(buildStartCell, "subtask_build_start", "build_track"));
            task.AddSubTask(new BuildClickSubTask(buildEndCell, "subtask_build_end", "finish_track"));
            task.AddSubTask(new CloseBuildMenuSubTask("build_close"));
            return task;
        }

        private BuildTrackTask(string? uuid = null) : base(uuid)
        {
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
            // Deallocation runs before the constraint is set, so semaphores allocated before the
            // task existed are released first.
            Ctx.Deps.GameControllers.ManualRoutingController.DeallocateAllocatedManualSemaphores(Ctx.Deps.NodeRepository
                .GetSemaphores());
            // The lambda ignores its argument and always returns false; it stays in place until
            // OnDestroy sets the constraint back to null.
            Ctx.Deps.GameControllers.ManualRoutingController.RoutingConstraint = _ => false;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = Game.Time.TimeController.TimeNormalMultiplier;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
            // This class never sets BuildingConstraint, but clearing it here removes any
            // constraint left on the grid once the task ends.
            Ctx.Deps.GameGrid.BuildingConstraint = null;
            Ctx.Deps.GameControllers.ManualRoutingController.RoutingConstraint = null;
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
            // The narration plays on every destroy, whatever ended the task.
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("stretch1", false));
        }

        private void OnTrackBuilt(object[] args)
        {
            OnPrincipalGoalFulfilled();
        }

        public override SavedTaskState GetSavedState()
        {
            return new BuildTrackTaskState(this);
        }

        #region Serialization

        [System.Serializable]
        public class BuildTrackTaskState : SavedTaskState
        {
            private BuildTrackTaskState()
            {
            }

            public BuildTrackTaskState(BuildTrackTask item) : base(item)
            {
            }

            public override Task Load()
            {
                var task = new BuildTrackTask(uuid);
                LoadBase(task);
                return task;
            }
        }

        #endregion
    }
}
