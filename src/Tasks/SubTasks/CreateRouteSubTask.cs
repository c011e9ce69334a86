/*
 * A subtask that tags a semaphore's board node and is Fulfilled once a route from that semaphore
 * through a given connection is allocated. The saved state stores both nodes by name and casts
 * them back to Semaphore and Connection on load.
 */
using System;
using Game.Railroad;

namespace Game.Tasks.SubTasks
{
  public class CreateRouteSubTask : SubTask
  {
    private readonly Semaphore semaphore;
    private readonly Connection connection;

    protected override string LsKey => "subtask_create_route";

    public CreateRouteSubTask(Semaphore semaphore, Connection connection)
    {
      SetDescription(connection);
      SetActionToDo(connection);

      this.semaphore = semaphore;
      this.connection = connection;
    }

    public override Board.IFocusable GameBoardAreaToTag => semaphore.GetBoardNode();
    public override UnityEngine.GameObject UiElementToTag => null;

    protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
    {
      return semaphore.AllocationState != Node.State.Allocated
             || connection.AllocationState != Node.State.Allocated
             || !semaphore.PathToNextSemaphore().Contains(connection)
        ? SubTaskStatus.ToDo
        : SubTaskStatus.Fulfilled;
    }

    public override SavedSubTaskState GetSavedState()
    {
      return new SavedCreateRouteSubTask(this);
    }

    [Serializable]
    public class SavedCreateRouteSubTask : SavedSubTaskState
    {
      private SavedNodeReference semaphore;
      private SavedNodeReference connection;

      private SavedCreateRouteSubTask()
      {
      }

      public SavedCreateRouteSubTask(CreateRouteSubTask item) : base(item)
      {
        // Both nodes are saved by name, so Load depends on the names resolving in the loaded grid.
        semaphore = new SavedNodeNameReference(item.semaphore);
        connection = new SavedNodeNameReference(item.connection);
      }

      public override SubTask Load()
      {
        // The explicit casts need each name to resolve to a node of the matching type, and throw
        // otherwise; a null node casts to null.
        var subTask = new CreateRouteSubTask((Semaphore)semaphore.GetNode(), (Connection)connection.GetNode());

        LoadBase(subTask);

        return subTask;
      }
    }
  }
}
