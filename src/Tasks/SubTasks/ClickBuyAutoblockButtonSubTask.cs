using System;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
  public class ClickBuyAutoblockButtonSubTask : SubTask
  {
    public override bool HasNarrationEnd => true;
    public override string NarrationKey => "buy_autoblock";
    protected override string LsKey => "subtask_buy_autoblock";
    public override bool SuspendedByPreceding => true;
    protected override bool DoneWhenPrincipalGoalFulfilled => true;

    /// <summary>
    /// Same fixed cell that the state check reads first, looked up again on every access.
    /// </summary>
    public override Board.IFocusable GameBoardAreaToTag => Context.Ctx.Deps.GameGrid.GetGridCell(29, 41)
      .GetBoardAutoBlock().TagTitlePanel;
    public override GameObject UiElementToTag => null;

    public ClickBuyAutoblockButtonSubTask()
    {
      SetDescription();
    }

    protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
    {
      return Context.Ctx.Deps.GameGrid.GetGridCell(29, 41).GetBoardAutoBlock().AutoBlock.Active == false 
             && Context.Ctx.Deps.GameGrid.GetGridCell(29, 40).GetBoardAutoBlock().AutoBlock.Active == false
               ? SubTaskStatus.ToDo
               : SubTaskStatus.Done;
    }

    public override SavedSubTaskState GetSavedState()
    {
      return new ClickBuyAutoblockButtonSubTaskState(this);
    }

    [Serializable]
    public class ClickBuyAutoblockButtonSubTaskState : SavedSubTaskState
    {
      /// <summary>
      /// Private parameterless constructor, so no other code can create a state without an item.
      /// </summary>
      private ClickBuyAutoblockButtonSubTaskState()
      {
      }

      public ClickBuyAutoblockButtonSubTaskState(ClickBuyAutoblockButtonSubTask item) : base(item)
      {
      }

      public override SubTask Load()
      {
        var subTask = new ClickBuyAutoblockButtonSubTask();

        LoadBase(subTask);

        return subTask;
      }
    }
  }
}
