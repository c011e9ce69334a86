/*
 * Keeps a UI list of item panels in step with a sequence of items. It reuses existing child
 * panels, hides surplus ones and creates new ones from a prefab when the items outnumber them.
 * Subclasses supply the items and the prefab, and OnUiUpdate polls them on one frame in twenty,
 * staggered across panels by a shared counter. In manual layout the vertical layout group is
 * disabled, and each panel is placed by index from the first created panel's height plus spacing,
 * with the list's preferred height set to match. Panels not marked Managed are left alone and
 * moved after the managed rows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Controller;
using Utils;
using UnityEngine;
using UnityEngine.UI;
using Game.Hud.LeftPanel;

namespace Game.Hud {
    public class AbstractListHelper {
        public const int MaxFrameCounter = 20;
        private static int UpdateFrameCounter = 0;

        /// <summary>
        /// Post-increment returns the old value, so successive callers get slots 0, 1, ..., 19, 0
        /// and so on. The counter is static and shared by every panel type, so the 21st panel gets
        /// slot 0 again.
        /// </summary>
        public static int NextUpdateFrame => UpdateFrameCounter++ % MaxFrameCounter;
    }
    
    /// <summary>
    /// Subclasses implement GetItems and GetItemPrefab and may override ItemsLoaded, SetItem,
    /// CreateItemPanel and ManualLayout.
    /// </summary>
    public abstract class AbstractListPanel<TItem, TItemPanel> : AbstractUiView where TItemPanel : AbstractListPanelItem<TItem> {
        // true = updateItems is called automatically, false = has to be called manually
        protected bool AutomaticUpdate = true;
        /// <summary>
        /// Last sequence applied. The next sequence is compared against it to skip redundant work,
        /// and Clear resets it to null so the next update rebuilds.
        /// </summary>
        protected IEnumerable<TItem> Items;
        /// <summary>
        /// When true, OnShow loads through the coroutine path with the loading indicator instead of
        /// updating synchronously.
        /// </summary>
        protected bool LazyInitiated = false;
        /// <summary>
        /// When true, hiding the panel applies an empty list, which hides every managed item panel.
        /// </summary>
        protected bool ClearOnClose = false;

        public Transform ItemList;
        public Transform ZeroContent;
        public Transform LoadingContent;
        
        private bool evenItem;
        private ScrollRect scrollRect;
        private VerticalLayoutGroup verticalLayoutGroup;
        private LayoutElement layoutElement;
        private float itemSpacing;
        private bool verticalScrollBarActive;
        private bool horizontalScrollBarActive;
        /// <summary>
        /// Taken from the first panel NewItem creates. Until then it is zero, so rows are spaced
        /// only by itemSpacing.
        /// </summary>
        private Vector2 itemSize = Vector2.zero;
        /// <summary>
        /// Frame slot in 0..19 on which OnUiUpdate runs its checks. A negative value set before
        /// Start is kept and makes the checks run every frame.
        /// </summary>
        protected int updateFrame;

        protected abstract IList<TItem> GetItems();
        protected abstract TItemPanel GetItemPrefab();
        
        protected virtual bool ManualLayout => true;
        
        protected override void Awake() {
            base.Awake();
            
            scrollRect = GetComponentInChildren<ScrollRect>();
            
            // In manual mode PositionItem places the rows, so the layout group must not position
            // them as well.
            if (ManualLayout) {
                // manual layout
                verticalLayoutGroup = ItemList.GetComponent<VerticalLayoutGroup>();
                if (verticalLayoutGroup != null) {
                    // The group is disabled so it stops moving children, and zero offsets make the
                    // list fill its parent rect.
                    verticalLayoutGroup.enabled = false;
                    ((RectTransform) ItemList).offsetMax = Vector2.zero;
                    ((RectTransform) ItemList).offsetMin = Vector2.zero;
                    // The group's spacing is still read so manual rows keep the gap set in the
                    // editor.
                    itemSpacing = verticalLayoutGroup.spacing;
                } else {
                    // Fallback gap between rows when the list has no layout group.
                    itemSpacing = 2f;
                }

                // In manual mode the list reports its total height through this element's
                // preferred height, so it is added if missing.
                layoutElement = ItemList.GetComponent<LayoutElement>();
                if (layoutElement == null) {
                    layoutElement = ItemList.gameObject.AddComponent<LayoutElement>();
                }
            }

            // Empties the list when the board is cleared. OnDestroy removes the handler so a
            // destroyed panel is not called.
            Deps.EventManager.BoardCleared += Clear;
        }

        private void OnDestroy() {
            Deps.EventManager.BoardCleared -= Clear;
        }

        private void Start() {
            // Panels that chose a negative slot keep it and are checked every frame.
            if (updateFrame >= 0) {
                updateFrame = AbstractListHelper.NextUpdateFrame;
            }
        }

        protected override void OnShow() {
            // ZeroContent should be hidden up until it is updated
            if (ZeroContent != null) {
                ZeroContent.gameObject.SetActiveWithCheck(false);
            }

            // Eager panels update synchronously and forced, so every row gets SetItem again even
            // when the items are unchanged.
            if (!LazyInitiated) {
                if (LoadingContent != null) {
                    LoadingContent.gameObject.SetActiveWithCheck(false);
                }
                UpdateNow(true);
            } else {
                // Lazy panels wait for their items in a coroutine.
                UpdateNowAsync();
            }
        }
        
        protected override void OnHide() {
            // An empty list leaves no item for any managed panel, so all of them are hidden.
            if (ClearOnClose) {
                UpdateItems(new List<TItem>(), true);
            }
        }


        protected override void OnUiUpdate() {
            // Stagger checks with up to 20 other panels
            if (updateFrame < 0 || (UnityEngine.Time.frameCount % AbstractListHelper.MaxFrameCounter) == this.updateFrame) { 
                
                // Check whether the scrollbar has changed. In that case, update the list - otherwise an error will cause the list to be uninitiated
                bool scrollBarStateChanged = false;
                // Only scrollbars that are not permanent can change visibility. A missing
                // horizontal scrollbar counts as inactive.
                if (scrollRect != null) {
                    if (scrollRect.verticalScrollbarVisibility != ScrollRect.ScrollbarVisibility.Permanent &&
                        scrollRect.verticalScrollbar.isActiveAndEnabled != verticalScrollBarActive) {
                            scrollBarStateChanged = true;
                            verticalScrollBarActive = scrollRect.verticalScrollbar.isActiveAndEnabled;
                        }
                    
                    if (scrollRect.horizontalScrollbarVisibility != ScrollRect.ScrollbarVisibility.Permanent &&
                        (scrollRect.horizontalScrollbar?.isActiveAndEnabled ?? false) != horizontalScrollBarActive) {
                            scrollBarStateChanged = true;
                            horizontalScrollBarActive = scrollRect.horizontalScrollbar?.isActiveAndEnabled ?? false;
                        }
                }
                
                // Re-runs the layout group's calculation and layout immediately so the children
                // follow the new scrollbar state.
                if (scrollBarStateChanged && verticalLayoutGroup != null) {
                    verticalLayoutGroup.CalculateLayoutInputHorizontal();
                    verticalLayoutGroup.CalculateLayoutInputVertical();
                    verticalLayoutGroup.SetLayoutHorizontal();
                    verticalLayoutGroup.SetLayoutVertical();
                }
                
                // Polled on every check slot; UpdateItems skips the panel work when the sequence
                // has not changed.
                if (AutomaticUpdate && ItemsLoaded()) {
                    UpdateNow();
                }
            }
        }

        public void UpdateNow(bool force = false) {
            var items = GetItems();
            UpdateItems(items, force);
        }

        /// <summary>
        /// The loading indicator shows only for lazy panels and is hidden again when the coroutine
        /// finishes.
        /// </summary>
        public void UpdateNowAsync(bool force = false) {
            if (LoadingContent != null) {
                LoadingContent.gameObject.SetActive(LazyInitiated);
            }
            StartCoroutine(UpdateNowAsyncInternal(force));
        }

        /// <summary>
        /// Waits one frame, then until ItemsLoaded is true with a 30 second limit, and then
        /// updates.
        /// </summary>
        protected virtual IEnumerator UpdateNowAsyncInternal(bool force) {
            yield return null;
            yield return new WaitUntilWithTimeout(ItemsLoaded, 30f);

            UpdateNow(force);
            
            if (LoadingContent != null) {
                LoadingContent.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// Subclasses override this to hold off automatic and async updates until their data is
        /// ready.
        /// </summary>
        protected virtual bool ItemsLoaded() {
            return true;
        }

        protected virtual void SetItem(TItemPanel panelItem, TItem item, bool evenItem) {
            panelItem.SetItem(item, evenItem);
        }

        /// <summary>
        /// Walks the child panels in sibling order and pairs each managed panel with the next item.
        /// Surplus panels are hidden, and items left over after the children run out get new
        /// panels. For example, 3 managed panels and 5 items reuse rows 0 to 2 and create rows 3
        /// and 4, while 1 item hides the second and third panels.
        /// </summary>
        public void UpdateItems(IList<TItem> newItems, bool force = false) {
            int newActiveItemsCount = 0;
            
            // Without force, an element-wise equal sequence skips all panel work, but Items is
            // still replaced at the end.
            if (force || Items == null || !Items.SequenceEqual(newItems)) {
                var noItems = true;

                var itemsEnumerator = newItems.GetEnumerator();
                var transformsToMove = new List<Transform>();
                
                // Parity restarts so the first shown row is always odd.
                evenItem = false;

                foreach (Transform child in ItemList) {
                    var panel = child.GetComponent<TItemPanel>();
                    
                    // Children without the panel component are ignored here.
                    if (panel == null) {
                        continue;
                    }
                    
                    if (!panel.Managed) {
                        // this is an item panel which is not managed by the updates - ie. a member of the scroller but it is always visible
                        transformsToMove.Add(child);
                        continue;
                    }

                    // The items have run out: this surplus panel is hidden but kept for reuse.
                    if (!itemsEnumerator.MoveNext()) {
                        if (panel.IsShownSelf()) {
                            panel.Hide();
                        }

                        continue;
                    }

                    if (!panel.IsShown()) {
                        panel.Show();
                    }

                    noItems = false;

                    // update only if items differ (another optimization)

                    bool updateItemPanel = force || itemsEnumerator.Current != null && !itemsEnumerator.Current.Equals(panel.Item);
                    // Because of the null check above, a null item keeps the panel's previous
                    // content unless the update is forced.
                    if (updateItemPanel) {
                        SetItem(panel, itemsEnumerator.Current, evenItem);
                    }

                    PositionItem(panel, newActiveItemsCount);

                    newActiveItemsCount++;
                    // Parity flips only for shown rows, so hidden panels do not break the
                    // alternation.
                    evenItem = !evenItem;
                }
                
                // Items beyond the existing children get fresh panels, and NewItem flips the
                // parity itself.
                while (itemsEnumerator.MoveNext()) {
                    noItems = false;
                    var newItemPanel = NewItem(itemsEnumerator.Current);
                    PositionItem(newItemPanel, newActiveItemsCount);
                    newActiveItemsCount++;
                    newItemPanel.Show();
                }
                
                // Moving unmanaged panels to the end keeps them after all managed rows, including
                // ones just created.
                foreach (var tr in transformsToMove) {
                    tr.SetAsLastSibling();
                }
                
                itemsEnumerator.Dispose();

                if (ZeroContent != null) {
                    // noItems is still true when no managed panel was shown and no new one was
                    // created.
                    ZeroContent.gameObject.SetActiveWithCheck(noItems);
                }
                
                // Each row takes the item height plus spacing; for example, 4 rows of height 30
                // with spacing 2 give 128.
                if (ManualLayout) {
                    // we have to set Items list height
                    layoutElement.preferredHeight = newActiveItemsCount * (itemSize.y + itemSpacing);
                    
                    // add custom Items not managed by updater (such as hero panel)
                    if (transformsToMove.Count > 0) {
                        // Only active unmanaged panels add their own height plus one spacing.
                        transformsToMove.ForEach(item => {
                            if (item.gameObject.activeSelf) {
                                layoutElement.preferredHeight += ((RectTransform) item).sizeDelta.y + itemSpacing;
                            }
                        });
                    }
                }
            }

            // Kept as given, so a later sequence is compared against this one.
            Items = newItems;
        }

        /// <summary>
        /// Rows stack downward from the top. Row 2 with height 30 and spacing 2 sits at y = -64.
        /// </summary>
        protected void PositionItem(TItemPanel item, int yIndex) {
            if (!ManualLayout) {
                return;
            }
            
            // The RectTransform is looked up once and cached on the panel.
            if (item.RectTransform == null) {
                item.RectTransform = item.transform as RectTransform;
            }
            
            item.RectTransform.anchoredPosition = new Vector2(0, -itemSize.y * yIndex - yIndex * itemSpacing);
        }

        public void ScrollToBottom() {
            StartCoroutine(scrollRect.ScrollToBottomNextFrame());
        }
        
        protected virtual TItemPanel CreateItemPanel() {
            return Instantiate(GetItemPrefab(), ItemList);
        }

        /// <summary>
        /// Creates and fills a panel, then gives it a top-left pivot and anchors spanning the full
        /// width along the top edge. PositionItem places it afterwards.
        /// </summary>
        private TItemPanel NewItem(TItem item) {
            var itemPanel = CreateItemPanel();

            SetItem(itemPanel, item, evenItem);
            evenItem = !evenItem;

            // position item
            var ur = new Vector2(0, 1);
            itemPanel.RectTransform.pivot = ur;
            itemPanel.RectTransform.anchorMax = Vector2.one;
            itemPanel.RectTransform.anchorMin = ur;
            itemPanel.RectTransform.anchoredPosition = Vector2.zero;
            // The first panel created sets the row height used for every later row.
            if (itemSize.Equals(Vector2.zero)) {
                itemSize = itemPanel.RectTransform.sizeDelta;
            }

            return itemPanel;
        }

        /// <summary>
        /// Destroys managed panels and children without the panel component, and keeps unmanaged
        /// ones. Items is cleared so the next update rebuilds.
        /// </summary>
        public virtual void Clear() {
            if (ItemList == null) {
                return;
            }

            foreach (Transform tr in ItemList) {
                var itemPanel = tr.GetComponent<TItemPanel>();
                if (itemPanel == null || itemPanel.Managed) {
                    Destroy(tr.gameObject);
                }
            }

            Items = null;
        }

        /// <summary>
        /// Coroutine that turns the layout group on for one frame so it lays out its children once,
        /// then turns it off again. Does nothing if the group is already enabled.
        /// </summary>
        public IEnumerator ManualRefreshLayoutGroup() {
            if (!verticalLayoutGroup.enabled) {
                verticalLayoutGroup.enabled = true;
                yield return null;
                verticalLayoutGroup.enabled = false;
            }
        }
    }
}
