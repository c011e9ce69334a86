using System;
using Game.Railroad;
using Game.Tasks.SubTasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
  public class ClickShopButtonSubTask : AbstractNarrationSubTask
  {
    private readonly Station station;

    protected override string LsKey => "subtask_open_shop";

    public override bool SuspendedByPreceding => true;

    protected override bool DoneWhenPrincipalGoalFulfilled => true;

    public override Board.IFocusable GameBoardAreaToTag => null;

    public override GameObject UiElementToTag => Context.Ctx.Deps.GameButtons.BuyButton.gameObject;

    public ClickShopButtonSubTask([CanBeNull] Station station,
      string narrationKey = null,
      bool hasNarrationStart = true,
      bool hasNarrationRepeat = true,
      bool hasNarrationEnd = true) : 
      base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, null, 5f)
    {
      this.station = station;
      SetDescription();
      SetActionToDo();
    }

    protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
    {
      // The result depends only on panel visibility; the station plays no part in it.
      return Context.Ctx.Deps.GameButtons.SecondaryButtonsPanel.IsShown() == false
               ? SubTaskStatus.ToDo
               : SubTaskStatus.Fulfilled;
    }

    public override SavedSubTaskState GetSavedState()
    {
      return new ClickShopButtonSubTaskState(this);
    }

    [Serializable]
    public class ClickShopButtonSubTaskState : SavedAbstractNarrationSubTaskState
    {
      private SavedStationReference station;

      private ClickShopButtonSubTaskState()
      {
      }

      public ClickShopButtonSubTaskState(ClickShopButtonSubTask item) : base(item)
      {
        // A null station leaves the saved reference null, and Load relies on that.
        if (item.station != null)
        {
          station = new SavedStationReference(item.station);
        }
      }

      public override SubTask Load()
      {
        // station?.Load() gives null when no reference was saved. The narration arguments take
        // their constructor defaults here, and LoadBase then applies the saved base state.
        var subTask = new ClickShopButtonSubTask(station?.Load());

        LoadBase(subTask);

        return subTask;
      }
    }
  }
}
