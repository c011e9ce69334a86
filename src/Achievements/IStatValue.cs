/*
 * Stat values are comparable, and the generic form adds a typed Value and an Add increment.
 */
using Game.Achievements;
using System;

namespace Game.Achievements
{
    public interface IStatValue : IComparable
    {
    }

    public interface IStatValue<T> : IStatValue, IComparable
    {
        public T Value { get; }

        public void Add(T incrementValue);
    }
}
