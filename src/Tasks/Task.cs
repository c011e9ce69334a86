/*
 * Defines the base for tutorial tasks: a task is an ordered list of subtasks plus a UUID, a
 * localized description and Active/Fulfilled flags. A task becomes live either through OnActivate
 * or, when a saved task was active, through SavedTaskState.LoadBase. Both paths apply grid-based
 * icon placements and run the AfterActivationOrLoadAsActive hook, but only OnActivate fires the
 * task-started event. CheckFulfillCondition walks the subtasks in order and tells each one whether
 * an earlier subtask is still to do. Each concrete task has a nested SavedTaskState subclass
 * registered in the MessagePack union list; its Load builds the task with the saved UUID and then
 * calls LoadBase. Equality and hashing use only the UUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Story;
using Game.Story.Tutorial;
using Game.Tasks.SubTasks;
using MessagePack;
using UnityEngine;
using Utils;
using static Utils.StringUtils;

namespace Game.Tasks
{
  public abstract partial class Task
  {
    /// <summary>
    /// Identity of the task; SavedTaskReference stores only this value and resolves it back to the
    /// live task.
    /// </summary>
    public readonly string Uuid;
    public string Description { get; private set; }
    private Type baseType;
    public bool Active { get; private set; }
    public bool Fulfilled { get; private set; }

    /// <summary>
    /// True only when the active chapter is not FirstTimetableMapChapter and the story controller
    /// returns null for that chapter type.
    /// </summary>
    public virtual bool SkipAble => !(Ctx.Deps.StoryController.ActiveChapter is FirstTimetableMapChapter) &&
                                    Ctx.Deps.StoryController.GetChapter<FirstTimetableMapChapter>() == null;

    /// <summary>
    /// Tasks returning true here are shown alongside the first task in
    /// TasksController.DisplayedTasks.
    /// </summary>
    public virtual bool Additional => false;

    private readonly List<SubTask> subTasks = new List<SubTask>();
    public IReadOnlyList<SubTask> SubTasks => subTasks;

    /// <summary>
    /// Keyed by grid cell point (column, row). SetSubtaskIconPlacement gives an entry's placement
    /// to each subtask whose tagged area has its center in that cell.
    /// </summary>
    private readonly Dictionary<Vector2, SubTask.TaskIconPlacement> iconPlacement =
      new Dictionary<Vector2, SubTask.TaskIconPlacement>();

    protected Task(string uuid)
    {
      // A null uuid gets a fresh GUID; saved states pass their stored uuid so references survive a
      // reload.
      Uuid = uuid == null ? Guid.NewGuid().ToString() : uuid;
    }

    public void SetDescription(CachedLocalizedString localizedTemplate, params object[] args)
    {
      // The callback stores the filled text, passed through ReplaceHighlight, as Description.
      localizedTemplate.FillLocalizedStringOnce(s => Description = ReplaceHighlight(s), args);
    }

    public Task AddSubTask(SubTask subTask)
    {
      subTasks.Add(subTask);
      return this;
    }

    /// <summary>
    /// The position is counted back from the end: with 5 subtasks and positionFromEnd 2 the new one
    /// goes to index 3, so 2 subtasks follow it. A value larger than the count clamps to index 0.
    /// </summary>
    protected Task InsertSubTask(int positionFromEnd, SubTask subTask)
    {
      if (subTasks.Count == 0)
      {
        return AddSubTask(subTask);
      }
      var position = subTasks.Count - positionFromEnd;
      position = Math.Max(position, 0);
      subTasks.Insert(position, subTask);
      return this;
    }

    /// <summary>
    /// The integer keys identify the concrete state type in serialized data, so changing existing
    /// keys breaks reading saves made before the change.
    /// </summary>
    [Union(0, typeof(AcceptContractTask.AcceptContractTaskState))]
    [Union(1, typeof(AcceptTrainTask.AcceptTrainTaskState))]
    [Union(2, typeof(AcceptTrainWocTask.AcceptTrainWocTaskState))]
    [Union(3, typeof(AutoAcceptTrainsUpgradeExplainTask.AutoAcceptTrainsUpgradeExplainTaskState))]
    [Union(4, typeof(BuildAutoSignalTask.BuildAutoSignalTaskState))]
    [Union(5, typeof(BuildTrackTask.BuildTrackTaskState))]
    [Union(6, typeof(BuyAutoblocksTask.BuyAutoblocksTaskState))]
    [Union(7, typeof(CheckTimetableTask.CheckTimetableTaskState))]
    [Union(8, typeof(ConnectStationsTask.ConnectStationsTaskState))]
    [Union(9, typeof(DispatchTrainsOnTimeTask.DispatchTrainsOnTimeTaskState))]
    [Union(10, typeof(InterfaceIntroductionTask.InterfaceIntroductionTaskState))]
    [Union(11, typeof(LearnAutoSignalTask.LearnAutoSignalTaskState))]
    [Union(12, typeof(LearnRoutingTask.LearnRoutingTaskState))]
    [Union(13, typeof(ManualRoutingTask.ManualRoutingTaskState))]
    [Union(14, typeof(PlayWakefieldMapTask.PlayWakefieldMapTaskState))]
    [Union(15, typeof(PracticeRouteIndependentlyTask.PracticeRouteIndependentlyTaskState))]
    [Union(16, typeof(PrepareForNewContractTask.PrepareForNewContractTaskState))]
    [Union(17, typeof(ReverseTrainTask.ReverseTrainTaskState))]
    [Union(18, typeof(RunTrailTrainTask.RunTrailTrainTaskState))]
    [Union(19, typeof(SignalGoGreenTask.SignalsIntroductionTaskState))]
    [Union(20, typeof(SignalGoRedTask.SignalGoRedTaskState))]
    [Union(21, typeof(SignalIntroductionTask.SignalIntroductionTaskState))]
    [Union(22, typeof(SwitchIntroductionTask.SwitchIntroductionTaskState))]
    [Union(23, typeof(UnlockAutoAcceptTrainsUpgradeTask.UnlockAutoAcceptTrainsUpgradeTaskState))]
    [Union(24, typeof(UnlockAutoblocksTask.UnlockAutoblocksTaskState))]
    [Union(25, typeof(UnlockAutomaticRoutingUpgradeTask.UnlockAutomaticRoutingUpgradeTaskState))]
    [Union(26, typeof(UnlockBasicTracksUpgradeTask.UnlockBasicTracksUpgradeTaskState))]
    [Union(27, typeof(UnlockMoreOfferedContractsTask.UnlockMoreOfferedContractsTaskState))]
    [Union(28, typeof(UnlockNewStationTask.UnlockNewStationTaskState))]
    [Union(29, typeof(UseAutoSignalWocTask.UseAutoSignalWocTaskState))]
    [Serializable]
    public abstract partial class SavedTaskState
    {
      protected readonly string description;

      protected readonly bool active;
      protected readonly bool fulfilled;
      protected readonly string uuid;

      protected readonly List<SubTask.SavedSubTaskState> subTasks =
        new List<SubTask.SavedSubTaskState>();

      // Keys are int pairs rather than Vector2, so fractional grid coordinates are truncated on
      // save.
      protected readonly Dictionary<Tuple<int, int>, SubTask.TaskIconPlacement> iconPlacement =
        new Dictionary<Tuple<int, int>, SubTask.TaskIconPlacement>();

      protected SavedTaskState() { }

      protected SavedTaskState(Task item)
      {
        description = item.Description;
        active = item.Active;
        fulfilled = item.Fulfilled;
        uuid = item.Uuid;
        subTasks = item.subTasks.Select(subTask => subTask.GetSavedState()).ToList();
        iconPlacement = item.iconPlacement.ToDictionary(
          pair => Tuple.Create((int) pair.Key.x, (int) pair.Key.y), pair => pair.Value);
      }

      public abstract Task Load();

      // The task must come freshly from its constructor, because the saved subtasks are appended
      // to whatever subtasks it already holds. For an active task this runs the hook before
      // applying icon placement, which is the reverse of OnActivate, and it does not fire
      // TriggerTaskStarted again.
      public void LoadBase(Task item)
      {
        if (item.Uuid == null)
        {
          Debug.LogWarning("Loading Task " + item +
                           " without UUID.");
        }
        item.Description = description;
        item.Active = active;
        item.Fulfilled = fulfilled;
        subTasks.Select(subTask => subTask.Load()).ForEach(
          task => { item.AddSubTask(task); });
        iconPlacement.ForEach(pair =>
          item.iconPlacement[new Vector2(pair.Key.Item1, pair.Key.Item2)] = pair.Value);
        if (!item.Active)
        {
          return;
        }
        item.AfterActivationOrLoadAsActive();
        item.SetSubtaskIconPlacement();
      }
    }

    /// <summary>
    /// Sets the placement directly on the subtask at that index. An index at or past the count only
    /// logs a warning.
    /// </summary>
    public Task SubTaskIconPosition(int ordinal, SubTask.TaskIconPlacement placement)
    {
      if (ordinal >= subTasks.Count)
      {
        Debug.LogWarning("Ordinal is out of bounds.");
        return this;
      }
      subTasks[ordinal].IconPlacement = placement;
      return this;
    }

    /// <summary>
    /// Only recorded here. It is applied on activation or load and then overrides a placement set
    /// by ordinal for any subtask in that cell.
    /// </summary>
    public Task SubTaskIconPosition(int column, int row, SubTask.TaskIconPlacement placement)
    {
      iconPlacement[new Vector2(column, row)] = placement;
      return this;
    }

    /// <summary>
    /// Fires the started event, marks the task active, applies placements and then calls the
    /// subclass hook.
    /// </summary>
    public virtual void OnActivate()
    {
      Ctx.Deps.EventManager.TriggerTaskStarted(this);
      Active = true;
      SetSubtaskIconPlacement();
      AfterActivationOrLoadAsActive();
    }

    /// <summary>
    /// Subtasks without a tagged board area are skipped. Otherwise the center of the area's bounds
    /// is mapped to a grid cell and looked up in iconPlacement.
    /// </summary>
    private void SetSubtaskIconPlacement()
    {
      foreach (var subTask in subTasks)
      {
        if (subTask.GameBoardAreaToTag == null)
        {
          continue;
        }
        var gridCell = Ctx.Deps.GameGrid.GetGridCellFromWorldPoint(subTask.GameBoardAreaToTag
          .GetBounds().center);
        if (iconPlacement.ContainsKey(gridCell.GetPoint()))
        {
          subTask.IconPlacement = iconPlacement[gridCell.GetPoint()];
        }
      }
    }

    /// <summary>
    /// Override point used by subclasses to subscribe to events and to detect goals already reached
    /// before activation or load.
    /// </summary>
    protected virtual void AfterActivationOrLoadAsActive() { }

    /// <summary>
    /// Subclasses extend this to unsubscribe the handlers they registered.
    /// </summary>
    public virtual void OnDestroy()
    {
      foreach (var subTask in subTasks)
      {
        subTask.OnDestroy();
      }
    }

    public abstract SavedTaskState GetSavedState();

    /// <summary>
    /// GetTask returns null when no task with the stored uuid is currently in the controller.
    /// </summary>
    [Serializable]
    public class SavedTaskReference
    {
      private readonly string uuid;
      private SavedTaskReference() { }

      public SavedTaskReference(Task task)
      {
        uuid = task.Uuid;
      }

      public Task GetTask()
      {
        return Ctx.Deps.GameControllers.TasksController.GetTaskByUuid(uuid);
      }
    }

    public bool CheckFulfillCondition()
    {
      var canBeFulfilled = true;
      var beforeIsToDo = false;
      foreach (var subTask in subTasks)
      {
        var subTaskStatus = subTask.GetOrEvaluateState(beforeIsToDo);
        beforeIsToDo |= subTaskStatus == SubTask.SubTaskStatus.ToDo ||
                        subTask.IsNarrationEndPlaying();
        canBeFulfilled &= (subTask.IsOk() || subTask.Status == SubTask.SubTaskStatus.Erroneous) &&
                          !subTask.IsNarrationEndPlaying();
      }
      if (!canBeFulfilled)
      {
        return false;
      }
      Fulfilled = true;
      return true;
    }

    /// <summary>
    /// Broadcasts to every subtask; subclasses call this when their main goal is reached.
    /// </summary>
    protected void OnPrincipalGoalFulfilled()
    {
      foreach (var subTask in SubTasks)
      {
        subTask.OnPrincipalGoalFulfilled();
      }
    }

    protected void OnPrincipalGoalFailed()
    {
      foreach (var subTask in SubTasks)
      {
        subTask.OnPrincipalGoalFailed();
      }
    }

    /// <summary>
    /// Matches on Uuid alone; the public override first requires both objects to have the same
    /// runtime type.
    /// </summary>
    protected bool Equals(Task other)
    {
      return Uuid == other.Uuid;
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
      {
        return false;
      }
      if (ReferenceEquals(this, obj))
      {
        return true;
      }
      if (obj.GetType() != GetType())
      {
        return false;
      }
      return Equals((Task) obj);
    }

    public override int GetHashCode()
    {
      return (Uuid != null ? Uuid.GetHashCode() : 0);
    }

    /// <summary>
    /// Routes through static object.Equals, which handles null operands before calling the
    /// override.
    /// </summary>
    public static bool operator ==(Task left, Task right)
    {
      return Equals(left, right);
    }

    public static bool operator !=(Task left, Task right)
    {
      return !Equals(left, right);
    }
  }
}
