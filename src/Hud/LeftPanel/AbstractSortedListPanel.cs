/*
 * Adds column sorting and per-column text filters to a list panel. Subclasses supply a key
 * selector and a filter predicate for each column. ChangeOrder and SetFilter record the chosen
 * column, the direction and the filter texts, reset the header SortingIcons, and request a refresh
 * themselves when AutomaticUpdate is off. SortAndFilterEnumerable then applies that state to the
 * items as a deferred LINQ query. Clear puts everything back to the default column, ascending,
 * with no filters and empty input fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Utils;

namespace Game.Hud.LeftPanel
{
    public abstract class AbstractSortedListPanel<TItem, TItemPanel, TColumns>: 
        AbstractListPanel<TItem, TItemPanel>
        where TItemPanel: AbstractListPanelItem<TItem>
    {
        public enum OrderDirEnum
        {
            Asc,
            Desc,
        }
        
        /// <summary>
        /// The current sort column. ChangeOrder compares it with Equals to decide between flipping
        /// the direction and switching to another column.
        /// </summary>
        protected TColumns Order;
        protected OrderDirEnum OrderDir;
        
        /// <summary>
        /// Holds at most one filter text per column; blank text removes the entry instead of
        /// storing it.
        /// </summary>
        protected Dictionary<TColumns, string> Filters = new Dictionary<TColumns, string>();
        private SortingIcon[] icons;

        protected abstract TColumns DefaultColumn { get; }
        
        protected abstract Dictionary<TColumns, Func<TItem, object>> OrderDictionary { get; }
        protected abstract Dictionary<TColumns, Func<TItem, string, bool>> FilterDictionary { get; }

        protected override void Awake()
        {
            base.Awake();
            // Collected once here, so ResetIcons only reaches icons that are children of the panel
            // at Awake.
            icons = GetComponentsInChildren<SortingIcon>();
        }

        protected virtual void ClearFilters()
        {
            Filters.Clear();
            var inputs = GetComponentsInChildren<TMPro.TMP_InputField>();
            foreach (var t in inputs)
            {
                t.text = "";
            }
        }

        protected IEnumerable<TItem> SortAndFilterEnumerable(IEnumerable<TItem> enumerable)
        {
            // If the current column has no key selector, the input is returned unchanged, and the
            // filters are skipped as well.
            if (!OrderDictionary.ContainsKey(Order))
            {
                return enumerable;
            }
            if (OrderDir == OrderDirEnum.Asc)
            {
                // OrderBy is deferred; nothing is sorted until the caller enumerates the result.
                enumerable = enumerable.OrderBy(OrderDictionary[Order]);
            }
            else
            {
                enumerable = enumerable.OrderByDescending(OrderDictionary[Order]);
            }
            if (Filters.Count > 0)
            {
                foreach (KeyValuePair<TColumns, string> filterPair in Filters)
                {
                    if (FilterDictionary.ContainsKey(filterPair.Key))
                    {
                        // Each active filter adds another Where, so an item must match every
                        // filter. Each iteration captures its own filterPair, so each Where keeps
                        // its own column and text. The predicate is looked up in FilterDictionary
                        // when the query runs.
                        enumerable = enumerable.Where(item => FilterDictionary[filterPair.Key](item, filterPair.Value));
                    }
                }
            }
            return enumerable;
        }

        protected static void SwapOrderDir(ref OrderDirEnum orderDir)
        {
            if (orderDir == OrderDirEnum.Asc)
            {
                orderDir = OrderDirEnum.Desc;
            }
            else
            {
                orderDir = OrderDirEnum.Asc;
            }
        }

        private bool CheckEmptyFilter(TColumns column, string value)
        {
            if (value.IsNullEmptyOrWhiteSpace())
            {
                Filters.Remove(column);
                return true;
            }
            return false;
        }

        protected void SetFilter(TColumns column, string text)
        {
            // Example: typing "  " into a filter box removes that column's filter and refreshes,
            // rather than filtering on whitespace.
            if (CheckEmptyFilter(column, text))
            {
                if(!AutomaticUpdate) UpdateNowAsync();
                return;
            }
            if (Filters.ContainsKey(column))
            {
                Filters[column] = text;
            }
            else
            {
                Filters.Add(column, text);
            }
            if(!AutomaticUpdate) UpdateNowAsync();
        }

        protected void ChangeOrder(TColumns newOrder, SortingIcon icon)
        {
            // Clicking the active column again flips the direction, and a different column always
            // starts ascending. For example, clicking Name, Name, then Date gives Name Asc, Name
            // Desc, then Date Asc.
            if (Order.Equals(newOrder))
            {
                SwapOrderDir(ref OrderDir);
            }
            else
            {
                Order = newOrder;
                OrderDir = OrderDirEnum.Asc;
            }
            // All icons go back to neutral first, so only the clicked header shows a direction.
            ResetIcons();
            if (OrderDir == OrderDirEnum.Asc)
            {
                icon.Ascending();
            }
            else
            {
                icon.Descending();
            }
            if(!AutomaticUpdate) UpdateNowAsync();
        }

        protected void ResetOrder()
        {
            // Starts from the subclass's default column, ascending.
            Order = DefaultColumn;
            OrderDir = OrderDirEnum.Asc;
            ResetIcons();
            if(!AutomaticUpdate) UpdateNowAsync();
        }

        private void ResetIcons()
        {
            foreach (var t in icons)
            {
                t.Default();
            }
        }

        /// <summary>
        /// ClearFilters runs before ResetOrder, so any refresh that ResetOrder starts already sees
        /// no filters.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            ClearFilters();
            ResetOrder();
        }
    }
}
