/*
 * A debug panel, opened by an input action and filled with cheat and test actions. Awake hooks the
 * ShowDebugPanel input and OnDestroy unhooks it; the handler asks GameButtons to show the panel.
 * On show it copies the autosave flag and music intensity into its controls, and each UI update
 * swaps the cheating warning for the cheated notice and refreshes the intensity. The handlers
 * grant money or research, with cheating recorded first, or jump time, autosave, skip a chapter or
 * change the music.
 */
using System;
using Game.Context;
using Game.Controller;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Game.Hud.Menu {
    public class DebugPanel : AbstractUiView {
        public Toggle AutosaveEnabled;
        public GameObject CheatingWarning;
        public GameObject CheatedInfo;
        public Slider MusicIntensity;

        protected override void Awake() {
            base.Awake();
            // Hooked in Awake and unhooked in OnDestroy, so the shortcut does not depend on the
            // panel being shown.
            Deps.InputActions.UiControls.ShowDebugPanel.performed += OnShowDebugPanel;
        }

        void OnDestroy() {
            Deps.InputActions.UiControls.ShowDebugPanel.performed -= OnShowDebugPanel;
        }

        private void OnShowDebugPanel(InputAction.CallbackContext callbackContext) {
            Deps.GameButtons.ShowDebugPanel();
        }

        protected override void OnShow() {
            AutosaveEnabled.isOn = ((GameController)Deps.GameController).AutosaveEnabled;
            // SetValueWithoutNotify keeps this sync from firing MusicIntensityChanged, which would
            // set an override.
            MusicIntensity.SetValueWithoutNotify(Deps.MusicController.Intensity);
        }

        protected override void OnUiUpdate() {
            // The warning shows until the wallet records a cheat; after that the cheated notice
            // replaces it.
            CheatingWarning.SetActive(!Deps.GameControllers.Wallet.HasCheated);
            CheatedInfo.SetActive(Deps.GameControllers.Wallet.HasCheated);

            MusicIntensity.SetValueWithoutNotify(Deps.MusicController.Intensity);
        }


        public void AutosaveEnabledChanged() {
            ((GameController)Deps.GameController).AutosaveEnabled = AutosaveEnabled.isOn;
        }


        public void MoneyClicked() {
            // Cheating is recorded before the wallet changes, and the same holds for each cheat
            // handler below.
            Deps.GameControllers.Wallet.RecordCheating();
            Deps.GameControllers.Wallet.Plus(10_000);
        }

        public void MegaMoneyClicked() {
            Deps.GameControllers.Wallet.RecordCheating();
            Deps.GameControllers.Wallet.Plus(100_000);
        }

        public void ResearchPrimaryClicked() {
            Deps.GameControllers.Wallet.RecordCheating();
            Deps.GameControllers.Wallet.AddResearchPointsPrimary(10);
        }

        public void ResearchSecondaryClicked() {
            Deps.GameControllers.Wallet.RecordCheating();
            Deps.GameControllers.Wallet.AddResearchPointsSecondary(10);
        }

        public void ResearchAllClicked() {
            Deps.GameControllers.Wallet.RecordCheating();
            Deps.ResearchController.ResearchAll();
        }

        public void MusicIntensityChanged() {
            Deps.MusicController.SetIntensityOverride(MusicIntensity.value);
        }

        public void TimeJump() {
            // Moves the game clock forward by 15 minutes from its current time.
            Deps.GameControllers.TimeController.SetTime(Deps.GameControllers.TimeController.CurrentTime.Add(TimeSpan.FromMinutes(15)));
        }

        public void Autosave() {
            ((GameController)Deps.GameController).AutoSave();
        }

        public void SkipChapter() {
            // Tasks and narration are cleared before the active chapter is skipped.
            Deps.GameControllers.TasksController.Clear();
            Deps.NarrationController.Clear();
            Deps.StoryController.SkipActiveChapter();
        }

        public void ClearMusicIntensity() {
            Deps.MusicController.ClearIntensityOverride();
        }

        public void NextTrack() {
            Deps.MusicController.PlayByName(Deps.MusicController.GetRandomTrackName());
        }
    }
}
