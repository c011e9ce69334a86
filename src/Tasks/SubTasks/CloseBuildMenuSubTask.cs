using System;
using JetBrains.Annotations;
using UnityEngine;
using Ctx = Game.Context.Ctx;

namespace Game.Tasks.SubTasks
{
  public class CloseBuildMenuSubTask : AbstractNarrationSubTask
  {
    public override bool SuspendedByPreceding => true;
    public override bool DisplayTagWhenSuspended => false;
    /// <summary>
    /// Null when no key was passed and none is restored.
    /// </summary>
    public override string NarrationKey => narrationKey;
    protected override string LsKey => "subtask_close_build_menu";

    public CloseBuildMenuSubTask(string narrationKey = null,
      bool hasNarrationStart = true,
      bool hasNarrationRepeat = true,
      bool hasNarrationEnd = true) :
      base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, null, 5f)
    {
      SetDescription();
      SetActionToDo();
    }

    public override Board.IFocusable GameBoardAreaToTag => null;
    public override GameObject UiElementToTag => Ctx.Deps.GameButtons.BuildButton.gameObject;

    protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
    {
      return Ctx.Deps.GameGrid.CurrentTypeToBuild != Board.Build.GameGrid.TypeToBuild.Nothing
        ? SubTaskStatus.ToDo
        : SubTaskStatus.Fulfilled;
    }

    public override SavedSubTaskState GetSavedState()
    {
      return new CloseBuildMenuSubTaskState(this);
    }

    [Serializable]
    public class CloseBuildMenuSubTaskState : SavedAbstractNarrationSubTaskState
    {
      [CanBeNull] private string gameVersion;

      private CloseBuildMenuSubTaskState()
      {
      }

      public CloseBuildMenuSubTaskState(CloseBuildMenuSubTask item) : base(item)
      {
        // Every new state records the running version, which exempts it from the patch below.
        gameVersion = Application.version;
      }

      // OBSOLETE, KEPT FOR COMPATIBILITY
      private void HandleOldSubtaskCompatibility()
      {
        if (gameVersion != null)
        {
          return;
        }

        // A versionless state gets the key build_close with start, repeat and end narration all
        // on.
        narrationKey = "build_close";
        hasNarrationStart = true;
        hasNarrationRepeat = true;
        hasNarrationEnd = true;
      }

      public override SubTask Load()
      {
        // Runs before LoadBase so that LoadBase applies the patched narration fields.
        HandleOldSubtaskCompatibility();

        var subTask = new CloseBuildMenuSubTask();

        LoadBase(subTask);

        return subTask;
      }
    }
  }
}
