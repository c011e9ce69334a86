/*
 * Tracks hints for a level, shows each one in a modal when asked for by ID, and saves which IDs
 * have been seen. Hints add themselves through RegisterHint. LevelStarted marks the controller
 * initialized, decides whether showing is suppressed through DoNotShowAgain, and notifies each
 * hint. ShowHint then opens HintsModal or only records the ID as seen. BoardCleared unregisters
 * all hints and resets the flags and sets, and SavedHintsController carries the seen IDs and the
 * suppression flag through saving and loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Hints;
using Game.Hud;
using Game.Level;
using UnityEngine;

namespace Game
{
    public class HintsController : Game.Controller.AbstractController
    {
        [Serializable]
        public class SavedHintsController
        {
            private readonly bool doNotShowAgain;
            private readonly List<string> seenIds;

            private SavedHintsController()
            {
            }

            public SavedHintsController(HintsController controller)
            {
                doNotShowAgain = controller.DoNotShowAgain;
                seenIds = controller.seenHintIds.ToList();
            }

            public void Load(HintsController controller)
            {
                // When the saved list is null, hints are disabled instead of an empty seen set
                // being restored.
                if (seenIds != null)
                {
                    controller.seenHintIds = new(seenIds.ToList());
                }
                else
                {
                    controller.Disabled = true;
                }

                controller.DoNotShowAgain = doNotShowAgain;
            }
        }

        private bool hintsEnabled = false;
        private List<IHint> hints = new();
        private HashSet<string> hintIds = new();
        private HashSet<string> seenHintIds = new();
        private HashSet<string> recurrentHintIds = new();

        private IGameControllers gameController;

        public List<IHint> Hints => new(this.hints);

        public GameObject HintsMainButton;

        public bool DoNotShowAgain = false;
        public bool Disabled = false;
        private bool initialized = false;

        private void OnEnable()
        {
            Deps.EventManager.BoardCleared += BoardCleared;
            Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, LevelStarted, false);
        }

        private void OnDisable()
        {
            Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, LevelStarted);
            Deps.EventManager.BoardCleared -= BoardCleared;
        }

        public void RegisterHint(IHint hint)
        {
            // Hints offered while this object is inactive are dropped silently and never get
            // OnRegistered.
            if (!gameObject.activeSelf) return;

            // A duplicate ID is rejected with an error, and the first hint with that ID stays
            // registered.
            if (this.hintIds.Contains(hint.Id))
            {
                Debug.LogError($"Hint with ID `{hint.Id}` already registered.");
                return;
            }

            this.hints.Add(hint);
            this.hintIds.Add(hint.Id);
            hint.OnRegistered();
        }

        public bool CanShowHint()
        {
            return this.initialized && !this.Disabled;
        }

        public void ShowHint(string id)
        {
            // Single throws unless exactly one registered hint has this ID.
            var found = this.Hints.Single(h => h.Id == id);
            if (found.DisplayedOnlyOnce && this.seenHintIds.Contains(id)) return;
            // While showing is suppressed the hint still counts as seen, so a DisplayedOnlyOnce
            // hint will not appear later even after BoardCleared resets the flag, unless the seen
            // set is cleared too.
            if (this.DoNotShowAgain)
            {
                this.seenHintIds.Add(id);
                return;
            }

            var modal = ModalDialogUiController.CreateCustom<HintsModal>();
            // CreateCustom may return null; nothing is shown then, but the ID is still marked as
            // seen.
            modal?.Show(id, showMenu: false);
            this.seenHintIds.Add(id);
        }

        public bool HasSeen(string id)
        {
            return this.seenHintIds.Contains(id);
        }

        private void BoardCleared()
        {
            foreach (var hint in hints) hint.OnUnregistered();
            this.initialized = false;
            this.DoNotShowAgain = false;
            this.Disabled = false;
            this.hints.Clear();
            this.hintIds.Clear();
            this.seenHintIds.Clear();
            // Removes and re-adds both event subscriptions after the reset.
            this.OnDisable();
            this.OnEnable();
        }

        private void LevelStarted(object[] args)
        {
            var level = (Game.Level.Level)args[0];
            gameController = Deps.GameControllers;
            // The hints button is shown only for an Economy scoring model with game controllers
            // available.
            HintsMainButton.gameObject.SetActive(gameController != null && level.LevelDefinition.ScoringModel == ScoringModel.Economy);
            // Suppression only accumulates here: a true Disabled or DoNotShowAgain keeps it true,
            // and a non-Economy level or missing game controllers also set it; only BoardCleared
            // sets it back to false.
            this.DoNotShowAgain = this.Disabled || this.DoNotShowAgain || level.LevelDefinition.ScoringModel != ScoringModel.Economy ||
                                  this.gameController == null;
            this.initialized = true;
            foreach (var hint in hints) hint.OnControllerInitialized();
        }

        public void ToggleHints()
        {
            var modal = ModalDialogUiController.CreateCustom<HintsModal>();
            // Works as a toggle: an open modal is hidden, otherwise the first hint marked
            // VisibleInMenu opens with the menu shown.
            if (modal.IsShown())
            {
                modal.Hide();
                return;
            }

            if (this.hints.Count > 0)
            {
                modal.Show(this.hints.First(hint => hint.VisibleInMenu).Id, showMenu: true);
            }
        }

        public void CloseHints()
        {
            var modal = ModalDialogUiController.CreateCustom<HintsModal>();
            if (modal.IsShown())
            {
                modal.Hide();
            }
        }
    }
}
