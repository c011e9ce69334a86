/*
 * Holds the ordered task list and drives it each physics tick. The first task and every Additional
 * task are displayed, and displayed tasks are activated if needed and then checked for
 * fulfillment. The first successful check fires the fulfilled event and starts a coroutine that
 * removes and destroys the task one second later, which lets the next task in the list become the
 * first. The saved form stores each task's saved state in list order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Controller;
using Game.Tasks.SubTasks;
using MessagePack;
using UnityEngine;

namespace Game.Tasks
{
  public class TasksController : AbstractController, ITasksController
  {
    private readonly List<Task> tasks = new List<Task>();
    /// <summary>
    /// Lazily re-evaluated on each enumeration, so removing the first task promotes the next one on
    /// the following tick.
    /// </summary>
    public IEnumerable<Task> DisplayedTasks => tasks.Take(1).Concat(tasks.Where(t => t.Additional));

    public bool WaitingNotifications { get; set; }

    protected override void FixedUpdate()
    {
      base.FixedUpdate();
      foreach (var task in DisplayedTasks)
      {
        if (!task.Active)
        {
          task.OnActivate();
        }
        // Fulfilled stays true after the first success, so ProcessFinishedTask runs once even
        // though the task remains in the list during the one-second delay.
        if (task.Fulfilled || !task.CheckFulfillCondition())
        {
          continue;
        }
        ProcessFinishedTask(task);
      }
    }

    private void ProcessFinishedTask(Task task)
    {
      Deps.EventManager.TriggerTaskFulfilled(task);
      StartCoroutine(RemoveFinishedTask(task));
    }

    private IEnumerator RemoveFinishedTask(Task task)
    {
      yield return new WaitForSeconds(1f);
      tasks.Remove(task);
      task.OnDestroy();
      yield return null;
    }

    public Task AddTask(Task task)
    {
      tasks.Add(task);
      return task;
    }

    public bool HasTaskOfType(System.Type taskType)
    {
      return tasks.Any(t => t.GetType() == taskType);
    }

    /// <summary>
    /// Each task gets OnDestroy so subclasses can detach event handlers before the list is emptied.
    /// </summary>
    public void Clear()
    {
      foreach (var task in tasks)
      {
        task.OnDestroy();
      }
      tasks.Clear();
    }

    public Task GetTaskByUuid(string uuid)
    {
      return tasks.FirstOrDefault(task => task.Uuid == uuid);
    }

    [Serializable]
    public class SavedTaskController
    {
      readonly List<Task.SavedTaskState> tasks = new List<Task.SavedTaskState>();
      private SavedTaskController() { }

      public SavedTaskController(TasksController tasksController)
      {
        tasks = tasksController.tasks.Select(task => task.GetSavedState()).ToList();
      }

      /// <summary>
      /// Appends the loaded tasks and does not clear the existing list first.
      /// </summary>
      public void Load(TasksController tasksController)
      {
        foreach (var savedTask in tasks)
        {
          var task = savedTask.Load();
          tasksController.tasks.Add(task);
        }
      }
    }
  }
}
