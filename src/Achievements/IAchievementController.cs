/*
 * Declares achievement and stat handling: two dictionaries keyed by AchievementController's nested
 * identifier enums, methods to unlock, show and query achievements, and methods to complete,
 * reset, increase or update stats. The generic stat methods accept any value type constrained to
 * IStatValue, so each stat can carry its own comparable value kind.
 */
using Game.Achievements;
using System.Collections.Generic;

namespace Game.Achievements
{
    public interface IAchievementController
    {
        Dictionary<AchievementController.AchievementIdentifier, Achievement> Achievements { get; }
        Dictionary<AchievementController.StatIdentifier, GameStat> Stats { get; }

        // Achievements
        void UnlockAchievement(AchievementController.AchievementIdentifier achievement);
        void ShowAchievementUnlockedPopup(Achievement achievement);
        bool IsAchievementUnlocked(AchievementController.AchievementIdentifier achievement);

        // Stats
        void CompleteStat(AchievementController.StatIdentifier statIdentifier);
        void ResetStat(AchievementController.StatIdentifier statIdentifier);
        public void IncreaseStat<T>(AchievementController.StatIdentifier statIdentifier, T amount)
            where T : IStatValue;
        public void UpdateStat<T>(AchievementController.StatIdentifier statIdentifier, T value)
            where T : IStatValue;
    }
}
