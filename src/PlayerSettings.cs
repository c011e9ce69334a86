/*
 * Wraps Unity PlayerPrefs in a static class, so player settings, progress flags, play times,
 * volumes, video options, colors, key bindings, stats and achievement flags are each read and
 * written through a typed get/set pair over a fixed key string. Booleans are stored as the ints 1
 * and 0, and each getter supplies its own default for when its key is absent. The UI scale getter
 * converts an older stored value once, guarded by a second key that the setter also writes. The
 * Clear methods delete groups of keys so the getters fall back to their defaults.
 */
namespace Game
{
    using Game.Context;
    using Game.Score;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Utils;

    public static class PlayerSettings
    {
        /// <summary>
        /// These strings are the stored PlayerPrefs keys, so renaming one makes its getter read a
        /// different entry, and values saved under the old key are no longer found.
        /// </summary>
        private const string FirstTimePlayer = "FirstTimePlayer";
        private const string IntroTextWelcome = "IntroTextWelcome2";
        private const string ShowModalAfterUpgrade = "ShowModalAfterUpgrade"; 
        private const string FinishedLevels = "FinishedLevels";
        private const string TimetablePlayTime = "TimetablePlayTime";
        private const string EndlessPlayTime = "EndlessPlayTime";
        private const string WavesPlayTime = "WavesPlayTime";
        private const string EditorTime = "EditorTime";
        private const string PlayedWavesOfChaos = "Options.PlayedWavesOfChaos";
        private const string BenchmarkReference = "BenchmarkReference";
        private const string MuteRushNarrations = "MuteRushNarrations";
        private const string StoryStarted = "StoryStarted";
        private const string StoryPromptedForTimetableMode = "StoryPromptedForTimetableMode";

        private const string MusicVolumeKey = "MusicVolume6";
        private const string MasterVolumeKey = "MasterVolume5";
        private const string AmbientVolumeKey = "AmbientVolume5";
        private const string SoundVolumeKey = "SoundVolume5";
        private const string AlertsVolumeKey = "AlertsVolume5";
        private const string VoiceVolumeKey = "VoiceVolume5";

        private const string UiScaleKey = "UiScale";
        private const string UiScaleRecalculatedKey = "UiScaleRecalculated";
        private const string BlackBackground = "Options.BlackBackground";
        private const string ChromaticAberration = "Options.ChromaticAberration";
        private const string Lights = "Options.2dlights";
        private const string TrainParticles = "Options.TrainParticles";
        private const string Vignette = "Options.Vignette";
        private const string Vsync = "Options.Vsync";
        private const string FpsLimit = "Options.FpsLimit";

        private const string Language = "Options.Language";
        private const string PreviousLanguage = "Options.PreviousLanguage";

        /// <summary>
        /// AccessibilityOptions, Stats and AchievementsState are prefixes rather than whole keys: a
        /// name is appended, so a color named Background is stored under Accessibility.Background.
        /// </summary>
        private const string AccessibilityOptions = "Accessibility.";
        private const string SubtitlesEnabled = "Options.SubtitlesEnabled";

        private const string KeyBinds = "Options.KeyBinds";

        private const string LeaderboardSubmissions = "Options.LeaderboardSubmissions";

        private const string Stats = "Stats.";

        private const string AchievementsState = "Achievements.State.";

        private const string FinishedTutorialKey = "FinishedTutorial";
        private const string ColoredStations = "Options.ColoredStations";

        public static void SetFirstTimePlayer(bool value) { PlayerPrefs.SetInt(FirstTimePlayer, value ? 1 : 0); }
        /// <summary>
        /// Defaults to 1, so a player counts as first-time until SetFirstTimePlayer(false) stores
        /// 0.
        /// </summary>
        public static bool IsFirstTimePlayer() { return PlayerPrefs.GetInt(FirstTimePlayer, 1) == 1; }

