/*
 * Displays one research item in the research tree and, in the editor, lets the user set the item's
 * starting state. OnUiUpdate derives the tooltip text, title and button colours, icons and toggle
 * states from the item's lock reason, researched and available flags, and from the research
 * controller's optional unlocking constraint. A click opens ResearchDetail through the owning
 * ResearchPanel, and the two editor toggles write the initial state back through
 * OverrideInitialResearchState.
 */
using Game.Board;
using Game.Context;
using Game.Controller;
using Game.Level;
using JetBrains.Annotations;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Menu
{
    public class ResearchPanelItem : AbstractUiView
    {
        [Header("Default state toggles (Editor)")] public Toggle DefaultResearchedStateToggle;
        public Toggle ResearchableStateToggle;

        [Header("Item information")] public TextMeshProUGUI Title;
        public TextMeshProUGUI Description;
        public MultiTargetButton ResearchButton;
        public ResearchCost ResearchCost;
        public GameObject ResearchFinishedIcon;
        public GameObject ResearchLockedIcon;
        public Tooltip Tooltip;

        public ResearchController.ResearchItem Item;

        [Header("Scene specific references")] public ResearchPanel ResearchPanel;
        
        [Header("Localisations")]
        public LocalizedString LsLockedDemo;
        public LocalizedString LsLockedForLevel;
        public LocalizedString LsLockedTemporarilyForStory;

        private bool inEditor;
        private Colors colors;

        private void OnEnable()
        {
            // Mode and colour palette are read again each time the item is enabled.
            inEditor = Deps.CurrentMode == GameMode.Editor;
            colors = MainControllerHolder.Current.GetColors();

            // The cost is shown only outside the editor.
            ResearchCost.gameObject.SetActive(!inEditor);
            if (inEditor)
            {
                // The researchable toggle is hidden when the level has no scoring model.
                ResearchableStateToggle.gameObject.SetActiveWithCheck(Deps.LevelController.CurrentLevel.LevelDefinition
                    .ScoringModel != ScoringModel.None);
            }
        }

        protected override void OnUiUpdate()
        {
            // Nothing is drawn until ResearchPanel has assigned Item.
            if (Item == null) return;
            // For LockedReason None the tooltip text is left unchanged unless the constraint
            // rejects the item.
            switch (Item.LockedReason)
            {
                case ResearchController.ResearchLockedReason.Demo:
                    Tooltip.LocalizedText = LsLockedDemo;
                    break;
                case ResearchController.ResearchLockedReason.None:
                    // The constraint is optional: with no delegate the result is null, and null ==
                    // false is false, so only a delegate that returns false blocks the item. The
                    // same test recurs below.
                    if (Deps.ResearchController.UnlockingConstraint?.Invoke(Item) == false)
                        Tooltip.LocalizedText = LsLockedTemporarilyForStory;
                    break;
                case ResearchController.ResearchLockedReason.LevelConfiguration:
                    Tooltip.LocalizedText = LsLockedForLevel;
                    break;
            }

            Title.text = Item.Title;
            Description.text = Item.Description.ReplaceHighlight();

            ResearchFinishedIcon.gameObject.SetActive(Item.Researched);
            ResearchLockedIcon.gameObject.SetActive(Item.Locked);

            // The tooltip is enabled only when there is something to explain: a lock or a
            // rejecting constraint.
            Tooltip.enabled = Item.Locked || Deps.ResearchController.UnlockingConstraint?.Invoke(Item) == false;

            // ColorBlock is a struct, so this is a copy that is edited and then assigned back to
            // the button.
            var colorBlock = ResearchButton.colors;

            // Colour priority: locked or constrained, then unavailable and not researched (both
            // disabled), then researched (green), otherwise secondary.
            if (Item.Locked || Deps.ResearchController.UnlockingConstraint?.Invoke(Item) == false)
            {
                Title.color = colors.UiDisabledColor;
                colorBlock.normalColor = colors.UiDisabledColor;
            }
            else if (!Deps.ResearchController.IsAvailable(Item) && !Item.Researched)
            {
                Title.color = colors.UiDisabledColor;
                colorBlock.normalColor = colors.UiDisabledColor;
            }
            else if (Item.Researched)
            {
                Title.color = colors.UiGreen;
                colorBlock.normalColor = colors.UiGreen;
            }
            else
            {
                Title.color = colors.UiSecondaryColor;
                colorBlock.normalColor = colors.UiSecondaryColor;
            }

            ResearchButton.colors = colorBlock;

            if (inEditor)
            {
                // Items that are not researchable on start, or are locked for the demo, cannot
                // start researched, so the toggle is forced off and disabled.
                if (Item.NotResearchableOnStart || Item.LockedReason == ResearchController.ResearchLockedReason.Demo)
                {
                    DefaultResearchedStateToggle.SetIsOnWithoutNotify(false);
                    DefaultResearchedStateToggle.interactable = false;
                }
                else
                {
                    // SetIsOnWithoutNotify updates the toggle without raising onValueChanged
                    // during a refresh.
                    DefaultResearchedStateToggle.SetIsOnWithoutNotify(Item.Researched);
                    // Only unlocked items may be set to start researched.
                    DefaultResearchedStateToggle.interactable = !Item.Locked;
                }
                
                ResearchableStateToggle.SetIsOnWithoutNotify(!Item.Locked);
                // The lock can be changed only for items that are not researched and not
                // demo-locked.
                ResearchableStateToggle.interactable = !Item.Researched && Item.LockedReason != ResearchController.ResearchLockedReason.Demo;
            }
            else
            {
                ResearchCost.SetResearchCost(Item);
            }
        }

        [UsedImplicitly]
        public void ResearchButtonClicked()
        {
            ResearchPanel.ResearchDetail.ShowResearch(this);
        }

        public void ToggleResearchedOnStartClicked()
        {
            // Changes only the researched flag and keeps the current lock.
            Deps.ResearchController.OverrideInitialResearchState(Item, Item.Locked, DefaultResearchedStateToggle.isOn);
        }

        public void ToggleLockedClicked()
        {
            // Changes only the lock, set to the inverse of the researchable toggle, and keeps the
            // researched flag.
            Deps.ResearchController.OverrideInitialResearchState(Item, !ResearchableStateToggle.isOn, Item.Researched);
        }

        public void Highlight()
        {
            ResearchButton.Highlight();
        }

        public void ClearHighlight()
        {
            ResearchButton.ClearHighlight();
        }
    }
}
