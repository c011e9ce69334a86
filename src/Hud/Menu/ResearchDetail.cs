/*
 * Shows the detail pane for one selected research item: title, description, cost, lock
 * explanation, extra content, and which action button appears. ShowResearch fills the pane and
 * highlights the item, while HideDetail resets it to a generic placeholder. OnUiUpdate keeps the
 * research button's state and label in step with points and lock conditions while the item is
 * still researchable. ResearchClicked spends the item's points and completes it. In the editor,
 * the cost and action buttons stay hidden and an editor hint is shown instead.
 */
using Game.Context;
using Game.Controller;
using Game.Hud.Elements;
using Game.Hud.Menu;
using Game.Hud.Modals;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Menu
{
    public class ResearchDetail : AbstractUiView
    {
        public TextMeshProUGUI DetailHeader;

        public TextMeshProUGUI DetailDescription;
        public ResearchCost    DetailResearchCost;

        public MultiTargetButton DetailResearchButton;
        public TextMeshProUGUI   DetailResearchButtonText;
        public MultiTargetButton DetailResearchUpgradedButton;
        public MultiTargetButton DetailResearchNotAvailableButton;
        public MultiTargetButton DetailLockedButton;
        public Tooltip           DetailLockedButtonTooltip;

        public TextMeshProUGUI LockedDescription;

        public GameObject HintSection;
        public GameObject EditorHintSection;

        public CustomElementHolder CustomElementHolder;

        public CachedLocalizedString LsUpgrade;
        public CachedLocalizedString LsNotEnoughPoints;

        public CachedLocalizedString LsResearchTitle;
        public CachedLocalizedString LsResearchDescription;

        public LocalizedString LsLockedDemo;
        public LocalizedString LsLockedForLevel;
        public LocalizedString LsLockedTemporarilyForStory;

        /// <summary>
        /// Fixed in Start from the current mode; the other methods branch on it.
        /// </summary>
        bool inEditor;

        /// <summary>
        /// The item whose detail is shown, or null; ClearPrevious removes its highlight before
        /// another item is selected.
        /// </summary>
        private ResearchPanelItem currentDetail;

        void Start()
        {
            inEditor = Deps.CurrentMode == GameMode.Editor;
            HideDetail();
            DetailResearchCost.gameObject.SetActive(!inEditor);
        }

        protected override void OnHide()
        {
            CustomElementHolder.ClearElements();
        }

        /// <summary>
        /// Acts only outside the editor, for an available item that is not yet researched. The
        /// checks run in priority order: the optional unlocking constraint, then a demo lock, then
        /// affordability.
        /// </summary>
        protected override void OnUiUpdate()
        {
            if (inEditor)
                return;

            if (currentDetail is null
                || Deps.ResearchController == null)
                return;

            if (!Deps.ResearchController.IsAvailable(currentDetail.Item) || currentDetail.Item.Researched)
                return;

            // With no constraint set, the null-conditional yields null, which is not equal to
            // false, so this check is skipped.
            if (Deps.ResearchController.UnlockingConstraint?.Invoke(currentDetail.Item) == false)
            {
                DetailResearchButton.interactable = false;
                DetailResearchButtonText.text = LsLockedTemporarilyForStory.GetLocalizedString();
                return;
            }   

            if (currentDetail.Item.Locked && currentDetail.Item.LockedReason == ResearchController.ResearchLockedReason.Demo)
            {
                DetailResearchButton.interactable = false;
                DetailResearchButtonText.text = LsLockedDemo.GetLocalizedString();
                return;
            }

            if (Deps.ResearchController.CanResearch(currentDetail.Item))
            {
                DetailResearchButton.interactable = true;
                DetailResearchButtonText.text = LsUpgrade.GetLocalizedString();
            }
            else
            {
                DetailResearchButton.interactable = false;
                DetailResearchButtonText.text = LsNotEnoughPoints.GetLocalizedString();
            }
            


        }

        public void ShowResearch(ResearchPanelItem item)
        {
            ClearPrevious();

            item.Highlight();
            currentDetail = item;

            // None and LevelConfiguration share the level-lock text; any other reason leaves the
            // previous tooltip and description text in place.
            switch (currentDetail.Item.LockedReason)
            {
                case ResearchController.ResearchLockedReason.Demo:
                    DetailLockedButtonTooltip.LocalizedText = LsLockedDemo;
                    LockedDescription.GetComponent<LocalizeStringEvent>().StringReference = LsLockedDemo;
                    break;
                case ResearchController.ResearchLockedReason.None:
                case ResearchController.ResearchLockedReason.LevelConfiguration:
                    DetailLockedButtonTooltip.LocalizedText = LsLockedForLevel;
                    LockedDescription.GetComponent<LocalizeStringEvent>().StringReference = LsLockedForLevel;
                    break;
            }

            HintSection.gameObject.SetActive(false);
            EditorHintSection.gameObject.SetActive(false);

            DetailHeader.text = item.Item.Title;
            DetailDescription.text = item.Item.DescriptionLong.ReplaceHighlight();

            if (!inEditor)
            {
                DetailResearchCost.SetResearchCost(item.Item);
            }

            // Exactly one branch sets the action buttons. The editor and any non-demo lock hide
            // them all; an unavailable, unresearched item shows only not-available; a researched
            // one shows only upgraded; otherwise the research button appears. Demo-locked items
            // fall through, so their research button can appear, and OnUiUpdate then disables it
            // with the demo text.
            if (inEditor)
            {
                DetailResearchUpgradedButton.gameObject.SetActive(false);
                DetailResearchButton.gameObject.SetActive(false);
                DetailResearchNotAvailableButton.gameObject.SetActive(false);
            }
            else if (item.Item.Locked && item.Item.LockedReason != ResearchController.ResearchLockedReason.Demo)
            {
                    DetailResearchButton.gameObject.SetActive(false);
                    DetailResearchUpgradedButton.gameObject.SetActive(false);
                    DetailResearchNotAvailableButton.gameObject.SetActive(false);
            } else if (!Deps.ResearchController.IsAvailable(item.Item) && !item.Item.Researched)
            {
                DetailResearchButton.gameObject.SetActive(false);
                DetailResearchUpgradedButton.gameObject.SetActive(false);
                DetailResearchNotAvailableButton.gameObject.SetActive(true);
            }
            else if (item.Item.Researched)
            {
                DetailUpgraded();
            }
            else
            {
                DetailResearchButton.gameObject.SetActive(!inEditor);
                DetailResearchUpgradedButton.gameObject.SetActive(false);
                DetailResearchNotAvailableButton.gameObject.SetActive(false);
            }

            // Runs after DetailUpgraded, so a researched but locked item shows the locked button
            // again.
            DetailLockedButton.gameObject.SetActive(item.Item.Locked);
            LockedDescription.gameObject.SetActive(item.Item.Locked);

            // The extra content is rebuilt for each item, because ClearPrevious has already
            // removed the previous item's elements.
            if (item.Item.AdditionalContent != null)
            {
                CustomElementHolder.gameObject.SetActive(true);
                CustomElementHolder.CreateElements(item.Item.AdditionalContent);
            }
            else
            {
                CustomElementHolder.ClearElements();
                CustomElementHolder.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows only the already-researched button; used by ShowResearch and right after a
        /// successful ResearchClicked.
        /// </summary>
        void DetailUpgraded()
        {
            DetailResearchUpgradedButton.gameObject.SetActive(true);
            DetailResearchButton.gameObject.SetActive(false);
            DetailResearchNotAvailableButton.gameObject.SetActive(false);
            DetailLockedButton.gameObject.SetActive(false);
        }

        void ClearPrevious()
        {
            if (currentDetail != null)
            {
                currentDetail.ClearHighlight();
                currentDetail = null;
            }

            CustomElementHolder.ClearElements();
        }

        /// <summary>
        /// Placeholder state: generic localized title and description, zero cost, the hint for game
        /// or editor, and every action and lock element hidden.
        /// </summary>
        public void HideDetail()
        {
            ClearPrevious();

            LsResearchTitle.FillLocalizedString(s => DetailHeader.text = s);
            LsResearchDescription.FillLocalizedString(s => DetailDescription.text = s.ReplaceHighlight());
            DetailResearchCost.SetResearchCost(0,0, true);
            HintSection.gameObject.SetActive(!inEditor);
            EditorHintSection.gameObject.SetActive(inEditor);
            DetailResearchUpgradedButton.gameObject.SetActive(false);
            DetailResearchButton.gameObject.SetActive(false);
            DetailResearchNotAvailableButton.gameObject.SetActive(false);
            DetailLockedButton.gameObject.SetActive(false);
            LockedDescription.gameObject.SetActive(false);
        }

        /// <summary>
        /// Precondition: an item must be selected, since currentDetail is dereferenced without a
        /// check. Points are deducted by adding their negatives, so an item needing 5 primary and 2
        /// secondary points subtracts 5 and 2; the pane then switches to the researched state
        /// before the controller completes the research.
        /// </summary>
        public void ResearchClicked()
        {
            if (!Deps.ResearchController.CanResearch(currentDetail.Item.Research))
            {
                return;
            }

            var gameControllerWallet = Deps.GameControllers.Wallet;

            gameControllerWallet.AddResearchPointsPrimary(-currentDetail.Item.PrimaryPointsNeeded);
            gameControllerWallet.AddResearchPointsSecondary(-currentDetail.Item.SecondaryPointsNeeded);

            DetailUpgraded();
            Deps.ResearchController.CompleteResearch(currentDetail.Item.Research);

            // The unlock modal is optional: if CreateCustom returns null, nothing is shown.
            if (currentDetail.Item.ShowUnlockInfo)
            {
                var modal = ModalDialogUiController.CreateCustom<UpgradeInstallationModal>();
                modal?.Show(currentDetail.Item);
            }

        }
    }
}
