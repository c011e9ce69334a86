/*
 * A subtask that counts a station's active tracks when it is created and becomes Done once that
 * count grows or the whole station is active. It tags the title panel of the last inactive track.
 * The saved state stores only the station reference. On load the constructor runs again and
 * recounts, so the count at load time becomes the new baseline.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
  public class ClickBuyPlatformButtonSubTask : SubTask
  {
    private readonly Station station;

    /// <summary>
    /// Baseline for EvaluateState: with 2 active tracks at creation, a third active track makes the
    /// subtask Done.
    /// </summary>
    private readonly int numOfOldPlatforms;

    public override bool HasNarrationRepeat => true;
    public override bool HasNarrationEnd => true;
    public override string NarrationKey => "buy_platform";
    protected override string LsKey => "subtask_buy_platform";
    public override bool SuspendedByPreceding => true;
    protected override bool DoneWhenPrincipalGoalFulfilled => true;

    /// <summary>
    /// Null when every track is active: LastOrDefault yields a default pair whose Value is null,
    /// and ?. stops there.
    /// </summary>
    public override Board.IFocusable GameBoardAreaToTag => station.Tracks.LastOrDefault(track => !track.Value.Active).Value?.BoardTrack.TagTitlePanel;
    public override GameObject UiElementToTag => null;

    public ClickBuyPlatformButtonSubTask(Station station)
    {
      this.station = station;
      numOfOldPlatforms = station.Tracks.Count(track => track.Value.Active);
      SetDescription();
      SetActionToDo();
    }

    protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
    {
      
      // An active station counts as Done whatever the track count.
      if (station.Active)
      {
        return SubTaskStatus.Done;
      }
      
      
      return station.Tracks.Count(track => track.Value.Active) > numOfOldPlatforms
               ? SubTaskStatus.Done
               : SubTaskStatus.ToDo;
    }
    
    public override SavedSubTaskState GetSavedState()
    {
      return new ClickBuyPlatformButtonSubTaskState(this);
    }

    [Serializable]
    public class ClickBuyPlatformButtonSubTaskState : SavedSubTaskState
    {
      private SavedStationReference station;

      private ClickBuyPlatformButtonSubTaskState()
      {
      }

      public ClickBuyPlatformButtonSubTaskState(ClickBuyPlatformButtonSubTask item) : base(item)
      {
        station = new SavedStationReference(item.station);
      }

      public override SubTask Load()
      {
        var subTask = new ClickBuyPlatformButtonSubTask(station.Load());

        LoadBase(subTask);

        return subTask;
      }
    }
  }
}
