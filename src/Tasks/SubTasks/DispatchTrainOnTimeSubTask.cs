/*
 * A subtask that counts trains that finished their schedule, departed on their last actual visit,
 * and have a last scheduled start after a given time. It is Done once that count reaches its
 * ordinal. totalCount only feeds the description. Start and repeat narration are always off, and
 * end narration is optional.
 */
using System;
using System.Linq;

namespace Game.Tasks.SubTasks
{
  public class DispatchTrainOnTimeSubTask : AbstractNarrationSubTask
  {
    private readonly int ordinal;
    private readonly int totalCount;
    private readonly TimeSpan startTime;

    protected override string LsKey => "subtask_dispatch_train_ontime";

    public DispatchTrainOnTimeSubTask(int ordinal, int totalCount, TimeSpan startTime,    
      string narrationKey = null,
      bool hasNarrationEnd = false) : 
      base(narrationKey, false, false, hasNarrationEnd, null, 5f) 
    {
      this.ordinal = ordinal;
      this.totalCount = totalCount;
      this.startTime = startTime;
      SetDescription(ordinal, totalCount);
    }

    public override Board.IFocusable GameBoardAreaToTag => null;
    public override UnityEngine.GameObject UiElementToTag => null;

    protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
    {
      // Recounts all trains on each evaluation. From > startTime is strict, so a train scheduled
      // exactly at startTime is not counted.
      var count = Context.Ctx.Deps.TrainRepository.Trains.Count(train =>
        train.FinishedSchedule && train.ActualVisits.Last().Departed && train.LastScheduled.From > startTime);

      return count < ordinal ? SubTaskStatus.ToDo : SubTaskStatus.Done;
    }
    
    public override SavedSubTaskState GetSavedState()
    {
      return new DispatchTrainOnTimeSubTaskState(this);
    }

    [Serializable]
    public class DispatchTrainOnTimeSubTaskState : SavedAbstractNarrationSubTaskState
    {
      private readonly int ordinal;
      private readonly int totalCount;
      private readonly TimeSpan startTime;

      private DispatchTrainOnTimeSubTaskState()
      {
      }

      public DispatchTrainOnTimeSubTaskState(DispatchTrainOnTimeSubTask item) : base(item)
      {
        ordinal = item.ordinal;
        totalCount = item.totalCount;
        startTime = item.startTime;
      }

      public override SubTask Load()
      {
        // The narration key and end flag take constructor defaults here; LoadBase then runs with
        // the saved base state.
        var subTask = new DispatchTrainOnTimeSubTask(ordinal, totalCount, startTime);

        LoadBase(subTask);

        return subTask;
      }
    }
  }
}