        /// <summary>
        /// Reads 0 when never set, so the intro shows until IntroTextSeen stores 1; only deleting
        /// the key, as Clear does, makes it show again.
        /// </summary>
        public static bool ShouldShowIntroText() { return PlayerPrefs.GetInt(IntroTextWelcome, 0) == 0; }
        public static void IntroTextSeen() { PlayerPrefs.SetInt(IntroTextWelcome, 1); }

        public static void SetShowModalAfterUpgrade(bool value) => PlayerPrefs.SetInt(ShowModalAfterUpgrade, value ? 1 : 0);
        /// <summary>
        /// True when the key was never written or holds 1; a stored 0, or any other int, gives
        /// false, so the modal is on by default.
        /// </summary>
        public static bool GetShowModalAfterUpgrade() =>
            !PlayerPrefs.HasKey(ShowModalAfterUpgrade)
            || PlayerPrefs.GetInt(ShowModalAfterUpgrade) == 1;

        /// <summary>
        /// Holds the finished-level uuids as one string, exactly as the caller passed it; nothing
        /// here parses or validates it.
        /// </summary>
        public static string GetFinishedLevels() { return PlayerPrefs.GetString(FinishedLevels); }
        public static void SetFinishedLevels(string uuids) { PlayerPrefs.SetString(FinishedLevels, uuids); }

        /// <summary>
        /// Play time for each mode is kept as whole minutes in its own int key, 0 until first set;
        /// the setter overwrites, so a running total must be read, increased and written back by
        /// the caller.
        /// </summary>
        public static void SetTimetablePlayTime(int minutes) { PlayerPrefs.SetInt(TimetablePlayTime, minutes); }
        public static int GetTimetablePlayTime() { return PlayerPrefs.GetInt(TimetablePlayTime, 0); }

        public static void SetEndlessPlayTime(int minutes) { PlayerPrefs.SetInt(EndlessPlayTime, minutes); }
        public static int GetEndlessPlayTime() { return PlayerPrefs.GetInt(EndlessPlayTime, 0); }

        public static void SetWavesPlayTime(int minutes) { PlayerPrefs.SetInt(WavesPlayTime, minutes); }
        public static int GetWavesPlayTime() { return PlayerPrefs.GetInt(WavesPlayTime, 0); }

        public static void SetEditorTime(int minutes) { PlayerPrefs.SetInt(EditorTime, minutes); }
        public static int GetEditorTime() { return PlayerPrefs.GetInt(EditorTime, 0); }

        public static bool HasPlayedWavesOfChaos() => PlayerPrefs.GetInt(PlayedWavesOfChaos, 0) == 1;
        public static void SetPlayedWavesOfChaos(bool value) => PlayerPrefs.SetInt(PlayedWavesOfChaos, value ? 1 : 0);

        public static IWavesScore.BenchmarkDomain GetBenchmarkReference()
        {
            // Falls back to the name of Global when unset, then parses the stored name back into
            // the enum; Enum.Parse throws ArgumentException if the stored text names no member,
            // for example after a member is renamed.
            string res = PlayerPrefs.GetString(BenchmarkReference, IWavesScore.BenchmarkDomain.Global.ToString());
            return (IWavesScore.BenchmarkDomain)Enum.Parse(typeof(IWavesScore.BenchmarkDomain), res);
        }
        /// <summary>
        /// Stores the member name rather than its number, so a saved value survives reordering the
        /// enum members but not renaming them.
        /// </summary>
        public static void SetBenchmarkReference(IWavesScore.BenchmarkDomain benchmarkDomainReference) => 
            PlayerPrefs.SetString(BenchmarkReference, benchmarkDomainReference.ToString());

        public static bool HasMutedRushNarrations() => PlayerPrefs.GetInt(MuteRushNarrations, 0) == 1;
        public static void SetMuteRushNarrations(bool value) => PlayerPrefs.SetInt(MuteRushNarrations, value ? 1 : 0);

