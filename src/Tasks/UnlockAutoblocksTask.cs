/*
 * Builds a two-step tutorial task for the autoblock research: select the upgrade, then click its
 * upgrade button. Unlike the other unlock tasks, this one attaches its research-completed handler
 * in the constructor. The handler is therefore live from Create or Load onward, even while the
 * task is not yet active, and is detached in OnDestroy. Activation or loading as active also
 * checks whether the research is already done. Either path tells every subtask the principal goal
 * is fulfilled.
 */
using System;
using Game.Context;
using Game.Tasks.SubTasks;
using MessagePack;
using Utils;

namespace Game.Tasks
{
  public class UnlockAutoblocksTask : Task
  {
    public static UnlockAutoblocksTask Create()
    {
      var task = new UnlockAutoblocksTask();
      var unlockedResearch = ResearchController.Research.Autoblock;
      task.AddSubTask(
        new SelectUpgradeSubtask(
          Ctx.Deps.ResearchController.GetResearchItem(unlockedResearch),
          "select_autoblocks_upgrade", true, false, false));
      task.AddSubTask(
        new ClickUpgradeButtonSubtask(
          Ctx.Deps.ResearchController.GetResearchItem(unlockedResearch),
          "click_upgrade_button_autoblocks_upgrade",
          false, false, true, 10f));
      // Index 0 is the select-upgrade subtask.
      task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
      return task;
    }

    private UnlockAutoblocksTask(string uuid = null)
      : base(uuid)
    {
      var localizedTemplate = new CachedLocalizedString((string)
        Ctx.Deps.LocalizationController.TutorialTableReference, "task_unlock_autoblocks");
      SetDescription(localizedTemplate);
      // Runs for both Create and Load, so a task that is never destroyed keeps this handler
      // attached.
      Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
    }

    protected override void AfterActivationOrLoadAsActive()
    {
      base.AfterActivationOrLoadAsActive();
      // Covers research completed before activation or before a reload.
      if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.Autoblock))
      {
        OnPrincipalGoalFulfilled();
      }
    }

    private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
    {
      if (researchItem.Research.Equals(ResearchController.Research.Autoblock))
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
      return new UnlockAutoblocksTaskState(this);
    }

    [Serializable]
    public class UnlockAutoblocksTaskState : SavedTaskState
    {
      private UnlockAutoblocksTaskState()
      {
      }

      public UnlockAutoblocksTaskState(UnlockAutoblocksTask item)
        : base(item)
      {
      }

      /// <summary>
      /// Loading re-runs the constructor, so the restored task subscribes again as well.
      /// </summary>
      public override Task Load()
      {
        var task = new UnlockAutoblocksTask(uuid);
        LoadBase(task);
        return task;
      }
    }
  }
}
