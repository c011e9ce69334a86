/*
 * Holds an int for the achievement stat methods, for example UpdateStat with IntStatVal.Of(3).
 */
using System;

namespace Game.Achievements
{
    /// <inheritdoc cref="IStatValue{T}"/>
    public class IntStatVal : IStatValue<int>
    {
        private int value;
        public int Value => value;

        protected IntStatVal(int val)
        {
            value = val;
        }

        public static IntStatVal Of(int value)
        {
            return new IntStatVal(value);
        }

        public void Add(int incrementValue)
        {
            value += incrementValue;
        }

        public int CompareTo(object obj)
        {
            // Other objects are unboxed to int, so a non-int throws InvalidCastException and null
            // throws NullReferenceException.
            if (obj is not IntStatVal statVal)
                return Value.CompareTo((int)obj);

            return Value.CompareTo(statVal.Value);
        }
    }
}