        public static bool HasStoryStarted() => PlayerPrefs.GetInt(StoryStarted, 0) == 1;
        public static void SetStoryStarted(bool value) => PlayerPrefs.SetInt(StoryStarted, value ? 1 : 0);

        public static bool WasPromptedForTimetableMode() => PlayerPrefs.GetInt(StoryPromptedForTimetableMode, 0) == 1;
        public static void SetStoryPromptedForTimetableMode(bool value) => PlayerPrefs.SetInt(StoryPromptedForTimetableMode, value ? 1 : 0);

        /// <summary>
        /// Each volume is an independent float key, and its getter returns -10 when nothing is
        /// stored; ClearAudio deletes all six keys so every getter falls back to that value.
        /// </summary>
        public static float GetMusicVolume() { return PlayerPrefs.GetFloat(MusicVolumeKey, -10); }
        public static void SetMusicVolume(float value) { PlayerPrefs.SetFloat(MusicVolumeKey, value); }

        public static float GetMasterVolume() { return PlayerPrefs.GetFloat(MasterVolumeKey, -10); }
        public static void SetMasterVolume(float value) { PlayerPrefs.SetFloat(MasterVolumeKey, value); }

        public static float GetAmbientVolume() { return PlayerPrefs.GetFloat(AmbientVolumeKey, -10); }
        public static void SetAmbientVolume(float value) { PlayerPrefs.SetFloat(AmbientVolumeKey, value); }

        public static float GetSoundVolume() { return PlayerPrefs.GetFloat(SoundVolumeKey, -10); }
        public static void SetSoundVolume(float value) { PlayerPrefs.SetFloat(SoundVolumeKey, value); }

        public static float GetAlertsVolume() { return PlayerPrefs.GetFloat(AlertsVolumeKey, -10); }
        public static void SetAlertsVolume(float value) { PlayerPrefs.SetFloat(AlertsVolumeKey, value); }

        public static float GetVoiceVolume() { return PlayerPrefs.GetFloat(VoiceVolumeKey, -10); }
        public static void SetVoiceVolume(float value) { PlayerPrefs.SetFloat(VoiceVolumeKey, value); }

        public static float GetUiScale()
        {
            // One-time conversion: a stored scale without the recalculated flag is divided by the
            // current UI scale factor and clamped to 15..100, then the flag is written so the
            // division never runs again. For example, a stored 120 with factor 2 gives 60, which
            // is kept; a stored 300 with factor 2 gives 150, which is clamped to 100.
            if (PlayerPrefs.HasKey(UiScaleKey) && !PlayerPrefs.HasKey(UiScaleRecalculatedKey))
            {
                var prevNormalized = PlayerPrefs.GetFloat(UiScaleKey) / UiScalingUtils.GetUiScaleFactor();
                prevNormalized = Math.Min(100, prevNormalized);
                prevNormalized = Math.Max(15, prevNormalized);
                PlayerPrefs.SetInt(UiScaleRecalculatedKey, 1);
                PlayerPrefs.SetFloat(UiScaleKey, prevNormalized);
            }

            // With no stored scale this returns the safe default without saving it, so the default
            // is worked out again on each call until SetUiScale runs.
            return PlayerPrefs.GetFloat(UiScaleKey, UiScalingUtils.GetUiScaleSafeDefault());
        }
        public static void SetUiScale(float value)
        {
            // Setting the flag marks the new value as already converted; without it, the next
            // GetUiScale would divide the value by the scale factor again.
            PlayerPrefs.SetInt(UiScaleRecalculatedKey, 1);
            PlayerPrefs.SetFloat(UiScaleKey, value);
        }

        /// <summary>
        /// Black background and vsync default to off (0), while chromatic aberration, 2D lights,
        /// train particles and vignette below default to on (1).
        /// </summary>
        public static bool GetBlackBackground() { return PlayerPrefs.GetInt(BlackBackground, 0) == 1; }
        public static void SetBlackBackground(bool value) { PlayerPrefs.SetInt(BlackBackground, value ? 1 : 0); }

