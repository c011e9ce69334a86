using System;
using Game.Context;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
  public class EnableAutoAcceptTrainsOnStationSubtask : SubTask
  {
    public override bool HasNarrationStart => true;
    public override bool HasNarrationRepeat => true;
    public override bool HasNarrationEnd => true;
    public override string NarrationKey => "click_auto_accept_train_button";
    protected override string LsKey => "subtask_enable_auto_accept_train_on_station";
    public override bool DisplayTagWhenSuspended => false;
    public override bool SuspendedByPreceding => true;

    public EnableAutoAcceptTrainsOnStationSubtask()
    {
      SetDescription();
      SetActionToDo();
    }

    public override Board.IFocusable GameBoardAreaToTag => null;

    public override UnityEngine.GameObject UiElementToTag
    {
      get
      {
        var stationDetail = Ctx.Deps.GameControllers.DetailPanel.StationDetail;
        // Null while either object is inactive; activeSelf reads each object's own flag, not its
        // parents'.
        if (stationDetail.gameObject.activeSelf == false || stationDetail.AutoAcceptToggle.gameObject.activeSelf == false)
        {
          return null;
        }
        // Tags the toggle's first child rather than the toggle object itself.
        return stationDetail.AutoAcceptToggle.transform.GetChild(0).gameObject;
      }
    }

    protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
    {
      var stationDetail = Ctx.Deps.GameControllers.DetailPanel.StationDetail;
      // Reads isOn without checking whether the panel is active, so the toggle's last value counts
      // even while the panel is hidden.
      return stationDetail.AutoAcceptToggle.isOn == false ? SubTaskStatus.ToDo : SubTaskStatus.Fulfilled;
    }

    public override SavedSubTaskState GetSavedState()
    {
      return new EnableAutoAcceptTrainsOnStationSubtaskState(this);
    }

    [Serializable]
    public class EnableAutoAcceptTrainsOnStationSubtaskState : SavedSubTaskState
    {
      private EnableAutoAcceptTrainsOnStationSubtaskState()
      {
      }

      public EnableAutoAcceptTrainsOnStationSubtaskState(EnableAutoAcceptTrainsOnStationSubtask item) : base(item)
      {
      }

      public override SubTask Load()
      {
        var subTask = new EnableAutoAcceptTrainsOnStationSubtask();

        LoadBase(subTask);

        return subTask;
      }
    }
  }
}
