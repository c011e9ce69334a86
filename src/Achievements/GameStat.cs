/*
 * Keeps a game stat in local PlayerSettings and in Steam, with a non-generic base that lets stats
 * of any value type be listed and driven alike. The typed subclass holds current, default, min and
 * max values and turns update, increase, complete, reset and load requests into a new
 * CurrentValue. StoreStat then writes that value locally. When a Steam client is valid, it also
 * writes it to Steam and follows with a stats upload. Subclasses supply only the four storage
 * calls and the increment.
 */
using System;
using Game.Context;
using Steamworks;

namespace Game.Achievements
{
    /// <summary>
    /// Base wrapper class for any stat that is saved in PlayerSettings. It will attempt to compare the value in Steam
    /// Stats with the value from PlayerSettings and choose the greater value.
    /// </summary>
    public abstract class GameStat
    {
        public readonly string Id;
        public AchievementController.StatIdentifier StatIdentifier;
        public GameStat(string id, AchievementController.StatIdentifier statIdentifier)
        {
            Id = id;
            StatIdentifier = statIdentifier;
        }

        public abstract void CompleteStat();
        public abstract void ResetStat();
        public abstract void LoadStat();
        public abstract bool PassedCompletionValue(IComparable achievementCompletionValue);
    }
    
    public abstract class GameStat<T> : GameStat where T : IStatValue
    {
        public T CurrentValue;
        public T DefaultValue;
        public T MinValue;
        public T MaxValue;

        protected abstract T GetStoredValue();
        protected abstract void StoreValue(T value);

        protected abstract T GetExternallyStoredValue();
        protected abstract void StoreValueExternally(T value);
        
        protected abstract void IncreaseValueOfStat(T increment);
        
        public GameStat(string id, AchievementController.StatIdentifier statIdentifier, T defaultValue, T minValue, T maxValue) : base(id, statIdentifier)
        {
            CurrentValue = defaultValue;
            DefaultValue = defaultValue;
            MinValue = minValue;
            MaxValue = maxValue;
        }
        
        /// <summary>
        /// Only moves up: the call is ignored when CurrentValue is already at MaxValue or when
        /// newValue is lower, and the value is clamped to MaxValue otherwise. With current 5 and
        /// max 10, 12 stores 10 and 3 is dropped.
        /// </summary>
        public void UpdateStat(T newValue)
        {
            if (CurrentValue.CompareTo(MaxValue) == 0 || newValue.CompareTo(CurrentValue) < 0)
            {
                return;
            }

            CurrentValue = newValue.CompareTo(MaxValue) < 0 ? newValue : MaxValue;
            StoreStat(CurrentValue);
        }
        
        public void IncreaseStat(T increment)
        {
            if (CurrentValue.CompareTo(MaxValue) == 0)
            {
                return;
            }

            IncreaseValueOfStat(increment);
            // Clamps after the subclass adds; with current 8, max 10 and increment 5, the sum 13
            // becomes 10.
            CurrentValue = CurrentValue.CompareTo(MaxValue) > 0 ? MaxValue : CurrentValue;
            StoreStat(CurrentValue);
        }
        
        protected void StoreStat(T newValue)
        {
            StoreValue(newValue);
            if (SteamClient.IsValid) // syncing has no sense if user is not logged in
            {
                StoreValueExternally(newValue);
                Game.Context.Ctx.Deps.SteamController.StoreUserStats();
            }
        }
        
        public override void CompleteStat()
        {
            if (CurrentValue.CompareTo(MaxValue) == 0)
            {
                return;
            }
            CurrentValue = MaxValue;
            StoreStat(CurrentValue);
        }
            
        /// <summary>
        /// Writes even when the value is already at the default.
        /// </summary>
        public override void ResetStat()
        {
            CurrentValue = DefaultValue;
            StoreStat(CurrentValue);
        }
            
        public override void LoadStat()
        {
            var valueInSteam = GetExternallyStoredValue();
            var valueInSettings = GetStoredValue();
            // Keeps the greater of the two sources, and ties go to settings. Writing the value
            // back brings both sides level; for example, Steam 7 and settings 4 stores 7 locally.
            CurrentValue = valueInSteam.CompareTo(valueInSettings) > 0 ? valueInSteam : valueInSettings;
            StoreStat(CurrentValue);
        }
    }
}
