/*
 * Builds and shows the research tree, with one scrollable tab per research category. Whenever the
 * starting research state changes, a coroutine rebuilds the four tabs in turn. It filters items by
 * mode, lock reason and scoring model and nests each child under its parent's children holder. It
 * then marks siblings first, middle, last or alone so tree lines are drawn correctly. Tab buttons
 * and ShowResearch switch the visible tab through HideAll and ShowContent and remember it in
 * activeResearchPanel for OnShow. Outside the editor, showing the panel pauses game time and
 * closing it through CloseAllPanels resumes it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using Game.Context;
using Game.Controller;
using Game.Hud.Panels;
using JetBrains.Annotations;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Menu
{
    public class ResearchPanel : AbstractUiView
    {
        [Header("Uncategorised")] public ResearchPanelItem ResearchPanelItemPrefab;
        public ResearchPanelItem EditorResearchPanelItemPrefab;
        
        public ResearchChildrenHolder ChildrenHolder;
        public ResearchItemHolder ItemHolder;

        public ResearchDetail ResearchDetail;

        public HorizontalLayoutGroup HorizontalLayoutGroup;
        public RectTransform ContentPanel;
        public ScrollRect ScrollRect;

        public ContentPanel ResearchContent;

        [Header("Research tabs")]
        public VisibilityPanel ContractResearch;

        public VisibilityPanel AutomationResearch;
        public VisibilityPanel ControlsResearch;
        public VisibilityPanel InterfaceResearch;

        [Header("Research tab buttons")]
        public MultiTargetButton ContractResearchButton;

        public MultiTargetButton AutomationResearchButton;
        public MultiTargetButton ControlsResearchButton;
        public MultiTargetButton InterfaceResearchButton;

        private MultiTargetButton[] buttons;
        private bool inEditor;
        private VisibilityPanel activeResearchPanel;

        protected override void Awake()
        {
            base.Awake();

            // Used only by HideAll, to clear every tab button's highlight.
            buttons = new[]
            {
                AutomationResearchButton, ContractResearchButton, ControlsResearchButton, InterfaceResearchButton
            };

            // Both subscriptions are removed again in OnDestroy.
            Deps.EventManager.CloseAllPanels += Deactivate;
            Deps.EventManager.StartingResearchStateChanged += PopulateResearchPanel;
            
            inEditor = Deps.CurrentMode == GameMode.Editor;
            // Contracts is the tab shown first.
            ShowContractsCategory();
        }

        protected override void OnShow()
        {
            base.OnShow();
            if (activeResearchPanel != null)
            {
                // Re-shows the remembered tab only while the content is still small.
                // (100,100).sqrMagnitude is 20000, so a sizeDelta of (120,80), giving 14400 + 6400
                // = 20800, skips the call, while (100,50), giving 12500, makes it.
                if (ResearchContent.RectTransform.sizeDelta.sqrMagnitude <= new Vector2(100,100).sqrMagnitude)
                {
                    ResearchContent.ShowContent(activeResearchPanel);
                }
            }
            // Paired with ResumeTime in Deactivate; in the editor time is neither paused nor
            // resumed.
            if (!inEditor) Deps.GameControllers.TimeController.PauseTime();
        }

        private void PopulateResearchPanel()
        {
            // Nothing is built without a current level for the active mode; CreateItems reads
            // Deps.LevelController.CurrentLevel for the scoring model.
            if (inEditor && Deps.EditorController.LevelController.CurrentLevel == null) return;
            if (Deps.CurrentMode == GameMode.Play && Deps.LevelController.CurrentLevel == null) return;
            StartCoroutine(PopulateResearchPanelAsync());
        }

        private IEnumerator PopulateResearchPanelAsync()
        {
            // Tabs are rebuilt one after another, each CreateItems finishing, possibly over
            // several frames, before the next starts.
            yield return CreateItems(ResearchController.ResearchCategory.Contracts, ContractResearch);
            yield return CreateItems(ResearchController.ResearchCategory.Automation, AutomationResearch);
            yield return CreateItems(ResearchController.ResearchCategory.Controls, ControlsResearch);
            yield return CreateItems(ResearchController.ResearchCategory.Interface, InterfaceResearch);
        }

        private void OnDestroy()
        {
            Deps.EventManager.CloseAllPanels -= Deactivate;
            Deps.EventManager.StartingResearchStateChanged -= PopulateResearchPanel;
        }

        private IEnumerator CreateItems(ResearchController.ResearchCategory category, VisibilityPanel categoryHolder)
        {
            var researchItems = Deps.ResearchController.GetResearchItemsByCategory(category).ToList();
            
            // Maps a shown item's Id to the children holder created under it; skipped items never
            // get an entry.
            var researchHolders =
                new Dictionary<string, ResearchChildrenHolder>();
            // Collects, per children holder, the item holders placed in it in instantiation order,
            // for the sibling marking at the end.
            var researchHoldersItems =
                new Dictionary<ResearchChildrenHolder, List<ResearchItemHolder>>();

            foreach (Transform child in categoryHolder.transform)
            {
                // Clears the previous build; Unity's Destroy takes effect at the end of the frame,
                // not immediately.
                Destroy(child.gameObject);
            }

            var scoringModel = Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel;
            foreach (var item in researchItems)
            {
                // Outside the editor, locked items are hidden, except those locked only for the
                // demo.
                if (!inEditor && item.Locked && item.LockedReason != ResearchController.ResearchLockedReason.Demo)
                {
                    continue;
                }

                // Items not relevant outside endless appear only under the Economy scoring model.
                if (scoringModel != Level.ScoringModel.Economy && !item.RelevantOutsideEndless)
                {
                    continue;
                }

                // Wait until next frame to continue instantiating new items
                if (IsEnoughForFrame)
                {
                    yield return null;
                }

                var hideTreeLine = false;
                var parent = categoryHolder.transform;
                // Stays empty unless the item is re-attached to its grandparent, in which case it
                // holds that grandparent's Id for the sibling list lookup below.
                var parentId = string.Empty;

                if (item.Parent != null)
                {
                    var parentItem =
                        researchItems.FirstOrDefault(i => i.Id == item.Parent);

                    // hideTreeLine ends up true exactly when the parent is in this category but
                    // was skipped by one of the filters above, so it has no holder of its own.
                    if (scoringModel != Level.ScoringModel.Economy)
                    {
                        hideTreeLine = parentItem is { RelevantOutsideEndless: false } ||
                                       (!inEditor && parentItem is { Locked: true } &&
                                        parentItem.LockedReason != ResearchController.ResearchLockedReason.Demo);
                    }
                    else if (!inEditor)
                    {
                        // if parent is locked and not for demo, then this is a child that being displayed on a later necessary level for our level
                        hideTreeLine = parentItem is { Locked: true } &&
                                       parentItem.LockedReason != ResearchController.ResearchLockedReason.Demo;
                    }
                    
                    if (hideTreeLine)
                    {
                        // Bridges one missing level. With A > B > C and B skipped, C goes into A's
                        // children holder, parentId becomes A and the tree line is drawn again. If
                        // A was skipped too, C stays at the tab root with its line hidden.
                        if (parentItem is { Parent: not null } && researchHolders.ContainsKey(parentItem.Parent))
                        {
                            parentId = parentItem.Parent;
                            parent = researchHolders[parentId].transform;
                            hideTreeLine = false;
                        }
                    }
                    else
                    {
                        // Relies on each parent coming earlier in researchItems than its children;
                        // otherwise the parent has no entry yet and this lookup throws
                        // KeyNotFoundException.
                        parent = researchHolders[item.Parent].transform;
                    }
                }

                var holderItem = Instantiate(ItemHolder, parent, false);

                NewItem(holderItem, item, hideTreeLine);

                if (item.Parent != null && !hideTreeLine)
                {
                    // Root items, and items left at the tab root with a hidden line, join no
                    // sibling list.
                    researchHoldersItems[researchHolders[parentId.IsNullOrEmpty() ? item.Parent : parentId]].Add(holderItem);
                }

                // Every shown item gets its own children holder, even when none of its children
                // are shown; such holders later get SetCount(0).
                var childrenHolder = Instantiate(ChildrenHolder, holderItem.transform, false);
                researchHolders[item.Id] = childrenHolder;
                researchHoldersItems[childrenHolder] = new List<ResearchItemHolder>();
            }

            foreach (var keyValue in researchHoldersItems)
            {
                // Each holder learns its child count, zero included.
                keyValue.Key.SetCount(keyValue.Value.Count);
                if (keyValue.Value.Count == 0)
                {
                    continue;
                }

                // because we are skipping some of the items, there are cases that parent Holder has just one children, but it is not the only one of its own parent, thus wrongly draw dots.
                if (keyValue.Value.Count == 1)
                {
                    keyValue.Value[0].SetAlone();
                    continue;
                }

                // With two or more children all are set to middle first, then the first and last
                // are overridden, so three children read first, middle, last.
                foreach (var child in keyValue.Value)
                {
                    child.SetMiddle();
                }

                keyValue.Value.First().SetFirst();
                keyValue.Value.Last().SetLast();
            }
        }

        private void NewItem(ResearchItemHolder holderParent, ResearchController.ResearchItem item, bool parentHidden)
        {
            // A hidden tree line is passed on as a null parent.
            holderParent.SetParent(parentHidden ? null : item.Parent);

            // Editor mode instantiates a separate item prefab.
            var researchItem = Instantiate(inEditor ? EditorResearchPanelItemPrefab : ResearchPanelItemPrefab, holderParent.transform, false);
            researchItem.Item = item;
            // Back reference that ResearchPanelItem uses to reach ResearchDetail.
            researchItem.ResearchPanel = this;
        }

        /// <summary>
        /// Resets every tab, every button highlight and the detail view before a single category is
        /// shown.
        /// </summary>
        private void HideAll()
        {
            ResearchContent.HideAll();
            foreach (var b in buttons)
            {
                b.ClearHighlight();
            }

            ResearchDetail.HideDetail();
        }

        public void ShowContractsCategory()
        {
            HideAll();
            ResearchContent.ShowContent(ContractResearch);
            ContractResearchButton.Highlight();
            // Remembered so OnShow can redisplay this tab.
            activeResearchPanel = ContractResearch;
        }

        public void ShowAutomationCategory()
        {
            HideAll();
            ResearchContent.ShowContent(AutomationResearch);
            AutomationResearchButton.Highlight();
            activeResearchPanel = AutomationResearch;
        }

        public void ShowControlCategory()
        {
            HideAll();
            ResearchContent.ShowContent(ControlsResearch);
            ControlsResearchButton.Highlight();
            activeResearchPanel = ControlsResearch;
        }

        public void ShowInterfaceCategory()
        {
            HideAll();
            ResearchContent.ShowContent(InterfaceResearch);
            InterfaceResearchButton.Highlight();
            activeResearchPanel = InterfaceResearch;
        }

        private IEnumerator MoveScroll(ResearchPanelItem item)
        {
            // Forces a layout pass so the positions read below reflect the newly shown tab and
            // detail.
            Canvas.ForceUpdateCanvases();
            // Converts the content's and the item's world positions into the ScrollRect's local
            // space and assigns their difference as the content's anchored position.
            ContentPanel.anchoredPosition =
                (Vector2)ScrollRect.transform.InverseTransformPoint(ContentPanel.position) -
                (Vector2)ScrollRect.transform.InverseTransformPoint(item.transform.position);
            yield return new WaitForEndOfFrame();
            // Movement goes back to Elastic one frame after the jump; ShowResearchLate switched it
            // to Clamped before calling this.
            ScrollRect.movementType = ScrollRect.MovementType.Elastic;
        }

        public void ShowResearch(ResearchController.ResearchItem researchToShow)
        {
            StartCoroutine(ShowResearchLate(researchToShow));
        }

        private IEnumerator ShowResearchLate(ResearchController.ResearchItem researchToShow)
        {
            yield return new WaitForEndOfFrame();
            switch (researchToShow.Category)
            {
                case ResearchController.ResearchCategory.Automation:
                    ShowAutomationCategory();
                    break;
                case ResearchController.ResearchCategory.Contracts:
                    ShowContractsCategory();
                    break;
                case ResearchController.ResearchCategory.Controls:
                    ShowControlCategory();
                    break;
                case ResearchController.ResearchCategory.Interface:
                    ShowInterfaceCategory();
                    break;
            }

            // The tab must be shown first because GetComponentsInChildren without includeInactive
            // skips inactive objects, so items of hidden tabs would not be found.
            yield return new WaitForEndOfFrame();
            var researchItems = GetComponentsInChildren<ResearchPanelItem>();
            foreach (var researchItem in researchItems)
            {
                // Every matching item gets the detail and the scroll, not just the first.
                if (researchItem.Item.Equals(researchToShow))
                {
                    ResearchDetail.ShowResearch(researchItem);
                    yield return new WaitForEndOfFrame();

                    ScrollRect.movementType = ScrollRect.MovementType.Clamped;
                    yield return MoveScroll(researchItem);
                }
            }
        }

        public ResearchPanelItem GetResearchPanelItem(ResearchController.ResearchItem researchItem)
        {
            var researchItems = GetComponentsInChildren<ResearchPanelItem>();

            // Returns null when no active item matches, for example when the item's tab is hidden.
            return researchItems.FirstOrDefault(researchPanelItem =>
                Equals(researchPanelItem.Item, researchItem));
        }

        /// <summary>
        /// Handler for CloseAllPanels; outside the editor it resumes the time that OnShow paused.
        /// </summary>
        private void Deactivate()
        {
            if (!inEditor) Deps.GameControllers.TimeController.ResumeTime();
            Hide();
        }
    }
}
