/*
 * Shows the leaderboard for one level and discriminator, and switches between the general board
 * and the contest board. Show records the level and discriminator, sets up the panel, rebuilds the
 * contest switches and then starts an asynchronous Steam fetch that fills in the player's
 * percentile. The World/Friends benchmark choice is held in currentBestDomain and written to
 * PlayerSettings on every change. ShowContestLeaderboard and ShowGeneralLeaderboard call Show
 * again with the stored level, so Show must have run once before either is used.
 */
using System.Linq;
using Game.Context;
using Game.Hud.Score;
using UnityEngine;
using Game.Steam;
using Game.Score;
using Game.Level;
using Utils;

using System;
namespace Game.Hud.Modals
{
    public class LeaderboardModal : AbstractModal
    {
        public UIElements.MultiTargetButton SwitchBenchmarkWorldButton;
        public UIElements.MultiTargetButton SwitchBenchmarkFriendsButton;
        public TMPro.TextMeshProUGUI PercentileText;

        public LeaderboardPanel LeaderboardPanel;

        [Header("Contest Info & Switches")]
        public GameObject ContestLeaderboardAvailable;
        public GameObject ContestLeaderboardShown;
        public GameObject ContestDetails;
        public TMPro.TextMeshProUGUI ContestLeaderboardAvailableText;
        public TMPro.TextMeshProUGUI ContestDetailsText;

        [Header("Localizations")]
        public Utils.CachedLocalizedString LsPercentileText;
        public Utils.CachedLocalizedString LsLeaderboardEntryCount;
        public Utils.CachedLocalizedString LsContestLeaderboardAvailable;
        public Utils.CachedLocalizedString LsContestDetails;


        /// <summary>
        /// Benchmark picked with the World/Friends buttons; it is loaded from PlayerSettings in
        /// Awake and saved again by SetBenchmarkReference.
        /// </summary>
        private IWavesScore.BenchmarkDomain currentBestDomain;

        /// <summary>
        /// Board from the latest fetch that a newer Show did not replace; it has no value when
        /// Steam returned none.
        /// </summary>
        private Steamworks.Data.Leaderboard? leaderboard = null;
        /// <summary>
        /// Each fetch increments this value. After an await, a fetch that finds a different value
        /// knows a newer Show has started and drops its results.
        /// </summary>
        private int fetchVersion;
        private string playerPercentile = null;
        private LevelDefinition currentLevelDefinition = null;
        private string currentDiscriminator = null;

        /// <summary>
        /// Set by RefreshContestUi so that ShowContestLeaderboard can reopen the board with that
        /// participation's discriminator; null means there is no contest to offer.
        /// </summary>
        private IWavesScore.SavedContestParticipation lastContestParticipation = null;


        protected override void Awake()
        {
            base.Awake();

            currentBestDomain = PlayerSettings.GetBenchmarkReference();

            // A stored OwnBestGame or the enum's zero value falls back to Global, so a valid
            // domain is in place from the start.
            if (currentBestDomain == IWavesScore.BenchmarkDomain.OwnBestGame || currentBestDomain == 0)
                currentBestDomain = IWavesScore.BenchmarkDomain.Global;

            // Highlights the matching button and writes the adjusted choice back to
            // PlayerSettings.
            SetBenchmarkReference(currentBestDomain);
        }


        public void Show(LevelDefinition levelDefinition, string discriminator, bool isContest)
        {
            base.Show();

            // These are stored before RefreshContestUi and the fetch run, because both read these
            // fields and not the parameters.
            currentLevelDefinition = levelDefinition;
            currentDiscriminator = discriminator;

            LeaderboardPanel.SetLevel(levelDefinition, discriminator, isContest);
            LeaderboardPanel.ShownWave = -1;
            // The seed buttons are offered only on the general board.
            LeaderboardPanel.ShowPlayWithSeedButtons = !isContest;


            RefreshContestUi(isContest);


            FetchAndSetLeaderboardInfo();
        }


        public void SetWorldBenchmark()
        {
            SetBenchmarkReference(IWavesScore.BenchmarkDomain.Global);
        }

        public void SetFriendsBenchmark()
        {
            SetBenchmarkReference(IWavesScore.BenchmarkDomain.Friends);
        }

