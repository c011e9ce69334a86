/*
 * Achievement types that keep an unlock flag in step between local player settings and Steam. Only
 * Load assigns SteamAchievement, so Load must run before Unlock can reach Steam. Typed subclasses
 * add a completion value and a linked stat; manual ones link no stat.
 */
using System;
using Game.Context;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

namespace Game.Achievements
{
    /// <summary>
    /// Unlocked only by explicit calls to Unlock, since it links no stat.
    /// </summary>
    public class ManualAchievement : Achievement
    {
        public ManualAchievement(string id, AchievementController.AchievementIdentifier identifier) : base(id, identifier, AchievementController.StatIdentifier.None)
        {
        }
    }

    public class FloatAchievement : Achievement<float>
    {
        public FloatAchievement(string id, AchievementController.AchievementIdentifier identifier, float completionValue, AchievementController.StatIdentifier linkedStatId) : base(id, identifier, completionValue, linkedStatId)
        {
        }

        public override void Load()
        {
            // A missing stat is only logged; loading still goes ahead.
            if (LinkedStat == AchievementController.StatIdentifier.None) Debug.LogError("Float Achievement " + Id + " does not have a linked stat");
            base.Load();
        }
    }

    public class IntAchievement : Achievement<int>
    {
        public IntAchievement(string id, AchievementController.AchievementIdentifier identifier, int completionValue, AchievementController.StatIdentifier linkedStatId) : base(id, identifier, completionValue, linkedStatId)
        {
        }

        public override void Load()
        {
            if (LinkedStat == AchievementController.StatIdentifier.None) Debug.LogError("Int Achievement " + Id + " does not have a linked stat");
            base.Load();
        }
    }

    /// <summary>
    /// T must be IComparable so CompletionValue can be compared against a stat value of the same
    /// type.
    /// </summary>
    public class Achievement<T> : Achievement where T : IComparable
    {
        public readonly T CompletionValue;

        public Achievement(string id, AchievementController.AchievementIdentifier identifier, T completionValue, AchievementController.StatIdentifier linkedStatId = AchievementController.StatIdentifier.None) : base(id, identifier, linkedStatId)
        {
            CompletionValue = completionValue;
        }
    }

    public abstract class Achievement
    {
        public readonly AchievementController.StatIdentifier LinkedStat;
        public readonly string Id;
        public readonly AchievementController.AchievementIdentifier Identifier;
        public string Title;
        public string Description;
        public bool Unlocked;
        public Steamworks.Data.Achievement? SteamAchievement;

        public Achievement(string id, AchievementController.AchievementIdentifier identifier, AchievementController.StatIdentifier linkedStatId = AchievementController.StatIdentifier.None)
        {
            Id = id;
            Identifier = identifier;
            LinkedStat = linkedStatId;
        }

        public virtual void Load()
        {
            // The local saved state is read first, so the flag is set even when Steam is not
            // running.
            Unlocked = PlayerSettings.GetAchievementState(Id);
            if (SteamClient.IsValid)
            {
                SteamAchievement = new Steamworks.Data.Achievement(Id);
                if (!SteamAchievement.HasValue) return; // Not found
                if (SteamAchievement.Value.Name == null) return; // Not found
                // Syncs whichever side is unlocked to the other. If the local flag is true and
                // Steam's is false, Steam is triggered. If Steam's is true and the local flag is
                // false, Unlock sets and saves the local flag, then triggers Steam again and
                // stores stats.
                if (SteamAchievement.Value.State != Unlocked)
                {
                    if (Unlocked)
                        SteamAchievement.Value.Trigger(true);
                    else
                        Unlock();
                }
            }
        }

        public void Unlock()
        {
            // A repeated call returns here without saving again or triggering Steam.
            if (Unlocked) return;

            Unlocked = true;
            PlayerSettings.SetAchievementState(Id, Unlocked);

            // Steam is updated only if Load found a named Steam achievement; the local flag is
            // saved either way.
            if (SteamClient.IsValid && SteamAchievement.HasValue) {
                if (String.IsNullOrEmpty(SteamAchievement.Value.Name)) return;
                SteamAchievement.Value.Trigger(true);
                Ctx.Deps.SteamController.StoreUserStats();
            }
        }
    }
}
