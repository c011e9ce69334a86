/*
 * Keeps the game's achievements and the counters that unlock them, links both to Steam, and shows
 * a popup whenever one unlocks. Awake registers every achievement and stat. It then either waits
 * for Steam to deliver the user's stats or, without a Steam client, loads saved state at once
 * through Initialize. Stat changes arrive through UpdateStat, IncreaseStat and CompleteStat, from
 * outside callers and from OnLevelStarted, which recounts trains, contracts and score at each
 * level start; each change runs NotifyStatListeners, which unlocks any linked achievement whose
 * threshold is passed. Titles and descriptions are filled in asynchronously from the localized
 * string table whenever that table changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Contract;
using Game.Controller;
using Game.Hud;
using Game.Hud.Notification;
using Game.Level;
using Game.Train;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Events;
using JetBrains.Annotations;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Game.Score;
using Steamworks;
using Steamworks.Data;
using Utils;

namespace Game.Achievements
{
    /// <summary>
    /// Unity calls the lifecycle methods below; the two dictionaries are filled once in Awake and
    /// are the only registry every other method consults.
    /// </summary>
    public class AchievementController : AbstractController, IAchievementController
    {
        /// <summary>
        /// Keys for the achievements dictionary: the story values map to ManualAchievement entries
        /// that carry no threshold or stat, and every other value maps to one IntAchievement tier
        /// on a single stat.
        /// </summary>
        public enum AchievementIdentifier
        {
            StoryStarted,
            StoryPlatformSignaller,
            StoryPocketWatch,
            StoryTrackBuilder,
            StoryGoldDigger,
            StoryLoyal,
            StorySinger,
            StoryRiddlesSolver,
            StoryBoringPerson,
            StoryManOfHonor,
            StoryBetrayer,
            StoryRustyPlayer,
            StoryReplacement,

            Have10OngoingContracts,
            Have30OngoingContracts,
            Have50OngoingContracts,
            Have100OngoingContracts,
            Have200OngoingContracts,

            Dispatch10TrainsOnTime,
            Dispatch30TrainsOnTime,
            Dispatch50TrainsOnTime,
            Dispatch100TrainsOnTime,
            Dispatch500TrainsOnTime,
            Dispatch1000TrainsOnTime,
            Dispatch3000TrainsOnTime,
            Dispatch5000TrainsOnTime,

            Dispatch1OneOffTrains,
            Dispatch20OneOffTrains,
            Dispatch50OneOffTrains,
            Dispatch100OneOffTrains,

            Dispatch1TrainsFromCoachyard,
            Dispatch20TrainsFromCoachyard,
            Dispatch50TrainsFromCoachyard,
            Dispatch100TrainsFromCoachyard,

            Dispatch1UrbanTrains,
            Dispatch20UrbanTrains,
            Dispatch50UrbanTrains,
            Dispatch100UrbanTrains,

            Dispatch1IntercityTrains,
            Dispatch20IntercityTrains,
            Dispatch50IntercityTrains,
            Dispatch100IntercityTrains,

            Finish1EndlessCycles,
            Finish10EndlessCycles,
            Finish50EndlessCycles,
            Finish100EndlessCycles,

            Reach30KEndlessScore,
            Reach500KEndlessScore,
            Reach1000KEndlessScore
        }

        [Serializable]
        public enum StatIdentifier
        {
            /// <summary>
            /// None has no entry in stats, so passing it to any stat method only logs the not-found
            /// warning.
            /// </summary>
            None,
            
            StatContractsOngoing,

            StatDispatchTrainsOnTime,
            StatDispatchOneOffTrains,
            StatDispatchTrainsFromCoachyard,
            StatDispatchUrbanTrains,
            StatDispatchIntercityTrains,

            StatFinishEndlessCycles,
            StatReachEndlessScore
        }
    
        /// <summary>
        /// Returns the live dictionary itself, so a caller that changes it changes what
        /// NotifyStatListeners and the stat methods see.
        /// </summary>
        [ItemCanBeNull] public Dictionary<StatIdentifier, GameStat> Stats => stats;
        public Dictionary<AchievementIdentifier,Achievement> Achievements => achievements;

        /// <summary>
        /// Filled only in Awake; Dictionary.Add throws if a key repeats, so each stat and each
        /// achievement identifier can be registered once.
        /// </summary>
        private readonly Dictionary<StatIdentifier, GameStat> stats = new();
        private readonly Dictionary<AchievementIdentifier, Achievement> achievements = new();
        
        /// <summary>
        /// Its TableChanged event drives LoadStrings, and its TableReference is also used for the
        /// fallback lookup in SetLocalization.
        /// </summary>
        public LocalizedStringTable StringTable;
        /// <summary>
        /// Locale requested when the current table has no usable text for an entry.
        /// </summary>
        public Locale FallbackLocale;
        public Sprite DefaultAchievementIcon;
        
        /// <summary>
        /// Set by Initialize so that loading runs at most once, even if Steam reports stats more
        /// than once.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Registration has to happen here, before OnEnable subscribes to level starts, because
        /// OnLevelStarted and the Steam callbacks look achievements up in these dictionaries.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            achievements.Add(AchievementIdentifier.StoryStarted,
                new ManualAchievement("story_started", AchievementIdentifier.StoryStarted));
            achievements.Add(AchievementIdentifier.StoryPlatformSignaller,
                new ManualAchievement("story_platform_signaller", AchievementIdentifier.StoryPlatformSignaller));
            achievements.Add(AchievementIdentifier.StoryPocketWatch,
                new ManualAchievement("story_pocket_watch", AchievementIdentifier.StoryPocketWatch));
            achievements.Add(AchievementIdentifier.StoryTrackBuilder,
                new ManualAchievement("story_track_builder", AchievementIdentifier.StoryTrackBuilder));
            achievements.Add(AchievementIdentifier.StoryGoldDigger, new ManualAchievement("story_helped_milos",
                AchievementIdentifier.StoryGoldDigger));
            achievements.Add(AchievementIdentifier.StoryLoyal, new ManualAchievement("story_did_not_help_milos",
                AchievementIdentifier.StoryLoyal));
            achievements.Add(AchievementIdentifier.StorySinger, new ManualAchievement("story_sang_with_jozic",
                AchievementIdentifier.StorySinger));
            achievements.Add(AchievementIdentifier.StoryRiddlesSolver,
                new ManualAchievement("story_solved_jozic_riddle", AchievementIdentifier.StoryRiddlesSolver));
            achievements.Add(AchievementIdentifier.StoryBoringPerson,
                new ManualAchievement("story_refused_singing_with_jozic", AchievementIdentifier.StoryBoringPerson));
            achievements.Add(AchievementIdentifier.StoryManOfHonor,
                new ManualAchievement("story_believed_jozic", AchievementIdentifier.StoryManOfHonor));
            achievements.Add(AchievementIdentifier.StoryBetrayer,
                new ManualAchievement("story_believed_milos", AchievementIdentifier.StoryBetrayer));
            achievements.Add(AchievementIdentifier.StoryReplacement,
                new ManualAchievement("story_story_finished", AchievementIdentifier.StoryReplacement));
            achievements.Add(AchievementIdentifier.StoryRustyPlayer,
                new ManualAchievement("story_switch_breaker", AchievementIdentifier.StoryRustyPlayer));

            // One variable is reused for each stat group: it is set, the stat is registered, and
            // every achievement added after it links to that stat until the next reassignment.
            var statIdentifier = StatIdentifier.StatContractsOngoing;
            // The last argument equals the highest tier threshold in its group, 200 here; the same
            // holds for every group, such as 5000 for on-time dispatches and 1000000 for endless
            // score.
            stats.Add(statIdentifier, new IntStat("stat_contracts_ongoing", statIdentifier, 0, 0, 200));
            achievements.Add(AchievementIdentifier.Have10OngoingContracts,
                new IntAchievement("have_10_ongoing_contracts", AchievementIdentifier.Have10OngoingContracts, 10,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Have30OngoingContracts,
                new IntAchievement("have_30_ongoing_contracts", AchievementIdentifier.Have30OngoingContracts, 30,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Have50OngoingContracts,
                new IntAchievement("have_50_ongoing_contracts", AchievementIdentifier.Have50OngoingContracts, 50,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Have100OngoingContracts,
                new IntAchievement("have_100_ongoing_contracts", AchievementIdentifier.Have100OngoingContracts, 100,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Have200OngoingContracts,
                new IntAchievement("have_200_ongoing_contracts", AchievementIdentifier.Have200OngoingContracts, 200,
                    statIdentifier));

            statIdentifier = StatIdentifier.StatDispatchTrainsOnTime;
            stats.Add(statIdentifier, new IntStat("stat_dispatch_trains_on_time", statIdentifier, 0, 0, 5000));
            achievements.Add(AchievementIdentifier.Dispatch10TrainsOnTime,
                new IntAchievement("dispatch_10_trains_on_time", AchievementIdentifier.Dispatch10TrainsOnTime, 10,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch30TrainsOnTime,
                new IntAchievement("dispatch_30_trains_on_time", AchievementIdentifier.Dispatch30TrainsOnTime, 30,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch50TrainsOnTime,
                new IntAchievement("dispatch_50_trains_on_time", AchievementIdentifier.Dispatch50TrainsOnTime, 50,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch100TrainsOnTime,
                new IntAchievement("dispatch_100_trains_on_time", AchievementIdentifier.Dispatch100TrainsOnTime, 100,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch500TrainsOnTime,
                new IntAchievement("dispatch_500_trains_on_time", AchievementIdentifier.Dispatch500TrainsOnTime, 500,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch1000TrainsOnTime,
                new IntAchievement("dispatch_1000_trains_on_time", AchievementIdentifier.Dispatch1000TrainsOnTime, 1000,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch3000TrainsOnTime,
                new IntAchievement("dispatch_3000_trains_on_time", AchievementIdentifier.Dispatch3000TrainsOnTime, 3000,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch5000TrainsOnTime,
                new IntAchievement("dispatch_5000_trains_on_time", AchievementIdentifier.Dispatch5000TrainsOnTime, 5000,
                    statIdentifier));

            statIdentifier = StatIdentifier.StatDispatchOneOffTrains;
            stats.Add(statIdentifier, new IntStat("stat_dispatch_one_off_trains", statIdentifier, 0, 0, 100));
            achievements.Add(AchievementIdentifier.Dispatch1OneOffTrains,
                new IntAchievement("dispatch_1_one_off_trains", AchievementIdentifier.Dispatch1OneOffTrains, 1,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch20OneOffTrains,
                new IntAchievement("dispatch_20_one_off_trains", AchievementIdentifier.Dispatch20OneOffTrains, 20,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch50OneOffTrains,
                new IntAchievement("dispatch_50_one_off_trains", AchievementIdentifier.Dispatch50OneOffTrains, 50,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch100OneOffTrains,
                new IntAchievement("dispatch_100_one_off_trains", AchievementIdentifier.Dispatch100OneOffTrains, 100,
                    statIdentifier));

            statIdentifier = StatIdentifier.StatDispatchTrainsFromCoachyard;
            stats.Add(statIdentifier, new IntStat("stat_dispatch_trains_from_coachyard", statIdentifier, 0, 0, 100));
            achievements.Add(AchievementIdentifier.Dispatch1TrainsFromCoachyard,
                new IntAchievement("dispatch_1_trains_from_coachyard", AchievementIdentifier.Dispatch1TrainsFromCoachyard,
                    1,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch20TrainsFromCoachyard,
                new IntAchievement("dispatch_20_trains_from_coachyard",
                    AchievementIdentifier.Dispatch20TrainsFromCoachyard, 20,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch50TrainsFromCoachyard,
                new IntAchievement("dispatch_50_trains_from_coachyard",
                    AchievementIdentifier.Dispatch50TrainsFromCoachyard, 50,
                    statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch100TrainsFromCoachyard,
                new IntAchievement("dispatch_100_trains_from_coachyard",
                    AchievementIdentifier.Dispatch100TrainsFromCoachyard, 100,
                    statIdentifier));

            statIdentifier = StatIdentifier.StatDispatchUrbanTrains;
            stats.Add(statIdentifier, new IntStat("stat_dispatch_urban_trains", statIdentifier, 0, 0, 100));
            achievements.Add(AchievementIdentifier.Dispatch1UrbanTrains, new IntAchievement(
                "dispatch_1_urban_trains", AchievementIdentifier.Dispatch1UrbanTrains, 1, statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch20UrbanTrains, new IntAchievement(
                "dispatch_20_urban_trains", AchievementIdentifier.Dispatch20UrbanTrains, 20, statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch50UrbanTrains, new IntAchievement(
                "dispatch_50_urban_trains", AchievementIdentifier.Dispatch50UrbanTrains, 50, statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch100UrbanTrains, new IntAchievement(
                "dispatch_100_urban_trains", AchievementIdentifier.Dispatch100UrbanTrains, 100, statIdentifier));

            statIdentifier = StatIdentifier.StatDispatchIntercityTrains;
            stats.Add(statIdentifier, new IntStat("stat_dispatch_intercity_trains", statIdentifier, 0, 0, 100));
            achievements.Add(AchievementIdentifier.Dispatch1IntercityTrains, new IntAchievement(
                "dispatch_1_intercity_trains", AchievementIdentifier.Dispatch1IntercityTrains, 1, statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch20IntercityTrains, new IntAchievement(
                "dispatch_20_intercity_trains", AchievementIdentifier.Dispatch20IntercityTrains, 20, statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch50IntercityTrains, new IntAchievement(
                "dispatch_50_intercity_trains", AchievementIdentifier.Dispatch50IntercityTrains, 50, statIdentifier));
            achievements.Add(AchievementIdentifier.Dispatch100IntercityTrains, new IntAchievement(
                "dispatch_100_intercity_trains", AchievementIdentifier.Dispatch100IntercityTrains, 100,
                statIdentifier));

            statIdentifier = StatIdentifier.StatFinishEndlessCycles;
            stats.Add(statIdentifier, new IntStat("stat_finish_endless_cycles", statIdentifier, 0, 0, 100));
            achievements.Add(AchievementIdentifier.Finish1EndlessCycles, new IntAchievement(
                "finish_1_endless_cycles", AchievementIdentifier.Finish1EndlessCycles, 1, statIdentifier));
            achievements.Add(AchievementIdentifier.Finish10EndlessCycles, new IntAchievement(
                "finish_10_endless_cycles", AchievementIdentifier.Finish10EndlessCycles, 10, statIdentifier));
            achievements.Add(AchievementIdentifier.Finish50EndlessCycles, new IntAchievement(
                "finish_50_endless_cycles", AchievementIdentifier.Finish50EndlessCycles, 50, statIdentifier));
            achievements.Add(AchievementIdentifier.Finish100EndlessCycles, new IntAchievement(
                "finish_100_endless_cycles", AchievementIdentifier.Finish100EndlessCycles, 100, statIdentifier));

            statIdentifier = StatIdentifier.StatReachEndlessScore;
            stats.Add(statIdentifier, new IntStat("stat_reach_endless_score", statIdentifier, 0, 0, 1000000));
            // Thresholds are raw scores: 30000, 500000 and 1000000 correspond to the 30K, 500K and
            // 1000K in the identifiers.
            achievements.Add(AchievementIdentifier.Reach30KEndlessScore, new IntAchievement(
                "reach_30k_endless_score", AchievementIdentifier.Reach30KEndlessScore, 30000, statIdentifier));
            achievements.Add(AchievementIdentifier.Reach500KEndlessScore, new IntAchievement(
                "reach_500k_endless_score", AchievementIdentifier.Reach500KEndlessScore, 500000, statIdentifier));
            achievements.Add(AchievementIdentifier.Reach1000KEndlessScore, new IntAchievement(
                "reach_1000k_endless_score", AchievementIdentifier.Reach1000KEndlessScore, 1000000, statIdentifier));


            // With a Steam client, Initialize runs from the stats callback, so local loading
            // happens after Steam answers; without one, nothing would call back, so it runs
            // immediately.
            if (SteamClient.IsValid)
            {
                SteamUserStats.OnUserStatsReceived += OnSteamUserStatsReceived;
                SteamUserStats.OnAchievementProgress += OnSteamAchievementProgress;
                SteamUserStats.RequestCurrentStats();
            }
            else
            {
                Initialize();
            }
        }

        /// <summary>
        /// Loads every stat first and then every achievement, each through its own load method.
        /// </summary>
        private void Initialize()
        {
            // Makes repeat calls do nothing.
            if (initialized)
                return;

            Stats.Values.ForEach(stat => stat.LoadStat());
            Achievements.Values.ForEach(achievement => achievement.Load());

            initialized = true;
        }


        /// <summary>
        /// Paired with OnDisable, so a disabled controller neither reloads strings nor recounts
        /// stats at level start.
        /// </summary>
        private void OnEnable()
        {
            StringTable.TableChanged += LoadStrings;
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        }

        private void OnDisable()
        {
            StringTable.TableChanged -= LoadStrings;
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        }

        /// <summary>
        /// The Steam handlers are removed here because Awake added them; removing a handler that
        /// was never added is a no-op for C# events, so the non-Steam path is unaffected.
        /// </summary>
        private void OnDestroy()
        {
            SteamUserStats.OnUserStatsReceived -= OnSteamUserStatsReceived;
            SteamUserStats.OnAchievementProgress -= OnSteamAchievementProgress;
        }

        private void OnSteamUserStatsReceived(SteamId gameid, Steamworks.Result result)
        {
            // A failed request only logs; Initialize still runs so local state loads with or
            // without Steam data.
            if (result == Steamworks.Result.Fail)
            {
                Debug.LogWarning("Steam user has no user stats for the game");
            }

            Initialize();
        }

        /// <summary>
        /// Mirrors an unlock reported by Steam into the game by finding the achievement whose Id
        /// equals the Steam identifier.
        /// </summary>
        private void OnSteamAchievementProgress(Steamworks.Data.Achievement achievement, int currentProgress,
            int maxProgress)
        {
            Debug.Log(
                $"Steam progress | achievement: {achievement.Identifier} | unlocked: {achievement.State} | progress: {currentProgress}/{maxProgress}");

            var gameAchievement = Achievements.Values.First(ach => ach.Id == achievement.Identifier);
            // Acts only when Steam says the achievement is achieved and the game still has it
            // locked, so a progress report for one already unlocked here shows no second popup.
            if (gameAchievement != null && !gameAchievement.Unlocked && achievement.State)
            {
                gameAchievement.Unlock();
                ShowAchievementUnlockedPopup(gameAchievement);
            }
        }

        /// <summary>
        /// Checks every achievement tied to the changed stat against that stat's current value. One
        /// change can unlock several tiers at once: if urban dispatches jump from 0 to 25 and
        /// PassedCompletionValue holds for 1 and for 20, both tiers unlock in this call, each with
        /// its own popup.
        /// </summary>
        private void NotifyStatListeners(StatIdentifier stat)
        {
            Achievements.Values
                .Where(achievement => achievement.LinkedStat == stat)
                .ForEach(listeningAchievement =>
                {
                    // Tiers that are already unlocked are skipped, so their popups are not
                    // repeated.
                    if (listeningAchievement.Unlocked)
                        return;

                    GameStat changedStat = stats[listeningAchievement.LinkedStat];
                    bool achievementCompleted = false;

                    // Only Int and Float achievements supply a CompletionValue; any other kind
                    // leaves achievementCompleted false and is not unlocked here.
                    if (listeningAchievement is IntAchievement intAchievement)
                        achievementCompleted = changedStat.PassedCompletionValue(intAchievement.CompletionValue);
                    else if (listeningAchievement is FloatAchievement floatAchievement)
                        achievementCompleted = changedStat.PassedCompletionValue(floatAchievement.CompletionValue);

                    if (achievementCompleted)
                        UnlockAchievement(listeningAchievement.Identifier);
                });
        }

        /// <summary>
        /// Runs on each TableChanged and starts two coroutines per achievement, one for the title
        /// and one for the description, with keys built as achievement_&lt;Id&gt;_title and
        /// achievement_&lt;Id&gt;_description.
        /// </summary>
        private void LoadStrings(StringTable stringTable)
        {
            Achievements.ForEach(achievement =>
            {
                // Because this null is typed as object, args becomes a one-element array holding
                // null rather than a null array.
                object noArgument = null;
                
                StartCoroutine(SetLocalization(stringTable, "achievement_" + achievement.Value.Id + "_title",
                (s) =>
                {
                    achievement.Value.Title = s;
                }, noArgument));
                
                StartCoroutine(SetLocalization(stringTable, "achievement_" + achievement.Value.Id + "_description",
                    (s) =>
                    {
                        achievement.Value.Description = s;
                    }, noArgument));
            });
        }

        /// <summary>
        /// Hands the text to callback at once from the given table, or, when that text is null,
        /// empty or whitespace, after asking the string database for the same entry in
        /// FallbackLocale.
        /// </summary>
        private IEnumerator SetLocalization(StringTable stringTable, string entry, Action<string> callback,
            params object[] args)
        {
            var s = GetLocalizedString(stringTable, entry, args);

            if (!s.IsNullEmptyOrWhiteSpace())
            {
                callback(s);
            }
            else
            {
                // The fallback lookup uses the serialized StringTable's reference rather than the
                // stringTable parameter, with the same entry key and args.
                var asyncOperation =
                    LocalizationSettings.StringDatabase.GetLocalizedStringAsync(StringTable.TableReference,
                        entry, args, FallbackLocale);

                // Polls once per end of frame until the operation finishes, so the coroutine lasts
                // as long as the load does.
                while (!asyncOperation.IsDone)
                    yield return new WaitForEndOfFrame();

                // If the handle is not valid, the callback is skipped and the title or description
                // keeps its earlier value.
                if (asyncOperation.IsValid())
                {
                    callback(asyncOperation.Result);
                }
            }
        }

        /// <summary>
        /// Returns null for a missing key, which SetLocalization treats like empty text and answers
        /// with the fallback lookup.
        /// </summary>
        private string GetLocalizedString(StringTable stringTable, string entry, params object[] args)
        {
            var tableEntry = stringTable.GetEntry(entry);
            if (tableEntry == null)
            {
                Debug.LogWarning("Entry " + entry + " not found in the achievement strings.");
                return null;
            }

            // Smart entries are formatted with args; plain entries ignore them.
            return tableEntry.IsSmart ? tableEntry.GetLocalizedString(args) : tableEntry.GetLocalizedString();
        }

        /// <summary>
        /// Recomputes stats from current game state with UpdateStat, so each value is a fresh total
        /// rather than an increment. For example, three trains that finished their schedule as
        /// urban trains set the urban stat to 3, no matter how many levels started before.
        /// </summary>
        private void OnLevelStarted(object[] args)
        {
            // The on-time count is skipped under the RushHour scoring model, so that stat keeps
            // its previous value for this level.
            if (Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.RushHour)
            {
                UpdateStat(StatIdentifier.StatDispatchTrainsOnTime,
                    IntStatVal.Of(Deps.TrainRepository.Trains.Count(
                        train => train.FinishedSchedule && train.AllVisitsOnTime)));
            }

            UpdateStat(StatIdentifier.StatContractsOngoing,
                IntStatVal.Of(Deps.GameControllers.ContractController.Contracts.Count(contract => contract.IsActive)));
            // The null-conditional on Contract leaves trains without a contract out of the one-off
            // count.
            UpdateStat(StatIdentifier.StatDispatchOneOffTrains, IntStatVal.Of(Deps.TrainRepository.Trains.Count(
                train => train.FinishedSchedule && train.Contract?.ContractType == ContractType.OneOff)));
            UpdateStat(StatIdentifier.StatDispatchTrainsFromCoachyard,
                IntStatVal.Of(Deps.TrainRepository.Trains.Count(train => train.FinishedSchedule && train.IsReuseType)));
            UpdateStat(StatIdentifier.StatDispatchUrbanTrains, IntStatVal.Of(
                Deps.TrainRepository.Trains.Count(train =>
                    train.FinishedSchedule && train.TrainType.Equals(TrainType.URBAN))));
            UpdateStat(StatIdentifier.StatDispatchIntercityTrains, IntStatVal.Of(
                Deps.TrainRepository.Trains.Count(train =>
                    train.FinishedSchedule && train.TrainType.Equals(TrainType.IC))));

            // The endless score comes from the most recent cycle balance; if the history is null
            // or empty, lastCycle is null and the stat is left alone.
            var lastCycle = Deps.GameControllers.Wallet.CycleBalancesHistory?.LastOrDefault();
            if (lastCycle != null)
            {
                UpdateStat(StatIdentifier.StatReachEndlessScore, IntStatVal.Of(lastCycle.OperationalTurnover));
            }
        }

        /// <summary>
        /// Unknown ids only log a warning. Otherwise the saved state in PlayerSettings decides, not
        /// the Unlocked property, so an achievement already recorded there is not unlocked or shown
        /// again.
        /// </summary>
        public void UnlockAchievement(AchievementIdentifier achievement)
        {
            if (!Achievements.ContainsKey(achievement))
            {
                Debug.LogWarning($"Cant find achievement {achievement} to unlock");
                return;
            }

            var gameAchievement = Achievements[achievement];

            if (PlayerSettings.GetAchievementState(gameAchievement.Id))
            {
                return;
            }

            gameAchievement.Unlock();
            ShowAchievementUnlockedPopup(gameAchievement);
            
            Debug.Log("Achievement unlocked: " + gameAchievement.Title + " (" + gameAchievement.Id + ")");
        }

        /// <summary>
        /// When CreateCustom returns null, the ?. skips Show, so no popup appears.
        /// </summary>
        public void ShowAchievementUnlockedPopup(Achievement achievement)
        {
            var modalDialog = ModalDialogUiController.CreateCustom<UnlockPopup>();
            modalDialog?.Show(
                achievement.Title,
                achievement.Description,
                UnlockPopup.UnlockableType.Achievement);
        }

        /// <summary>
        /// Unlike UnlockAchievement, this reads the achievement's Unlocked property, and an unknown
        /// id counts as locked.
        /// </summary>
        public bool IsAchievementUnlocked(AchievementIdentifier achievement)
        {
            if (!Achievements.ContainsKey(achievement))
            {
                Debug.LogWarning($"Cant find achievement {achievement}");
                return false;
            }

            return Achievements[achievement].Unlocked;
        }

        /// <summary>
        /// Passes amount to the stat's IncreaseStat and then re-checks the linked achievements. The
        /// amount must fit the stat's kind, an IStatValue&lt;int&gt; such as IntStatVal for an
        /// IntStat, or the cast throws InvalidCastException.
        /// </summary>
        public void IncreaseStat<T>(StatIdentifier statIdentifier, T amount) where T : IStatValue
        {
            if (!Stats.ContainsKey(statIdentifier))
            {
                Debug.LogWarning("Stat to increase not found");
                return;
            }

            var stat = Stats[statIdentifier];
            // A stat of any other kind is left unchanged, but listeners are still notified.
            switch (stat)
            {
                case IntStat intStat:
                    intStat.IncreaseStat((IStatValue<int>)amount);
                    break;
                case FloatStat floatStat:
                    floatStat.IncreaseStat((IStatValue<float>)amount);
                    break;
            }

            NotifyStatListeners(statIdentifier);
        }

        /// <summary>
        /// Same flow and type rule as IncreaseStat but through the stat's UpdateStat;
        /// OnLevelStarted sends its recounted totals here.
        /// </summary>
        public void UpdateStat<T>(StatIdentifier statIdentifier, T value) where T : IStatValue
        {
            if (!Stats.ContainsKey(statIdentifier))
            {
                Debug.LogWarning("Stat to update not found");
                return;
            }

            var stat = Stats[statIdentifier];
            switch (stat)
            {
                case IntStat intStat:
                    intStat.UpdateStat((IStatValue<int>)value);
                    break;
                case FloatStat floatStat:
                    floatStat.UpdateStat((IStatValue<float>)value);
                    break;
            }

            NotifyStatListeners(statIdentifier);
        }

        /// <summary>
        /// Calls the stat's CompleteStat and then re-checks the linked achievements, so any tier
        /// the completed value passes unlocks right away.
        /// </summary>
        public void CompleteStat(StatIdentifier statIdentifier)
        {
            if (!Stats.ContainsKey(statIdentifier))
            {
                Debug.LogWarning("Stat to complete not found");
                return;
            }

            Stats[statIdentifier]?.CompleteStat();
            NotifyStatListeners(statIdentifier);
        }

        /// <summary>
        /// Resets only the stat and notifies no listeners, so achievements that are already
        /// unlocked stay as they are.
        /// </summary>
        public void ResetStat(StatIdentifier statIdentifier)
        {
            if (!Stats.ContainsKey(statIdentifier))
            {
                Debug.LogWarning("Stat to reset not found");
                return;
            }

            Stats[statIdentifier]?.ResetStat();
        }
    }
}
