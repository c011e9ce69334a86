/*
 * Editor panel for sharing the current level, either as a compressed text string that can be saved
 * and copied, or through the Steam Workshop. The text field starts with a "save first" prompt and
 * receives the level string only after the save started by SaveClicked completes. OnUiUpdate runs
 * UpdateShareButton and UpdateWorkshopResult. These ask SteamController whether an upload is
 * possible, set the share button and its tooltip to match, and mirror the controller's error and
 * info messages. The save and copy buttons show a confirmation label and stay disabled for two
 * seconds before resetting.
 */
using System;
using Game.Controller;
using Game.Context;
using Game.Level;
using Game.LevelEditor;
using Game.LevelStorage;
using Game.Steam;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.MainMenu
{
    public class ShareLevelPanel : AbstractUiView
    {
        public EditorController EditorController;
        public LevelController LevelController;
        public TextMeshProUGUI MapId;

        public Button SaveButton;
        public TextMeshProUGUI SaveButtonText;
        public CachedLocalizedString LsSaveText;
        public CachedLocalizedString LsSavedText;

        public Button CopyButton;
        public TextMeshProUGUI CopyButtonText;
        public CachedLocalizedString LsCopyText;
        public CachedLocalizedString LsCopiedText;

        public GameObject SharedInWorkshop;
        public TextMeshProUGUI WorkshopAgreementInfo;

        public Button ShareButton;
        public TextMeshProUGUI ShareButtonLabel;
        public GameObject InfoMessage;
        public GameObject ErrorMessage;
        public CachedLocalizedString LsSteamShareButtonCreateText;
        public CachedLocalizedString LsSteamShareButtonUpdateText;
        public CachedLocalizedString LsSteamShareButtonUploadingText;
        public CachedLocalizedString LsSteamShareViaWorkshopAs;
        public CachedLocalizedString LsSteamUnavailableInDemo;
        public CachedLocalizedString LsSteamNotValid;
        public CachedLocalizedString LsSteamNotLoggedOn;
        public CachedLocalizedString LsSteamScreenshotMissing;
        public CachedLocalizedString LsSteamDefaultName;
        public CachedLocalizedString LsSteamUploadInProgress;

        public CachedLocalizedString LsSaveFirst;

        public TMP_InputField LevelString;

        /// <summary>
        /// Taken from the share button; its text explains why sharing is or is not possible.
        /// </summary>
        private Tooltip shareButtonTooltip;
        private TextMeshProUGUI errorMessageLabel;

        protected override void Awake()
        {
            base.Awake();
            shareButtonTooltip = ShareButton.GetComponent<Tooltip>();
            errorMessageLabel = ErrorMessage.GetComponentInChildren<TextMeshProUGUI>();
        }

        protected override void OnShow()
        {
            LevelString.Select();
            ResetSaveButtonNow();
            ResetCopyButtonNow();
            // Until a save completes, the field shows a prompt instead of a level string.
            LsSaveFirst.FillLocalizedStringOnce(s => LevelString.text = s);
            // Sets the create/update label and the shared marker as soon as the panel opens,
            // without waiting for the share button to change state.
            UpdateSharedInWorkshop();
        }

        protected override void OnUiUpdate()
        {
            UpdateShareButton();
            UpdateWorkshopResult();
        }

        private void UpdateShareText()
        {
            var level = LevelController.CurrentLevel;
            if (level == null)
            {
                // Without a loaded level, the text field and the map id are left unchanged.
                return;
            }
            // The level is serialized by Codec and then compressed into a single pasteable string.
            var levelAsString = CompressUtils.Compress(Codec.WriteLevel(level));
            LevelString.text = levelAsString;
            // Focusing the field selects all of it, so the string can also be copied by hand.
            LevelString.onFocusSelectAll = true;
            MapId.text = level.LevelDefinition.Uuid;
        }

        [UsedImplicitly]
        public void CopyToClipboardClicked()
        {
            // Encodes the current level again instead of copying LevelString, which changes only
            // after a save.
            var levelAsString = CompressUtils.Compress(Codec.WriteLevel(LevelController.CurrentLevel));
            // Unity's TextEditor puts the string on the system clipboard through SelectAll and
            // Copy.
            var textEditor = new TextEditor { text = levelAsString };
            textEditor.SelectAll();
            textEditor.Copy();
            LsCopiedText.FillLocalizedString(s => CopyButtonText.text = s);
            CopyButton.interactable = false;
            StartCoroutine(ResetCopyButton());
        }

        public void SaveClicked()
        {
            // The label and button change at once, while the save coroutine runs separately and
            // fills in the share text when it finishes.
            StartCoroutine(SaveLate());
            LsSavedText.FillLocalizedString(s => SaveButtonText.text = s);
            SaveButton.interactable = false;
            StartCoroutine(ResetSaveButton());
        }

        private System.Collections.IEnumerator SaveLate()
        {
            // Waits for the editor's save before encoding, so the string matches the saved level.
            yield return EditorController.Save(false);
            UpdateShareText();
        }

        private System.Collections.IEnumerator ResetSaveButton()
        {
            // After two seconds the label is restored and the button is enabled again.
            yield return new WaitForSeconds(2);
            ResetSaveButtonNow();
        }

        private void ResetSaveButtonNow()
        {
            LsSaveText.FillLocalizedString(s => SaveButtonText.text = s);
            SaveButton.interactable = true;
        }

        private System.Collections.IEnumerator ResetCopyButton()
        {
            yield return new WaitForSeconds(2);
            ResetCopyButtonNow();
        }

        private void ResetCopyButtonNow()
        {
            LsCopyText.FillLocalizedString(s => CopyButtonText.text = s);
            CopyButton.interactable = true;
        }

        private void UpdateShareButton()
        {
            // CurrentLevel may be null; a null definition is passed on, and the result is mapped
            // below either way.
            var result = Ctx.Deps.SteamController.CheckUpload(LevelController.CurrentLevel?.LevelDefinition);

            var shareable = false;
            object[] localizationParameters = null;
            CachedLocalizedString localizedString = null;
            // Only Ok makes the button interactable; every other result leaves it disabled, with a
            // tooltip naming the reason.
            switch (result)
            {
                case SteamController.UploadCheckResult.Ok:
                    shareable = true;
                    localizedString = LsSteamShareViaWorkshopAs;
                    // The Ok tooltip receives the Steam user name as its parameter.
                    localizationParameters = new object[] { Steamworks.SteamClient.Name };
                    break;

                case SteamController.UploadCheckResult.SteamClientInvalid:
                    localizedString = LsSteamNotValid;
                    break;

                case SteamController.UploadCheckResult.UnavailableInDemo:
                    localizedString = LsSteamUnavailableInDemo;
                    break;

                case SteamController.UploadCheckResult.SteamClientNotLoggedOn:
                    localizedString = LsSteamNotLoggedOn;
                    break;

                case SteamController.UploadCheckResult.UploadInProgress:
                    localizedString = LsSteamUploadInProgress;
                    // While uploading, the button label shows the progress once the controller
                    // reports a value.
                    if (Ctx.Deps.SteamController.UploadProgress.HasValue)
                    {
                        LsSteamShareButtonUploadingText.FillLocalizedStringOnce( 
                            s => ShareButtonLabel.text = s,
                            Ctx.Deps.SteamController.UploadProgress);
                    }
                    break;

                case SteamController.UploadCheckResult.DefaultName:
                    localizedString = LsSteamDefaultName;
                    break;

                case SteamController.UploadCheckResult.ScreenshotMissing:
                    localizedString = LsSteamScreenshotMissing;
                    break;

                default:
                    // Any unlisted result throws, so a new UploadCheckResult value needs a case
                    // here.
                    throw new ArgumentOutOfRangeException();
            }
            
            // Example: when an upload finishes, the result goes from UploadInProgress to Ok and
            // interactable goes from false to true, so UpdateSharedInWorkshop replaces the
            // progress label with the update text. Running it only on such changes keeps it out of
            // every UI update.
            if (ShareButton.interactable != shareable)
            {
                UpdateSharedInWorkshop();
            }

            ShareButton.interactable = shareable;
            shareButtonTooltip.DynamicLocalizedText = localizedString;
            shareButtonTooltip.LocalizationParameters = localizationParameters;
        }

        private void UpdateSharedInWorkshop()
        {
            var shared = Ctx.Deps.SteamController.SharedInWorkshop(LevelController.CurrentLevel?.LevelDefinition);
            
            // A level already in the Workshop gets the update label, otherwise the create label.
            if (shared)
            {
                LsSteamShareButtonUpdateText.FillLocalizedStringOnce(t =>
                    ShareButtonLabel.text = t);
            }
            else
            {
                LsSteamShareButtonCreateText.FillLocalizedStringOnce(t =>
                    ShareButtonLabel.text = t);
            }
        
            SharedInWorkshop.SetActive(shared);
        }

        private void UpdateWorkshopResult()
        {
            var errorMessageVisible = Ctx.Deps.SteamController.ErrorMessage != null;
            // The error text is copied only when the panel appears, so the label stays fixed while
            // it is open.
            if (errorMessageVisible && !ErrorMessage.activeSelf)
            {
                errorMessageLabel.text = Ctx.Deps.SteamController.ErrorMessage;
            }
            ErrorMessage.SetActive(errorMessageVisible);

            var infoMessageVisible = Ctx.Deps.SteamController.InfoMessage != null;
            InfoMessage.SetActive(infoMessageVisible);
        }

        [UsedImplicitly]
        public void ShareClicked()
        {
            // UpdateSharedInWorkshop is passed as a callback, so the label and marker refresh
            // after the upload.
            Ctx.Deps.SteamController.UploadToWorkshop(LevelController.CurrentLevel?.LevelDefinition, UpdateSharedInWorkshop);
        }

        [UsedImplicitly]
        public void OpenWorkshopClicked()
        {
            Ctx.Deps.SteamController.OpenInWorkshop(LevelController.CurrentLevel?.LevelDefinition);
        }

        [UsedImplicitly]
        public void OpenSteamWorkshopTerms()
        {
            Ctx.Deps.SocialLinks.OpenSteamWorkshopTerms();
        }

        public void OpenUgcTerms()
        {
            Ctx.Deps.SocialLinks.OpenUgcTerms();
        }

        public void OpenDiscordClicked()
        {
            Ctx.Deps.SocialLinks.OpenDiscord();
        }

        public void CloseMessageClicked()
        {
            // Only the controller's messages are cleared; the next UI update hides both panels.
            Ctx.Deps.SteamController.ClearMessages();
        }

        public void OnDemoInfoClicked()
        {
            Ctx.Deps.SocialLinks.OpenSteamPage();
        }
    }
}
