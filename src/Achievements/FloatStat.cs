/*
 * Wraps a float stat as a comparable value and keeps it in two places: PlayerSettings locally and
 * Steam user stats externally. FloatStatVal holds the number. FloatStat plugs it into the
 * GameStat<T> cycle of load, increase, clamp and store, reading and writing by the stat's Id.
 */
using System;
using Game.Context;
using Steamworks;

namespace Game.Achievements
{
    /// <summary>
    /// Mutable holder: Add changes the instance in place, so every reference to the same instance
    /// sees the new value.
    /// </summary>
    public class FloatStatVal : IStatValue<float>
    {
        private float value;
        public float Value => value;
        
        /// <summary>
        /// Protected, so outside code goes through Of while subclasses can still call it.
        /// </summary>
        protected FloatStatVal(float val)
        {
            value = val;
        }

        public static FloatStatVal Of(float value)
        {
            return new FloatStatVal(value);
        }

        public void Add(float incrementValue)
        {
            value += incrementValue;
        }

        /// <summary>
        /// A FloatStatVal is compared by its Value. Anything else is unboxed as a float, so a boxed
        /// int or double throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return obj is FloatStatVal castObj
                ? Value.CompareTo(castObj.Value)
                : Value.CompareTo((float)obj);
        }
    }
    
    public class FloatStat : GameStat<IStatValue<float>>
    {
        public FloatStat(
            string id, 
            AchievementController.StatIdentifier statIdentifier, 
            float defaultValue, float minValue, float maxValue
        ) : base(id, statIdentifier, FloatStatVal.Of(defaultValue), FloatStatVal.Of(minValue), FloatStatVal.Of(maxValue))
        {
        }
        
        protected override IStatValue<float> GetStoredValue() => FloatStatVal.Of(PlayerSettings.GetStatFloat(Id));
        protected override IStatValue<float> GetExternallyStoredValue() => FloatStatVal.Of(SteamUserStats.GetStatFloat(Id));
        protected override void StoreValue(IStatValue<float> value) => PlayerSettings.SetStatFloat(Id, value.Value);
        
        protected override void StoreValueExternally(IStatValue<float> value) => SteamUserStats.SetStat(Id, value.Value);

        /// <summary>
        /// Replaces CurrentValue with a new object, so the default it may share is left as it is.
        /// The base class clamps it to MaxValue afterwards.
        /// </summary>
        protected override void IncreaseValueOfStat(IStatValue<float> increment) => CurrentValue = FloatStatVal.Of(CurrentValue.Value + increment.Value);

        /// <summary>
        /// True when the current value is at or above the argument; for example, 3.5f against 3.5f
        /// gives true.
        /// </summary>
        public override bool PassedCompletionValue(IComparable achievementCompletionValue) =>
            CurrentValue.CompareTo(achievementCompletionValue) >= 0;
    }
}
