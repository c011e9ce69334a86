/*
 * Holds an ordered list of enum values and one selected index, so a selection control can read and
 * set the selection by position. The list holds either every declared value of T in declaration
 * order or only the values the caller passes. SelectionChanged carries the newly selected value.
 */
using System;
using System.Collections.Generic;

namespace Game.Hud
{
    public class EnumAdapter<T> : ISingleSelectionAdapter where T : Enum
    {
        public event EventHandler<T> SelectionChanged;

        private readonly List<T> values = new List<T>();

        /// <summary>
        /// A value of -1 means nothing is selected. AnySelected tests for this, and Selected
        /// indexes the list directly, so it needs a selection first.
        /// </summary>
        private int selected = -1;

        public int Count => values.Count;

        public T Selected => values[selected];

        public bool AnySelected => selected > -1;

        public EnumAdapter()
        {
            foreach (object value in Enum.GetValues(typeof(T)))
            {
                values.Add((T) value);
            }
        }

        public EnumAdapter(params T[] enumValues)
        {
            foreach (T value in enumValues)
            {
                values.Add(value);
            }
        }

        public bool IsSelected(int indexOf)
        {
            return indexOf == selected;
        }

        public void SetSelected(int indexOf, bool fireEvent)
        {
            // Setting the index that is already selected returns early, so no event fires.
            if (selected == indexOf) return;

            selected = indexOf;

            if (fireEvent)
            {
                SelectionChanged?.Invoke(this, Selected);
            }
        }

        public void SetSelected(T enumValue, bool fireEvent)
        {
            // IndexOf finds the first position of the value, so a value passed twice to the
            // constructor maps to its first index.
            SetSelected(values.IndexOf(enumValue), fireEvent);
        }
    }
}