        public static bool GetChromaticAberration() { return PlayerPrefs.GetInt(ChromaticAberration, 1) == 1; }
        public static void SetChromaticAberration(bool value) { PlayerPrefs.SetInt(ChromaticAberration, value ? 1 : 0); }

        public static bool Get2dLights() { return PlayerPrefs.GetInt(Lights, 1) == 1; }
        public static void Set2dLights(bool value) { PlayerPrefs.SetInt(Lights, value ? 1 : 0); }

        public static bool GetTrainParticles() { return PlayerPrefs.GetInt(TrainParticles, 1) == 1; }
        public static void SetTrainParticles(bool value) { PlayerPrefs.SetInt(TrainParticles, value ? 1 : 0); }

        public static bool GetVignette() { return PlayerPrefs.GetInt(Vignette, 1) == 1; }
        public static void SetVignette(bool value) { PlayerPrefs.SetInt(Vignette, value ? 1 : 0); }

        public static bool GetVsync() { return PlayerPrefs.GetInt(Vsync, 0) == 1; }
        public static void SetVsync(bool value) { PlayerPrefs.SetInt(Vsync, value ? 1 : 0); }

        /// <summary>
        /// Returns 0 when unset; what that value means for frame limiting is decided by the caller.
        /// </summary>
        public static int GetFpsLimit() { return PlayerPrefs.GetInt(FpsLimit, 0); }
        public static void SetFpsLimit(int value) { PlayerPrefs.SetInt(FpsLimit, value); }

        /// <summary>
        /// Language and previous language are plain strings with no explicit default, so the caller
        /// decides how to treat an unset value.
        /// </summary>
        public static string GetLanguage() { return PlayerPrefs.GetString(Language); }
        public static void SetLanguage(string language) { PlayerPrefs.SetString(Language, language); }

        public static string GetPreviousLanguage() { return PlayerPrefs.GetString(PreviousLanguage); }
        public static void SetPreviousLanguage(string previousLanguage) { PlayerPrefs.SetString(PreviousLanguage, previousLanguage); }

        /// <summary>
        /// Holds the keys of colors set or read during this session, so ClearAccessibility also
        /// deletes colors saved in earlier runs once they are read.
        /// </summary>
        static HashSet<String> accessibilityKeys = new HashSet<String>();

        /// <summary>
        /// Saves the color as an RGBA hex string without a leading '#', for example opaque red as
        /// FF0000FF, and records the key so ClearAccessibility can remove it.
        /// </summary>
        public static void SetColorPreference(String colorName, Color preferredColor)
        {
            PlayerPrefs.SetString(AccessibilityOptions + colorName, ColorUtility.ToHtmlStringRGBA(preferredColor));
            accessibilityKeys.Add(AccessibilityOptions + colorName);
        }

        public static Color GetColorPreference(String colorName, Color defaultColor)
        {
            // Only a stored color is tracked and parsed; an unset color returns defaultColor and
            // leaves the tracking set unchanged.
            if (PlayerPrefs.HasKey(AccessibilityOptions + colorName))
            {
                accessibilityKeys.Add(AccessibilityOptions + colorName);
                // The '#' is put back because TryParseHtmlString reads hex only with that prefix,
                // and ToHtmlStringRGBA writes the string without it.
                ColorUtility.TryParseHtmlString("#" + PlayerPrefs.GetString(AccessibilityOptions + colorName), out var storedColor);
                return storedColor;
            }

            return defaultColor;
        }

        public static bool GetSubtitlesEnabled() { return PlayerPrefs.GetInt(SubtitlesEnabled, 0) == 1; }
        public static void SetSubtitlesEnabled(bool value) { PlayerPrefs.SetInt(SubtitlesEnabled, value ? 1 : 0); }

