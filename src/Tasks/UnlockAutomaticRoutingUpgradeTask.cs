/*
 * Builds the tutorial task for the automatic routing research, with seven subtasks in order: gain
 * 5 green points, open the upgrades panel and the automation page, select and buy the upgrade,
 * open the build menu, and notice the auto-signal item in the construction menu. The
 * research-completed handler is attached only on activation or load as active, and it is removed
 * in OnDestroy. Research already present at that moment also counts, so a reload after unlocking
 * still reaches the principal goal. Both the select and click subtasks receive the same research
 * item looked up from the controller. The nested state class rebuilds the task with its saved UUID
 * and delegates the rest to LoadBase.
 */
using System;
using Game.Building.Signal;
using Game.Context;
using Game.Tasks.SubTasks;
using MessagePack;
using Utils;

namespace Game.Tasks
{
  public class UnlockAutomaticRoutingUpgradeTask : Task
  {
    public static UnlockAutomaticRoutingUpgradeTask Create()
    {
      var task = new UnlockAutomaticRoutingUpgradeTask();
      var unlockedResearch = ResearchController.Research.AutomaticRouting;
      // The point target is fixed at 5 here instead of being passed to Create.
      task.AddSubTask(new GainResearchGreenPointsSubtask(5, "gain_green_points_automatic_routing",
        true, false, false, 0f));
      task.AddSubTask(new OpenUpgradesPanelSubtask("open_upgrade_panel_automatic_routing",
        true, true, false));
      task.AddSubTask(new OpenAutomationPageSubtask(
        "open_automation_page_automatic_routing", true, true, true));
      task.AddSubTask(new SelectUpgradeSubtask(
        Ctx.Deps.ResearchController.GetResearchItem(unlockedResearch),
        "select_automatic_routing_upgrade", true, true, false));
      task.AddSubTask(new ClickUpgradeButtonSubtask(
        Ctx.Deps.ResearchController.GetResearchItem(unlockedResearch),
        "click_upgrade_button_automatic_routing", true, true, true, 10f));
      task.AddSubTask(new OpenBuildMenuSubTask(
        "click_build_button_automatic_routing", false, true, true, false, true));
      // Looks up the AutoSignalItem entry from the building repository.
      task.AddSubTask(new NoticeItemInConstructionMenuSubTask(
        Ctx.Deps.BuildingItemRepository.GetItem<AutoSignalItem>(),
        "notice_auto_signal", true, false, false));
      // Index 0 is the green-points subtask and index 3 the select-upgrade subtask.
      task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
      task.SubTaskIconPosition(3, SubTask.TaskIconPlacement.Below);
      return task;
    }

    private UnlockAutomaticRoutingUpgradeTask(string uuid = null)
      : base(uuid)
    {
      var localizedTemplate = new CachedLocalizedString((string)
        Ctx.Deps.LocalizationController.TutorialTableReference,
        "task_unlock_automatic_routing_upgrade");
      SetDescription(localizedTemplate);
    }

    /// <summary>
    /// Subscribing at activation keeps inactive instances from reacting. The check handles research
    /// completed earlier.
    /// </summary>
    protected override void AfterActivationOrLoadAsActive()
    {
      base.AfterActivationOrLoadAsActive();
      Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
      if (Ctx.Deps.ResearchController.HasResearched(ResearchController
        .Research.AutomaticRouting))
      {
        OnPrincipalGoalFulfilled();
      }
    }

    public override SavedTaskState GetSavedState()
    {
      return new UnlockAutomaticRoutingUpgradeTaskState(this);
    }

    public override void OnDestroy()
    {
      base.OnDestroy();
      Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
    }

    /// <summary>
    /// Only the AutomaticRouting research counts.
    /// </summary>
    private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
    {
      if (researchItem.Research == ResearchController.Research.AutomaticRouting)
      {
        OnPrincipalGoalFulfilled();
      }
    }

    [Serializable]
    public class UnlockAutomaticRoutingUpgradeTaskState : SavedTaskState
    {
      private UnlockAutomaticRoutingUpgradeTaskState()
      {
      }

      public UnlockAutomaticRoutingUpgradeTaskState(UnlockAutomaticRoutingUpgradeTask item)
        : base(item)
      {
      }

      /// <summary>
      /// Constructs the task empty and lets LoadBase restore subtasks, flags and placements.
      /// </summary>
      public override Task Load()
      {
        var task = new UnlockAutomaticRoutingUpgradeTask(uuid);
        LoadBase(task);
        return task;
      }
    }
  }
}