        private void SetBenchmarkReference(IWavesScore.BenchmarkDomain benchmarkDomain)
        {
            // Both highlights are cleared first, so a domain other than Global or Friends leaves
            // neither button highlighted.
            SwitchBenchmarkWorldButton.ClearHighlight();
            SwitchBenchmarkFriendsButton.ClearHighlight();

            switch (benchmarkDomain)
            {
                case IWavesScore.BenchmarkDomain.Global:
                    SwitchBenchmarkWorldButton.Highlight();
                    break;

                case IWavesScore.BenchmarkDomain.Friends:
                    SwitchBenchmarkFriendsButton.Highlight();
                    break;
            }

            currentBestDomain = benchmarkDomain;
            PlayerSettings.SetBenchmarkReference(currentBestDomain);
        }


        /// <summary>
        /// Async void: failures are not observed by the caller, and a later Show can start another
        /// fetch; an earlier one that finishes after it is discarded.
        /// </summary>
        private async void FetchAndSetLeaderboardInfo()
        {
            // Takes this call's token; the checks after each await compare it with fetchVersion.
            int version = ++fetchVersion;
            var fetched = await Ctx.Deps.SteamController.GetLeaderboard(currentLevelDefinition, currentDiscriminator);
            if (version != fetchVersion)
                return;
            leaderboard = fetched;

            // The level has no board, so the percentile stays hidden and no entries are fetched.
            if (!leaderboard.HasValue)
            {
                PercentileText.gameObject.SetActive(false);
                return;
            }

            // The text stays hidden until a new percentile is ready, so a value from an earlier
            // board does not remain on screen.
            PercentileText.gameObject.SetActive(false);

            // Requests zero entries before and after the player, and the first entry returned is
            // taken as the player's own.
            var entries = await Ctx.Deps.SteamController.FetchRushHourGlobalLeaderboardAroundUser(leaderboard.Value, 0, 0);

            // The token is checked again because Show may have been called during this second
            // await.
            if (version != fetchVersion || entries == null || entries.Count == 0)
                return;

            var userEntry = entries.FirstOrDefault();

            if (userEntry == null)
                return;

            playerPercentile = StringUtils.Percentile(userEntry.GlobalRank, userEntry.TotalCount);

            // A null result, or one formatted as "0 %", leaves the percentile text hidden.
            if (playerPercentile != null && playerPercentile != "0 %")
            {
                LsPercentileText.FillLocalizedString(s =>
                {
                    PercentileText.text = StringUtils.ReplaceHighlight(s);
                }, playerPercentile);

                PercentileText.gameObject.SetActive(true);
            }
        }


        private void RefreshContestUi(bool isContest)
        {
            // Looked up again on every refresh, so switching boards always uses the latest
            // participation for the level.
            lastContestParticipation = Ctx.Deps.WavesScore.LastContestParticipation(currentLevelDefinition);

            // With no contest participation for the level, all three contest elements are hidden.
            if (lastContestParticipation == null)
            {
                ContestLeaderboardAvailable.SetActiveWithCheck(false);
                ContestLeaderboardShown.SetActiveWithCheck(false);
                ContestDetails.SetActiveWithCheck(false);

                return;
            }


            // Time since the participation. For example, one recorded 2 days 5 hours ago gives
            // Days 2 and Hours 5 for the texts below.
            var diff = lastContestParticipation == null ? null : (DateTime.Now - lastContestParticipation.DateTime);

            // The general board offers the switch to the contest board. The contest board shows
            // its marker instead, and the details appear only there.
            ContestLeaderboardAvailable.SetActiveWithCheck(!isContest);
            ContestLeaderboardShown.SetActiveWithCheck(isContest);

            ContestDetails.SetActiveWithCheck(isContest && (diff != null));


            // Text is filled only for the elements left active, so activeSelf is read after the
            // toggles above.
            if (ContestLeaderboardAvailable.activeSelf)
            {
                // The format arguments are the missing-time flag, then the days and hours elapsed.
                LsContestLeaderboardAvailable.FillLocalizedString(s =>
                {
                    ContestLeaderboardAvailableText.text = s;
                }, diff == null, diff?.Days, diff?.Hours);
            }

            if (ContestDetails.activeSelf)
            {
                LsContestDetails.FillLocalizedString(s =>
                {
                    ContestDetailsText.text = s;
                }, diff?.Days, diff?.Hours);
            }
        }


        public void ShowContestLeaderboard()
        {
            // Does nothing until a refresh has found a contest participation for the current
            // level.
            if (lastContestParticipation == null)
                return;

            // Calls Show again, which refreshes the contest UI and starts a new fetch for the
            // contest board.
            Show(currentLevelDefinition, lastContestParticipation.discriminator, true);
        }

        public void ShowGeneralLeaderboard()
        {
            // A null discriminator selects the level's general board and turns the seed buttons
            // back on.
            Show(currentLevelDefinition, null, false);
        }
    }
}
