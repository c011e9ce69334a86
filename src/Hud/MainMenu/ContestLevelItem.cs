/*
 * Shows one contest level tile in the main menu, filled from a downloaded live config. Enabling
 * the component starts the download, whose lines go to ProcessLines. ProcessLines hides the tile
 * unless the current time lies inside the contest window, and otherwise hands the lines to
 * SetItem. SetItem decodes the level, builds start settings (with a fixed seed when one is given),
 * starts the image download and fills the title, tooltips and countdown. contestLevelDefinition
 * and startSettings are only set by SetItem, and the click handlers read them, so those handlers
 * depend on SetItem having finished.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Controller;
using Game.Level;
using TMPro;
using UnityEngine.Localization.Components;
using UIElements;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.MainMenu {
    public class ContestLevelItem : AbstractUiView {
        [Header("Contest")]
        public LevelListItem LevelListItem;

        public GameObject ContestTitleHolder;
        public TextMeshProUGUI ContestTitle;
        public ImageView ImageView;
        public MultiTargetButton RandomisedIcon;
        public GameObject NotRandomisedIcon;
        public LocalizeStringEvent RandomisedIconTooltip;
        public Tooltip ContestTooltip;
        public TextMeshProUGUI EndsIn;
        public MultiTargetButton TileButton;

        public CachedLocalizedString LsContestDuration;
        public CachedLocalizedString LsPlaythroughRandomised;
        public CachedLocalizedString LsPlaythroughNotRandomised;

        /// <summary>
        /// Both are assigned in SetItem and read by ContestPlayNewClicked and ShowSavesClicked;
        /// they stay null until a valid config has been processed.
        /// </summary>
        private Game.Level.LevelDefinition contestLevelDefinition;
        private MapStartSettings startSettings;

        /// <summary>
        /// Each enable starts a new download, so the tile is rebuilt from fresh config every time
        /// the menu shows it.
        /// </summary>
        protected override void OnEnable() {
            base.OnEnable();
            StartCoroutine(Download());
        }

        /// <summary>
        /// Successful lines go to ProcessLines, error text goes to OnError (which hides the tile),
        /// and Hide is passed as the third callback.
        /// </summary>
        private IEnumerator Download() {
            yield return NetworkingUtils.DownloadLiveConfig(
                "https://levels.example/ingame-contest/", ProcessLines, OnError, Hide);
        }

        private void ProcessLines(IList<string> relevantLines) {
            // Moves the tile to the end of its parent's children before deciding whether it is
            // visible.
            gameObject.transform.SetAsLastSibling();
            if (!ShallDisplayNow(relevantLines)) {
                Hide();
                return;
            }

            SetItem(relevantLines);
        }

        private bool ShallDisplayNow(IList<string> relevantLines) {
            System.DateTime displayAfter;
            System.DateTime displayBefore;
            try {
                displayAfter = System.DateTime.Parse(relevantLines[1]);
            } catch (System.Exception e) {
                Debug.LogError($"Error parsing displayAfter {relevantLines[1]}, cause: {e}");
                return false;
            }

            try {
                displayBefore = System.DateTime.Parse(relevantLines[2]);
            } catch (System.Exception e) {
                Debug.LogError($"Error parsing displayBefore {relevantLines[2]}, cause: {e}");
                return false;
            }

            // Both bounds are inclusive and compared in local time. For example, with a start of
            // 10:00, an end of 12:00 and now at 12:00, neither check returns false, so the tile is
            // shown.
            System.DateTime now = System.DateTime.Now;
            if (displayAfter > now) {
                return false;
            }

            if (now > displayBefore) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Line layout: 0 title, 1 window start, 2 window end, 3 image URL, 4 level JSON, 5
        /// optional seed. With fewer than five lines it logs and returns, leaving the tile's
        /// previous contents.
        /// </summary>
        private void SetItem(IList<string> dataLines) {
            if (dataLines.Count < 5) {
                Debug.Log("Invalid contest " + string.Join("\n", dataLines));
                return;
            }

            string leveljson = dataLines[4];
            // The JSON arrives with HTML-escaped quotes, so they are restored before decoding, and
            // a trailing newline is appended.
            leveljson = leveljson.Replace("&quot;", "\"") + "\n";
            contestLevelDefinition = Game.LevelStorage.Codec.ExtractLevelDefinition(leveljson);
            // Turns off SaveLoadPossible on the decoded contest level definition.
            contestLevelDefinition.SaveLoadPossible = false;
            LevelListItem.SetItem(contestLevelDefinition, false);

            ContestTitle.text = dataLines[0];
            string seed = null;
            MapStartSettings.MapSettingsBuilder builder = new MapStartSettings.MapSettingsBuilder()
                .ContestParticipation();
            // A sixth line fixes the random seed, so every player gets the same playthrough. The
            // randomised toggle is then locked, and the tooltip explains that the playthrough is
            // not randomised.
            if (dataLines.Count > 5) {
                seed = dataLines[5];
                builder.RandomGeneratorSeed(seed);
                RandomisedIcon.interactable = false;
                NotRandomisedIcon.SetActive(true);
                RandomisedIconTooltip.StringReference = LsPlaythroughNotRandomised;
            } else {
                RandomisedIcon.interactable = true;
                NotRandomisedIcon.SetActive(false);
                RandomisedIconTooltip.StringReference = LsPlaythroughRandomised;
            }

            startSettings = builder.Build();
            string imageUrl = dataLines[3];
            StartCoroutine(SetImage(imageUrl));
            // The seed, or null, becomes the discriminator, so scores are looked up per seed.
            // ScoreHolder's state is read only after RefreshScore, so the fulfilled styling
            // matches this contest's score.
            this.LevelListItem.Discriminator = seed;
            this.LevelListItem.RefreshScore();
            DisplayFulfilled(LevelListItem.ScoreHolder.activeSelf);

            string dateBefore;
            // Builds the start text in short date format and the end text in long date format. A
            // parse failure here returns before the countdown and duration tooltip are set.
            try {
                var parsedDate = System.DateTime.Parse(dataLines[1]);
                dateBefore = parsedDate.ToShortDateString() + " " + parsedDate.ToLongTimeString();
            } catch (System.Exception e) {
                Debug.LogError($"Error parsing displayAfter {dataLines[1]}, cause: {e}");
                return;
            }

            string dateAfter;
            try {
                var parsedDate = System.DateTime.Parse(dataLines[2]);
                dateAfter = parsedDate.ToLongDateString() + " " + parsedDate.ToLongTimeString();
                // The countdown is worked out once, from the current time at setup.
                Deps.LocalizationController.LocalizeEndsIn(parsedDate, System.DateTime.Now,
                    (s) => { EndsIn.text = s; });
            } catch (System.Exception e) {
                Debug.LogError($"Error parsing displayBefore {dataLines[2]}, cause: {e}");
                return;
            }

            LsContestDuration.FillLocalizedString((s) => { ContestTooltip.Text = s; }, dateBefore, dateAfter);
        }

        /// <summary>
        /// A fulfilled contest hides its title and uses the secondary colour as its normal colour;
        /// otherwise the highlighted colour is used.
        /// </summary>
        private void DisplayFulfilled(bool fulfilled) {
            ContestTitleHolder.SetActiveWithCheck( !fulfilled);
            // colors is a ColorBlock struct, so it is copied, changed and assigned back. Changing
            // the copy alone would have no effect.
            var colors = TileButton.colors;
            colors.normalColor = fulfilled ? Deps.Colors.UiSecondaryColor : Deps.Colors.HighlightedColor;
            TileButton.colors = colors;
        }

        public void RefreshFulfilled() {
            DisplayFulfilled(LevelListItem.ScoreHolder.activeSelf);
        }

        private IEnumerator SetImage(string imageUrl) {
            var request = UnityWebRequestTexture.GetTexture(imageUrl);
            yield return request.SendWebRequest();
            // Only connection and protocol errors are logged; any other result takes the texture
            // path.
            if (request.result == UnityWebRequest.Result.ConnectionError ||
                request.result == UnityWebRequest.Result.ProtocolError) {
                Debug.Log("Error loading contest level image" + request.error);
            } else {
                ImageView.Image.texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
                ImageView.Refresh();
            }
        }

        /// <summary>
        /// Resumes through the list item when it has a save to load; otherwise starts a fresh
        /// contest game.
        /// </summary>
        public void ContestClicked() {
            if (LevelListItem.LastSaveToLoad) {
                LevelListItem.Clicked();
            } else {
                ContestPlayNewClicked();
            }
        }
        public void ContestPlayNewClicked() {
            Deps.AnalyticsController.SendFirstActionAfterStart(AnalyticsController.FirstActionAfterStart.Contest);
            SceneController.Get().StartNewGame(contestLevelDefinition, startSettings);
        }
        /// <summary>
        /// Uses the same discriminator the storage controller derives from the contest start
        /// settings, so only this contest's saves are listed.
        /// </summary>
        public void ShowSavesClicked() {
            LevelListItem.LevelList.ShowSavesClicked(contestLevelDefinition,
                Deps.StorageController.LevelDiscriminator(startSettings));
        }

        private void OnError(string error) {
            Debug.LogWarning(error);
            Hide();
        }
    }
}
