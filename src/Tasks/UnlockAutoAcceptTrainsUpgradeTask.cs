/*
 * Builds the tutorial task that leads the player to the automatic train-accepting upgrade: gain
 * green research points, open the upgrades panel and automation page, unlock the upgrade, click
 * the upgrade button, then close the panel. The research-completed handler is attached only once
 * the task is activated or loaded as active, and it is detached in OnDestroy. When the research
 * already exists at that moment, or completes later, every subtask is told the principal goal is
 * fulfilled. The nested state class restores the task with its saved UUID through LoadBase.
 */
using System;
using Game.Context;
using Game.Tasks.SubTasks;
using MessagePack;
using Utils;

namespace Game.Tasks
{
  public class UnlockAutoAcceptTrainsUpgradeTask : Task
  {
    /// <summary>
    /// numOfPoints sets only the green-point target of the first subtask.
    /// </summary>
    public static UnlockAutoAcceptTrainsUpgradeTask Create(int numOfPoints)
    {
      var task = new UnlockAutoAcceptTrainsUpgradeTask();
      task.AddSubTask(new GainResearchGreenPointsSubtask(numOfPoints, "gain_green_points",
        true, false, false, 0f));
      task.AddSubTask(new OpenUpgradesPanelSubtask("open_upgrades_panel", true, true, true));
      task.AddSubTask(new OpenAutomationPageSubtask("open_automation_page", true, true, false));
      task.AddSubTask(new UnlockAutoAcceptTrainsUpgradeSubtask());
      task.AddSubTask(new ClickUpgradeButtonSubtask(
        Ctx.Deps.ResearchController.GetResearchItem(
          ResearchController.Research.AutomationAutoAccept),
        "click_upgrade_button", false, true, true, 10f));
      task.AddSubTask(new CloseUpgradesPanelSubtask());
      // Index 3 is the UnlockAutoAcceptTrainsUpgradeSubtask, the fourth subtask added above.
      task.SubTaskIconPosition(3, SubTask.TaskIconPlacement.Below);
      return task;
    }

    /// <summary>
    /// Private, so instances come only from Create or from the saved state's Load; a null uuid
    /// makes the base create a new GUID.
    /// </summary>
    private UnlockAutoAcceptTrainsUpgradeTask(string uuid = null)
      : base(uuid)
    {
      var localizedTemplate = new CachedLocalizedString((string)
        Ctx.Deps.LocalizationController.TutorialTableReference, "task_unlock_auto_accept_trains_upgrade");
      SetDescription(localizedTemplate);
    }

    /// <summary>
    /// Subscribing here rather than in the constructor means an inactive task does not react to
    /// research. The immediate check covers research finished before activation or before a reload.
    /// </summary>
    protected override void AfterActivationOrLoadAsActive()
    {
      base.AfterActivationOrLoadAsActive();
      Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
      if (Ctx.Deps.ResearchController
        .HasResearched(ResearchController.Research.AutomationAutoAccept))
      {
        OnPrincipalGoalFulfilled();
      }
    }

    public override void OnDestroy()
    {
      base.OnDestroy();
      Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
    }

    /// <summary>
    /// Ignores completions of any other research item.
    /// </summary>
    private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
    {
      if (researchItem.Research == ResearchController.Research.AutomationAutoAccept)
      {
        OnPrincipalGoalFulfilled();
      }
    }

    public override SavedTaskState GetSavedState()
    {
      return new UnlockAutoAcceptTrainsUpgradeTaskState(this);
    }

    [Serializable]
    public class UnlockAutoAcceptTrainsUpgradeTaskState : SavedTaskState
    {
      private UnlockAutoAcceptTrainsUpgradeTaskState()
      {
      }

      public UnlockAutoAcceptTrainsUpgradeTaskState(Task item) : base(item)
      {
      }

      /// <summary>
      /// Constructs the task without subtasks, which LoadBase then restores from the save.
      /// </summary>
      public override Task Load()
      {
        var task = new UnlockAutoAcceptTrainsUpgradeTask(uuid);
        LoadBase(task);
        return task;
      }
    }
  }
}
