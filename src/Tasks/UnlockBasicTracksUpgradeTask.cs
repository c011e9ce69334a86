/*
 * Builds the tutorial task for the track-speed research, which cannot be skipped. The player gains
 * 10 green and 1 red research points, selects and buys the upgrade, opens the build menu and
 * notices the track speed change item. The select subtask gets the research item for the speed at
 * index 1 of Connection.Speeds, while the click subtask uses the lookup without a speed argument.
 * The research handler is attached on activation or load as active and removed in OnDestroy. The
 * principal goal is signalled when TrackSpeed research completes or is already present. The nested
 * state class restores the task through LoadBase with its saved UUID.
 */
using System;
using Game.Building.Track;
using Game.Context;
using Game.Tasks.SubTasks;
using MessagePack;
using Utils;

namespace Game.Tasks
{
  public class UnlockBasicTracksUpgradeTask : Task
  {
    /// <summary>
    /// Overrides the chapter-based rule in Task, so this task is never skippable.
    /// </summary>
    public override bool SkipAble => false;

    public static UnlockBasicTracksUpgradeTask Create()
    {
      var task = new UnlockBasicTracksUpgradeTask();
      var unlockedResearch = ResearchController.Research.TrackSpeed;
      // Both point subtasks get an empty string where other tasks pass a named key.
      task.AddSubTask(new GainResearchGreenPointsSubtask(10, "", false, false, false, 0f));
      task.AddSubTask(new GainRedResearchPointsSubtask(1, "", false, false, false));
      task.AddSubTask(
        new SelectUpgradeSubtask(
          Ctx.Deps.ResearchController.GetResearchItem(unlockedResearch,
            Game.Railroad.Connection.Speeds[1]),
          "select_basic_tracks_upgrade", true, false, false));
      task.AddSubTask(
        new ClickUpgradeButtonSubtask(
          Ctx.Deps.ResearchController.GetResearchItem(unlockedResearch),
          "click_upgrade_button_basic_tracks_upgrade", false, false, true, 10f));
      task.AddSubTask(new OpenBuildMenuSubTask(
        "click_build_button_basic_tracks_upgrade", false, true, true, false, true));
      task.AddSubTask(new NoticeItemInConstructionMenuSubTask(
        Ctx.Deps.BuildingItemRepository.GetItem<TrackSpeedChangeItem>(),
        "notice_track_speed_change_item", true, false, true));
      // Index 0 is the green-points subtask.
      task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
      return task;
    }

    private UnlockBasicTracksUpgradeTask(string uuid = null)
      : base(uuid)
    {
      var localizedTemplate = new CachedLocalizedString((string)
          Ctx.Deps.LocalizationController.TutorialTableReference,
        "task_unlock_basic_tracks_update");
      SetDescription(localizedTemplate);
    }

    /// <summary>
    /// Subscribing at activation keeps inactive instances from reacting. The check catches
    /// TrackSpeed research done before activation or reload.
    /// </summary>
    protected override void AfterActivationOrLoadAsActive()
    {
      base.AfterActivationOrLoadAsActive();
      Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
      if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.TrackSpeed))
      {
        OnPrincipalGoalFulfilled();
      }
    }

    /// <summary>
    /// Any completed TrackSpeed research item triggers the goal, regardless of which speed it
    /// belongs to.
    /// </summary>
    private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
    {
      if (researchItem.Research == ResearchController.Research.TrackSpeed)
      {
        OnPrincipalGoalFulfilled();
      }
    }

    public override void OnDestroy()
    {
      base.OnDestroy();
      Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
    }

    public override SavedTaskState GetSavedState()
    {
      return new UnlockBasicTracksUpgradeTaskState(this);
    }

    [Serializable]
    public class UnlockBasicTracksUpgradeTaskState : SavedTaskState
    {
      private UnlockBasicTracksUpgradeTaskState()
      {
      }

      public UnlockBasicTracksUpgradeTaskState(Task item) : base(item)
      {
      }

      /// <summary>
      /// Rebuilds the task with the stored uuid before LoadBase fills in subtasks and flags.
      /// </summary>
      public override Task Load()
      {
        var task = new UnlockBasicTracksUpgradeTask(uuid);
        LoadBase(task);
        return task;
      }
    }
  }
}
