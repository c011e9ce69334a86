/*
 * Int counterpart of FloatStat: the same GameStat<T> cycle, reading and writing the stat's Id
 * through PlayerSettings int calls locally and Steam user stats externally.
 */
using System;
using Game.Context;
using Steamworks;

namespace Game.Achievements
{
    public class IntStat : GameStat<IStatValue<int>>
    {
        public IntStat(
            string id, 
            AchievementController.StatIdentifier statIdentifier, 
            int defaultValue, int minValue, int maxValue
        ) : base(id, statIdentifier, IntStatVal.Of(defaultValue), IntStatVal.Of(minValue), IntStatVal.Of(maxValue))
        {
        }
        
        protected override IStatValue<int> GetStoredValue() => IntStatVal.Of(PlayerSettings.GetStatInt(Id));
        protected override IStatValue<int> GetExternallyStoredValue() => IntStatVal.Of(SteamUserStats.GetStatInt(Id));
        protected override void StoreValue(IStatValue<int> value) => PlayerSettings.SetStatInt(Id, value.Value);
        
        protected override void StoreValueExternally(IStatValue<int> value) => SteamUserStats.SetStat(Id, value.Value);
        
        /// <summary>
        /// Assigns the result of IntStatVal.Of for the sum instead of changing CurrentValue in
        /// place. IncreaseStat in the base class clamps and stores it afterwards.
        /// </summary>
        protected override void IncreaseValueOfStat(IStatValue<int> increment) => CurrentValue = IntStatVal.Of(CurrentValue.Value + increment.Value);
        
        /// <summary>
        /// The comparison is left to IntStatVal's CompareTo.
        /// </summary>
        public override bool PassedCompletionValue(IComparable achievementCompletionValue) =>
            CurrentValue.CompareTo(achievementCompletionValue) >= 0;
    }
}
