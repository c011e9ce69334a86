using System;
using System.Linq;
using Game.Hud.Menu;
using JetBrains.Annotations;
using UnityEngine;
using GameContext = Game.Context.Ctx;

namespace Game.Tasks.SubTasks
{
  public class ClickUpgradeButtonSubtask : AbstractNarrationSubTask
  {
    /// <summary>
    /// Filled lazily by GetResearchPanelItem; a miss stays null and is searched for again on the
    /// next call.
    /// </summary>
    private ResearchPanelItem researchPanelItem;
    private readonly ResearchController.ResearchItem researchItem;

    protected override bool DoneWhenPrincipalGoalFulfilled => true;
    public override bool SuspendedByPreceding => true;
    protected override string LsKey => "subtask_click_upgrade_button";
    public override Board.IFocusable GameBoardAreaToTag => null;
    public override GameObject UiElementToTag
    {
      get
      {
        // This call also fills the cache that the selected-check below reads directly.
        if (GetResearchPanelItem() == null)
        {
          return null;
        }

        if (researchPanelItem.ResearchButton.IsSelected() == false)
        {
          return null;
        }

        var detailResearchButton = GameContext.Deps.GameButtons.ResearchPanel.ResearchDetail.DetailResearchButton
          .gameObject;
        // Null while the detail button is inactive, even when the item is selected.
        return detailResearchButton.activeSelf ? detailResearchButton : null;
      }
    }

    public ClickUpgradeButtonSubtask(ResearchController.ResearchItem researchItem, string narrationKey = null,
      bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true,
      float timeBetweenRepeatNarrations = 10f) :
      base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, null,
        timeBetweenRepeatNarrations)
    {
      this.researchItem = researchItem;
      SetDescription();
    }

    private ResearchPanelItem GetResearchPanelItem()
    {
      if (researchPanelItem != null)
      {
        return researchPanelItem;
      }

      // FindObjectsOfType returns only active objects by default, so the search misses while the
      // panel item is inactive. object.Equals also copes with a null Item.
      researchPanelItem = UnityEngine.Object.FindObjectsOfType<ResearchPanelItem>()
        .FirstOrDefault(researchPanel => object.Equals(researchPanel.Item, researchItem));

      return researchPanelItem;
    }

    protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
    {
      if (GetResearchPanelItem() == null)
      {
        return SubTaskStatus.ToDo;
      }

      return researchItem.Researched == false ? SubTaskStatus.ToDo : SubTaskStatus.Done;
    }

    public override SavedSubTaskState GetSavedState()
    {
      return new ClickUpgradeButtonSubtaskState(this);
    }

    [Serializable]
    public class ClickUpgradeButtonSubtaskState : SavedAbstractNarrationSubTaskState
    {
      [CanBeNull] private string gameVersion;
      private ResearchController.Research research;
      /// <summary>
      /// When this is absent, Load looks the item up by research alone.
      /// </summary>
      private int? researchValue;

      private ClickUpgradeButtonSubtaskState()
      {
      }

      public ClickUpgradeButtonSubtaskState(ClickUpgradeButtonSubtask item) : base(item)
      {
        research = item.researchItem.Research;
        gameVersion = Application.version;
        researchValue = item.researchItem.Value;
      }

      private void HandleOldSubtaskCompatibility()
      {
        // States that have a version keep their saved research and narration fields.
        if (gameVersion != null)
        {
          return;
        }

        // A versionless state is mapped to AutomationAutoAccept with key click_upgrade_button,
        // start narration off, and repeat and end on.
        research = ResearchController.Research.AutomationAutoAccept;
        narrationKey = "click_upgrade_button";
        hasNarrationStart = false;
        hasNarrationRepeat = true;
        hasNarrationEnd = true;
      }

      public override SubTask Load()
      {
        HandleOldSubtaskCompatibility();

        // Uses the GetResearchItem overload that takes a value only when a value was saved.
        var subTask = researchValue.HasValue
          ? new ClickUpgradeButtonSubtask(GameContext.Deps.ResearchController.GetResearchItem(research, researchValue.Value))
          : new ClickUpgradeButtonSubtask(GameContext.Deps.ResearchController.GetResearchItem(research));

        LoadBase(subTask);

        return subTask;
      }
    }
  }
}