        public static void SetKeyBinds(String keyBinds) => PlayerPrefs.SetString(KeyBinds, keyBinds);
        public static String GetKeyBinds() => PlayerPrefs.GetString(KeyBinds, default);

        /// <summary>
        /// Defaults to 1, so leaderboard submissions stay on unless turned off; ClearGameplay
        /// deletes the key to restore that default.
        /// </summary>
        public static bool GetLeaderboardSubmissionEnabled() => PlayerPrefs.GetInt(LeaderboardSubmissions, 1) == 1;
        public static void SetLeaderboardSubmissionEnabled(bool value) => PlayerPrefs.SetInt(LeaderboardSubmissions, value ? 1 : 0);

        /// <summary>
        /// Stats and achievement flags use the given name as a key suffix, and an unset stat reads
        /// as 0; ClearAchievements must build its keys the same way to remove them.
        /// </summary>
        public static int GetStatInt(string statName) => PlayerPrefs.GetInt(Stats + statName);
        public static void SetStatInt(string statName, int value) => PlayerPrefs.SetInt(Stats + statName, value);

        public static float GetStatFloat(string statName) => PlayerPrefs.GetFloat(Stats + statName);
        public static void SetStatFloat(string statName, float value) => PlayerPrefs.SetFloat(Stats + statName, value);

        public static bool GetAchievementState(string achievementName) => PlayerPrefs.GetInt(AchievementsState + achievementName, 0) == 1;
        public static void SetAchievementState(string achievementName, bool unlocked) => PlayerPrefs.SetInt(AchievementsState + achievementName, unlocked ? 1 : 0);

        public static void ClearGameplay()
        {
            PlayerPrefs.DeleteKey(LeaderboardSubmissions);
        }

        public static void ClearVideo()
        {
            PlayerPrefs.DeleteKey(FpsLimit);
            PlayerPrefs.DeleteKey(Vsync);
            // Both UI scale keys are deleted together, so the next GetUiScale returns the safe
            // default and the conversion has nothing to work on.
            PlayerPrefs.DeleteKey(UiScaleKey);
            PlayerPrefs.DeleteKey(UiScaleRecalculatedKey);
            PlayerPrefs.DeleteKey(BlackBackground);
            PlayerPrefs.DeleteKey(ChromaticAberration);
            PlayerPrefs.DeleteKey(TrainParticles);
            PlayerPrefs.DeleteKey(Lights);
            PlayerPrefs.DeleteKey(Vignette);
        }

        public static void ClearAudio()
        {
            PlayerPrefs.DeleteKey(MasterVolumeKey);
            PlayerPrefs.DeleteKey(AlertsVolumeKey);
            PlayerPrefs.DeleteKey(SoundVolumeKey);
            PlayerPrefs.DeleteKey(MusicVolumeKey);
            PlayerPrefs.DeleteKey(AmbientVolumeKey);
            PlayerPrefs.DeleteKey(VoiceVolumeKey);
        }

        public static void ClearAccessibility()
        {
            // Deletes only keys held in the session set and does not empty the set, so a second
            // call just deletes the same keys again.
            foreach (String key in accessibilityKeys)
            {
                PlayerPrefs.DeleteKey(key);
            }
        }

        public static void ClearAchievements()
        {
            // Keys are rebuilt from the controller's current collections, using each stat entry's
            // Id and the string form of each achievement entry's value; a key saved under a name
            // no longer listed stays in PlayerPrefs.
            Ctx.Deps.AchievementController.Stats.ForEach(stat => PlayerPrefs.DeleteKey(Stats + stat.Value.Id));
            Ctx.Deps.AchievementController.Achievements.ForEach(achievement => PlayerPrefs.DeleteKey(AchievementsState + achievement.Value?.ToString()));
        }

        public static void Clear()
        {
            // Removes every PlayerPrefs entry, including keys not defined in this class, but
            // leaves in-memory state such as the accessibility key set untouched.
            PlayerPrefs.DeleteAll();
        }
    }
}
