/*
 * Fills one row of a Rush Hour leaderboard list from a Steam leaderboard entry: rank, name, one
 * wave's time, the total of all wave times, score and traffic seed. Fields set by the owning list
 * decide whether the wave column, the seed column and the play-with-seed button appear. An entry
 * with neither a user nor wave durations is a placeholder row: it is drawn as dots and ignored by
 * Clicked. PlayWithSeed asks for confirmation in a modal dialog, then starts a new game on the
 * leaderboard's level with the row's seed.
 */
using System;
using System.Linq;
using Castle.Core.Internal;
using static Game.Context.Ctx;
using Game.Level;
using Game.Steam;
using TMPro;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.Hud.Score
{
    public class LeaderboardPanelItem : LeftPanel.AbstractListPanelItem<ISteamController.RushHourLeaderboardEntry>
    {
        #region Setup

        [Header("Columns")] public TextMeshProUGUI Position;
        public TextMeshProUGUI PlayerName;
        public TextMeshProUGUI WaveTime;
        public TextMeshProUGUI TotalTime;
        public TextMeshProUGUI Score;
        public TextMeshProUGUI LevelSeed;
        public MultiTargetButton PlayWithSeedButton;
        public GameObject SeedContent;

        [Header("Localizations")] public CachedLocalizedString LsPlayWithSeedConfirmationTitle;
        public CachedLocalizedString LsPlayWithSeedConfirmationText;
        public CachedLocalizedString LsNewGame;
        public CachedLocalizedString LsCancel;

        /// <summary>
        /// One-based wave index for the WaveTime column; 0 or less hides the column.
        /// </summary>
        public int shownWave = 0;
        public LevelDefinition leaderboardLevelDefinition;
        public bool showPlayWithSeedButton;
        public bool isContest;

        #endregion

        public override void SetItem(ISteamController.RushHourLeaderboardEntry item, bool even)
        {
            base.SetItem(item, even);

            WaveTime.gameObject.SetActive(shownWave > 0);
            // hide leaderboards seed content in contest panel
            SeedContent.SetActive(!isContest);

            // Placeholder row: every column shows dots and the row takes no clicks.
            if (!item.User.HasValue && item.WavesDuration.IsNullOrEmpty())
            {
                Position.text = "...";
                PlayerName.text = "...";
                WaveTime.text = "...";
                TotalTime.text = "...";
                Score.text = "...";
                LevelSeed.text = "...";
                PlayWithSeedButton.gameObject.SetActive(false);
                // Clearing OnClick drops all handlers subscribed before this call, so owners must
                // subscribe after SetItem; the same happens at the end for real rows.
                OnClick = null;
                return;
            }

            var realItem = item;
            Position.text = realItem.GlobalRank.ToString();
            PlayerName.text = realItem.User.Value.Name;
            if (shownWave > 0)
            {
                // The index is clamped to the recorded waves: with shownWave 5 and three
                // durations, the third duration (index 2) is shown.
                WaveTime.text = !realItem.WavesDuration.IsNullOrEmpty()
                    ? StringUtils.TimeHHMMSS(realItem.WavesDuration[Mathf.Min(shownWave, realItem.WavesDuration.Count) - 1])
                    : "--:--:--";
            }

            // Adds every wave's milliseconds into one TimeSpan; for example, 61.5 s and 58.5 s
            // give 120 s.
            TotalTime.text = !realItem.WavesDuration.IsNullOrEmpty()
                ? StringUtils.TimeHHMMSS(TimeSpan.FromMilliseconds(realItem.WavesDuration.Sum(duration => duration.TotalMilliseconds)))
                : "--:--:--";
            Score.text = StringUtils.Score(realItem.Score);

            var seedAsString = realItem.TrafficGeneratorTrafficGeneratorSeed != null
                ? StringUtils.SeedToString(realItem.TrafficGeneratorTrafficGeneratorSeed.Value)
                : null;

            // A null seed, or one whose string form is empty or whitespace, shows dots and hides
            // the button.
            if (seedAsString.IsNullOrEmpty() || string.IsNullOrWhiteSpace(seedAsString))
            {
                LevelSeed.text = "...";
                PlayWithSeedButton.gameObject.SetActive(false);
            }
            else
            {
                LevelSeed.text = StringUtils.SeedToString(realItem.TrafficGeneratorTrafficGeneratorSeed.Value);
                // The button appears only for a usable seed and only when the owning list enables
                // it.
                PlayWithSeedButton.gameObject.SetActive(showPlayWithSeedButton);
            }
            
            OnClick = null;
        }

        public void Clicked()
        {
            // Same placeholder test as SetItem, so placeholder rows raise no click.
            if (!Item.User.HasValue && Item.WavesDuration.IsNullOrEmpty()) return;

            OnClick?.Invoke(Item);
        }

        public event Action<ISteamController.RushHourLeaderboardEntry> OnClick;

        public void OpenSteamProfile()
        {
            // Needs Item.User to hold a value; reading Value on an empty Nullable throws.
            Deps.SocialLinks.OpenSteamProfilePage(Item.User.Value.Id);
        }

        public void PlayWithSeed()
        {
            // Does nothing without a seed or a level to start on.
            if (!Item.TrafficGeneratorTrafficGeneratorSeed.HasValue || leaderboardLevelDefinition == null) return;

            ModalDialogUiController.CreateTopmostModalDialog()
                .WithTitle(LsPlayWithSeedConfirmationTitle)
                .WithText(LsPlayWithSeedConfirmationText,
                    StringUtils.SeedToString(Item.TrafficGeneratorTrafficGeneratorSeed.Value))
                .WithButton(LsNewGame,
                    () =>
                    {
                        // The seed reaches the new game in its string form through the map
                        // settings builder, the same form shown in the dialog text.
                        var mapStartSettings =
                            new MapStartSettings.MapSettingsBuilder().RandomGeneratorSeed(
                                StringUtils.SeedToString(Item.TrafficGeneratorTrafficGeneratorSeed.Value)).Build();
                        SceneController.Get().StartNewGame(leaderboardLevelDefinition, mapStartSettings);
                    })
                .WithButton(LsCancel)
                .Show();
        }
    }
}
