/*
 * A subtask that is Fulfilled once the interlocking reports two stations as connected. The
 * constructor computes the flag, and each TrackBuilt event recomputes it after the interlocking is
 * rebuilt. EvaluateState only reads that cached flag. The constructor subscribes to the event and
 * OnDestroy unsubscribes, so each instance keeps receiving events until it is destroyed.
 */
using System;
using Game.Context;
using Game.Railroad;

namespace Game.Tasks.SubTasks
{
  public class ConnectStationsSubTask : SubTask
  {
    private readonly Station fromStation;
    private readonly Station toStation;
    /// <summary>
    /// A cached result that lags between a track being built and the rebuild finishing.
    /// </summary>
    private bool areStationsConnected;

    public override string NarrationKey => "";
    protected override string LsKey => "subtask_connect_stations";
    public override bool SuspendedByPreceding => true;

    public override Board.IFocusable GameBoardAreaToTag => null;
    public override UnityEngine.GameObject UiElementToTag => null;
    
    public ConnectStationsSubTask(Station fromStation,
      Station toStation)
    {
      this.fromStation = fromStation;
      this.toStation = toStation;
      SetDescription(fromStation.Name, toStation.Name);
      SetActionToDo();

      EvaluateConnected();

      // Subscription lives as long as the instance; the matching StopListening is in OnDestroy.
      Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
    }

    public override void OnDestroy()
    {
      base.OnDestroy();
      
      Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
    }


    /// <summary>
    /// The event call returns at the await, and the flag updates only after Build completes.
    /// </summary>
    private async void OnTrackBuilt(params object[] args)
    {
      // Rebuilds first so that AreStationsConnected sees the newly built track.
      await new InterlockingBuilder().Build();

      EvaluateConnected();
    }
    
    private void EvaluateConnected()
    {
      areStationsConnected = Ctx.Deps.GameControllers.Interlocking.AreStationsConnected(fromStation, toStation); 
    }

    protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
    {
      return areStationsConnected == false ? SubTaskStatus.ToDo : SubTaskStatus.Fulfilled;
    }

    public override SavedSubTaskState GetSavedState()
    {
      return new ConnectStationsSubTaskState(this);
    }

    [Serializable]
    public class ConnectStationsSubTaskState : SavedSubTaskState
    {
      private readonly SavedStationReference fromStation;
      private readonly SavedStationReference toStation;

      private ConnectStationsSubTaskState()
      {
      }

      public ConnectStationsSubTaskState(ConnectStationsSubTask item) : base(item)
      {
        fromStation = new SavedStationReference(item.fromStation);
        toStation = new SavedStationReference(item.toStation);
      }

      public override SubTask Load()
      {
        // The constructor runs again on load, which recomputes the flag and resubscribes.
        var subTask = new ConnectStationsSubTask(fromStation.Load(), toStation.Load());

        LoadBase(subTask);

        return subTask;
      }
    }
  }
}
