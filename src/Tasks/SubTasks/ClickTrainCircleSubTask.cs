using System;
using System.Linq;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
  public class ClickTrainCircleSubTask : AbstractNarrationSubTask
  {
    private readonly Station fromStation;

    protected override string LsKey => "subtask_select_train_circle_woc";
    public override bool SuspendedByPreceding => true;

    /// <summary>
    /// Null when no accept-train button is active.
    /// </summary>
    public override Board.IFocusable GameBoardAreaToTag => fromStation.StationSign.AcceptButtons.AcceptTrainButtons.FirstOrDefault(button => button.gameObject.activeSelf);
    public override GameObject UiElementToTag => null;

    protected override bool DoneWhenPrincipalGoalFulfilled => true;

    public ClickTrainCircleSubTask(Station fromStation,
      string narrationKey = null,
      bool hasNarrationStart = true,
      bool hasNarrationRepeat = true,
      bool hasNarrationEnd = true) :
      base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, null, 5f)
    {
      this.fromStation = fromStation;
      SetDescription();
    }

    protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
    {
      // An occupied track takes precedence over the visual check below.
      if (fromStation.Tracks.Values.FirstOrDefault(track => track.AllocationState == Node.State.Occupied) != null)
      {
        return SubTaskStatus.Done;
      }

      return fromStation.Tracks.Values.Where(track => track.Active)
        .All(track => track.GetBoardNode().State is Board.VisualState.PossibleRouteDestination 
                     or Board.VisualState.HighlightedForRouteDestination)
        ? SubTaskStatus.ToDo
        : SubTaskStatus.Fulfilled;
    }

    public override SavedSubTaskState GetSavedState()
    {
      return new ClickTrainCircleSubTaskState(this);
    }

    [Serializable]
    public class ClickTrainCircleSubTaskState : SavedAbstractNarrationSubTaskState
    {
      /// <summary>
      /// Null when the saved data carries no version; every state built by the item constructor
      /// sets it.
      /// </summary>
      [CanBeNull] private string gameVersion;
      private readonly SavedStationReference fromStation;
      
      // OBSOLETE - ADDED FOR COMPATIBILITY
      private void HandleOldSubtaskCompatibility()
      {
        // States that have a version keep their saved narration settings.
        if (gameVersion != null)
        {
          return;
        }

        // A versionless state gets the key accept_train_woc with start narration only, and no
        // repeat or end.
        narrationKey = "accept_train_woc";
        hasNarrationStart = true;
        hasNarrationRepeat = false;
        hasNarrationEnd = false;
      }

      private ClickTrainCircleSubTaskState()
      {
      }

      public ClickTrainCircleSubTaskState(ClickTrainCircleSubTask item) : base(item)
      {
        gameVersion = Application.version;
        fromStation = new SavedStationReference(item.fromStation);
      }

      public override SubTask Load()
      {
        // Runs before LoadBase so that LoadBase sees the patched narration fields.
        HandleOldSubtaskCompatibility();

        var subTask = new ClickTrainCircleSubTask(fromStation.Load());

        LoadBase(subTask);

        return subTask;
      }
    }
  }
}
