/*
 * Declares a task list: AddTask returns a Task, tasks are looked up by type or uuid, and
 * DisplayedTasks lists the tasks on display.
 */
using System;
using System.Collections.Generic;

namespace Game.Tasks
{
   public interface ITasksController
   {
      Task AddTask(Task task);
      IEnumerable<Task> DisplayedTasks { get; }
      void Clear();
      bool HasTaskOfType(Type type);
      Task GetTaskByUuid(string uuid);
   }
}
