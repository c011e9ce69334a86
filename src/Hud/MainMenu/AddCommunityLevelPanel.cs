/*
 * Lets the player paste a compressed level string, parse it and save it as a community level. An
 * edit only marks the text as pending, and Update parses it once input has stopped changing for a
 * frame. The level is then either saved directly or, when a community level with the same Uuid
 * already exists, the input is swapped for a conflict section. That section's buttons re-parse the
 * text and save it with a new or the same Uuid. Each outcome ends in ControlUIVisibility, which
 * clears the field and messages and decides whether edits are sensed again.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Level;
using Game.LevelStorage;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.MainMenu
{
    public class AddCommunityLevelPanel : MonoBehaviour
    {
        public StorageController StorageController;
        public GameObject DuplicitySection;
        public GameObject SteamSection;
        public GameObject DiscordSection;
        public GameObject DisabledSection;
        public TMP_InputField LevelText;
        public GameObject InvalidFormatMessage;
        public GameObject WriteFailedMessage;

        /// <summary>
        /// Gates LevelTextChanged. It is false while the panel clears the field itself and after a
        /// successful save, so no parse is queued at those times.
        /// </summary>
        private bool sensingChanges;
        /// <summary>
        /// Set by an edit and cleared only when Update actually parses the text.
        /// </summary>
        private bool unprocessedLevelString;
        /// <summary>
        /// Set by every edit and cleared by every Update while text is pending; a parse waits for
        /// an Update that finds it already false.
        /// </summary>
        private bool levelStringChanged;

        private void OnEnable()
        {
            ControlUIVisibility(true);
            DisabledSection.gameObject.SetActive(false);
        }

        private void Update()
        {
            // Debounce: after an edit in frame N, the next Update sees levelStringChanged true and
            // only clears it. The Update after that parses, provided no edit arrived in between,
            // so continuous typing or a multi-event paste is parsed once, after a quiet frame.
            if (unprocessedLevelString)
            {
                if (!levelStringChanged)
                {
                    unprocessedLevelString = false;
                    ProcessLevelString(LevelText.text);
                }

                levelStringChanged = false;
            }
        }

        [UsedImplicitly]
        public void LevelTextChanged()
        {
            if (!sensingChanges)
            {
                return;
            }

            // Blank text is ignored, so emptying the field leaves the current messages as they
            // are.
            if (StringUtils.IsNullEmptyOrWhiteSpace(LevelText.text))
            {
                return;
            }

            unprocessedLevelString = true;
            levelStringChanged = true;
        }
        
        private void ProcessLevelString(string levelString)
        {
            var level = LevelFromString(levelString);

            // Null covers both text that fails to decompress and text that decompresses but fails
            // to parse.
            var invalid = level == null;
            InvalidFormatMessage.SetActive(invalid);

            if (invalid)
            {
                return;
            }

            var existingCommunityLevels =
                StorageController.GetLevelDefinition(Storage.Community, level.LevelDefinition.Uuid);

            // A level with this Uuid is already in community storage, so nothing is saved here;
            // the input is hidden and AddAsNewClicked, OverwriteExistingClicked or CancelClicked
            // decide.
            if (existingCommunityLevels != null)
            {
                ControlConflictResolutionButtonsVisibility(true);
                return;
            }

            try
            {
                // Saves the parsed level together with its decompressed text.
                StorageController.SaveCommunityLevel(level, CompressUtils.Decompress(levelString));
                
                Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelAdded, level);

                // Success clears the panel and stops sensing edits, so the cleared field cannot
                // queue another parse.
                ControlUIVisibility(false);
            }
            catch (Exception e)
            {
                // A failed save is logged and shows the write error, and the text stays in the
                // field.
                Debug.LogError(e);
                WriteFailedMessage.SetActive(true);
            }
        }
        /// <summary>
        /// Returns null instead of throwing: for text that Decompress turns into null, and for any
        /// exception from Codec.ParseLevel, which is logged.
        /// </summary>
        static Level.Level LevelFromString(string levelString)
        {
            var value = CompressUtils.Decompress(levelString);
            if (value == null)
            {
                return null;
            }

            try
            {
                return Codec.ParseLevel(value);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return null;
            }
        }

        [UsedImplicitly]
        public void AddAsNewClicked()
        {
            // The conflict section only hides the input field, so LevelText.text still holds the
            // string that ProcessLevelString parsed.
            var level = LevelFromString(LevelText.text);
            // A fresh Uuid stops the stored copy from matching the existing community level.
            level.LevelDefinition.Uuid = Guid.NewGuid().ToString();
            SaveLevel(level);
        }

        [UsedImplicitly]
        public void OverwriteExistingClicked()
        {
            // Keeps the parsed Uuid, which is the one already present in community storage.
            var level = LevelFromString(LevelText.text);
            SaveLevel(level);
        }

        public void CancelClicked()
        {
            // Returns to an empty, focused input with sensing on, discarding the pasted text.
            ControlUIVisibility(true);
        }

        private void SaveLevel(Level.Level level)
        {
            try
            {
                // Unlike ProcessLevelString, this save passes an empty string rather than the
                // decompressed text.
                StorageController.SaveCommunityLevel(level, "");
                
                Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelAdded, level);

                ControlUIVisibility(false);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                WriteFailedMessage.SetActive(true);
            }
        }

        private void ControlUIVisibility(bool adding)
        {
            // Sensing is switched off before the text is cleared and set to its final value only
            // afterwards, so the clearing cannot queue a parse through LevelTextChanged.
            sensingChanges = false;
            LevelText.text = "";

            InvalidFormatMessage.SetActive(false);
            WriteFailedMessage.SetActive(false);
            // Also brings the input field back if the conflict section was showing.
            ControlConflictResolutionButtonsVisibility(false);


            sensingChanges = adding;
            if (adding)
            {
                // Only when adding, the field is selected and activated so the player can paste at
                // once.
                LevelText.Select();
                LevelText.ActivateInputField();
            }
        }

        private void ControlConflictResolutionButtonsVisibility(bool visible)
        {
            // The input field and DuplicitySection always get opposite states here, so exactly one
            // of them is shown.
            LevelText.gameObject.SetActive(!visible);
            DuplicitySection.gameObject.SetActive(visible);
        }

    }
}
