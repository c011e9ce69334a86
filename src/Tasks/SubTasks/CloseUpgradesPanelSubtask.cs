using System;
using Game.Hud.Menu;

namespace Game.Tasks.SubTasks
{
  public class CloseUpgradesPanelSubtask : SubTask
  {
    public override bool DisplayTagWhenSuspended => false;
    public override bool HasNarrationRepeat => true;
    public override string NarrationKey => "close_upgrade_panel";
    protected override string LsKey => "subtask_close_upgrades_panel";
    public override bool SuspendedByPreceding => true;

    public CloseUpgradesPanelSubtask()
    {
      SetDescription();
    }

    public override Board.IFocusable GameBoardAreaToTag => null;

    /// <summary>
    /// The tag points at the button that toggles the panel, not at a control inside the panel.
    /// </summary>
    public override UnityEngine.GameObject UiElementToTag =>
      Context.Ctx.Deps.GameButtons.ResearchButton.gameObject;

    protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
    {
      // Visibility is read fresh on each evaluation.
      return Context.Ctx.Deps.GameButtons.ResearchPanel.IsShown()
        ? SubTaskStatus.ToDo
        : SubTaskStatus.Fulfilled;
    }

    public override SavedSubTaskState GetSavedState()
    {
      return new CloseUpgradesPanelSubtaskState(this);
    }


    [Serializable]
    public class CloseUpgradesPanelSubtaskState : SavedSubTaskState
    {
      private CloseUpgradesPanelSubtaskState()
      {
      }

      public CloseUpgradesPanelSubtaskState(CloseUpgradesPanelSubtask item) : base(item)
      {
      }

      public override SubTask Load()
      {
        var subTask = new CloseUpgradesPanelSubtask();

        LoadBase(subTask);

        return subTask;
      }
    }
  }
}
