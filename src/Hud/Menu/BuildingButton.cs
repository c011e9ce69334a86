/*
 * One entry of the build menu, bound to a building item. Setting BuildingItem fills in the label,
 * icon, research lock and price. While the button is enabled it subscribes to inventory, editor
 * and level events to keep its inventory badge, edit controls and interactable state up to date. A
 * click resets the menu through BuildButtons.Hide, stores itself as the last selection, awaits a
 * builder for the item and gives it to the game grid, then highlights itself and shows an optional
 * settings panel; Deselect removes both.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Game.Board.Build;
using Game.Building;
using Game.Building.AutoBlock;
using Game.Building.Track;
using Game.Context;
using Game.Controller;
using Game.Hud.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Menu {
    public class BuildingButton : AbstractUiView {
        /// <summary>
        /// Factory for the settings panel; BuildButtons sets it only on the auto-block button.
        /// </summary>
        public delegate GameObject PanelProvider();

        public TextMeshProUGUI FontIcon;
        public Image ImageIcon;

        [Space]
        public UnlockedByResearch UnlockedByResearch;
        [Space]
        public TextMeshProUGUI InventoryAmountPlayMode;
        public TextMeshProUGUI InventoryAmountEditor;
        public GameObject InventoryAmountBadge;
        public GameObject InventoryAmountChangeButtons;
        public Button InventoryDecreaseAmount;

        public PanelProvider SettingsPanelProvider;

        /// <summary>
        /// Created on the first click through SettingsPanelProvider, then only toggled by OnClick
        /// and Deselect.
        /// </summary>
        private GameObject settingsPanel;

        private GameButton gameButton;
        private TextChangeButton textChangeButton;
        private IBuildingItem buildingItem;

        public IBuildingItem BuildingItem {
            get { return buildingItem; }
            set {
                buildingItem = value;

                if (buildingItem.UnlockedBy != null) {
                    // Research lock input is set only when the item names the research that
                    // unlocks it.
                    UnlockedByResearch.UnlockedBy = new List<ResearchController.Research>(){ buildingItem.UnlockedBy.Value };
                }

                if (buildingItem is TrackItem trackItem) {
                    // Track items pass their research value, for example "120 km/h", as an extra
                    // argument to the localized label.
                    buildingItem.Name.FillLocalizedString(text => gameButton.Text.text = text, $"{trackItem.ResearchValue} km/h");
                    UnlockedByResearch.ResearchedValue = trackItem.ResearchValue;
                } else {
                    buildingItem.Name.FillLocalizedString(text => gameButton.Text.text = text);
                }

                // A font icon wins over an image icon; if both are null, neither icon object is
                // toggled.
                if (buildingItem.FontIcon != null) {
                    FontIcon.gameObject.SetActive(true);
                    ImageIcon.gameObject.SetActive(false);
                    FontIcon.text = buildingItem.FontIcon;
                } else if (buildingItem.ImageIcon != null) {
                    FontIcon.gameObject.SetActive(false);
                    ImageIcon.gameObject.SetActive(true);
                    ImageIcon.sprite = Resources.Load<Sprite>(buildingItem.ImageIcon);
                }

                // The price is set only when the item has a buy price; otherwise the prefab's
                // price text stays.
                if (buildingItem.BuyPrice != null) {
                    gameButton.SetPrice((int)buildingItem.BuyPrice.Value);
                }
            }
        }

        /// <summary>
        /// Read fresh from the inventory controller on every access, never cached.
        /// </summary>
        private int itemAmount => Ctx.Deps.InventoryController.GetAmountInInventory(buildingItem);

        private bool inEditor => Ctx.Deps.CurrentMode == GameMode.Editor;

        /// <summary>
        /// False when no level is loaded, when the level has no inventory, or when the item is not
        /// an inventory item.
        /// </summary>
        private bool canBuildFromInventory =>
            Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition?.HasInventory == true &&
            BuildingItem.IsInventoryItem;

        /// <summary>
        /// True only for Economy scoring; with no current level the comparison gives false.
        /// </summary>
        private bool canBuildFromWallet => Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == Level.ScoringModel.Economy;

        /// <summary>
        /// Shown if any one condition holds. Example: in play mode without economy, with 0 items,
        /// but WasOnce true, the button stays visible.
        /// </summary>
        private bool beShown => inEditor
                                || Ctx.Deps.GameControllers.Wallet.EconomyEnabled
                                || itemAmount > 0
                                || Ctx.Deps.InventoryController.WasOnce(BuildingItem)
            ;

        /// <summary>
        /// Editor mode always allows building; otherwise Economy scoring or an inventory level with
        /// an inventory item is needed.
        /// </summary>
        public bool IsInteractable => inEditor || canBuildFromWallet || canBuildFromInventory;

        private void Awake() {
            base.Awake();
            // Both components come from this GameObject; the BuildingItem setter and the update
            // methods use them.
            gameButton = GetComponent<GameButton>();
            textChangeButton = GetComponent<TextChangeButton>();
        }

        protected override void OnEnable() {
            base.OnEnable();
            // Each subscription here has a matching removal in OnDisable.
            Ctx.Deps.EventManager.InventoryPresenceChanged += UpdateInventoryButtonVisibility;
            Ctx.Deps.EventManager.InventoryCountChanged += UpdateInventoryCount;
            Ctx.Deps.EventManager.EditorStarted += UpdateInventoryButtonVisibility;
            Ctx.Deps.EventManager.EditorStarted += UpdateButtonInteractivity;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.LevelStarted, UpdateInventoryButtonVisibility);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.LevelStarted, UpdateButtonInteractivity);
            // Refreshes right away so a button enabled after these events fired still starts out
            // correct.
            UpdateInventoryButtonVisibility();
            UpdateButtonInteractivity();
        }

        protected override void OnDisable() {
            base.OnDisable();
            Ctx.Deps.EventManager.InventoryPresenceChanged -= UpdateInventoryButtonVisibility;
            Ctx.Deps.EventManager.InventoryCountChanged -= UpdateInventoryCount;
            Ctx.Deps.EventManager.EditorStarted -= UpdateInventoryButtonVisibility;
            Ctx.Deps.EventManager.EditorStarted -= UpdateButtonInteractivity;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.LevelStarted, UpdateInventoryButtonVisibility);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.LevelStarted, UpdateButtonInteractivity);
        }

        public void UpdateButtonVisibility() {
            // Returns early when the current state already matches, so Show or Hide runs only on a
            // change.
            if (beShown == IsShownSelf()) {
                return;
            }

            if (beShown) {
                Show();
            } else {
                Hide();
            }
        }

        /// <summary>
        /// Adapters that ignore their argument and match the event signatures.
        /// </summary>
        private void UpdateInventoryButtonVisibility(object[] a) {
            UpdateInventoryButtonVisibility();
        }

        private void UpdateInventoryButtonVisibility(Level.LevelDefinition a) {
            UpdateInventoryButtonVisibility();
        }

        private void UpdateInventoryButtonVisibility() {
            // Does nothing before an item is assigned or while no level is loaded.
            if (buildingItem == null || Ctx.Deps.LevelController.CurrentLevel == null) {
                return;
            }

            if (buildingItem.IsInventoryItem && Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.HasInventory) {
                UpdateInventoryCount();
                // The add and remove controls for inventory show only in the editor; the count
                // badge is handled by UpdateInventoryCount.
                InventoryAmountChangeButtons.SetActive(inEditor);
            } else {
                InventoryAmountBadge.SetActive(false);
                InventoryAmountChangeButtons.SetActive(false);
            }
        }

        private void UpdateButtonInteractivity(object[] a) {
            UpdateButtonInteractivity();
        }

        private void UpdateButtonInteractivity(Level.LevelDefinition a) {
            UpdateButtonInteractivity();
        }

        private void UpdateButtonInteractivity() {
            if (buildingItem == null) {
                return;
            }

            gameButton.Button.interactable = IsInteractable;
            // The text-change and research-lock components are active only in play mode with
            // Economy scoring.
            textChangeButton.enabled = !inEditor && canBuildFromWallet;
            UnlockedByResearch.enabled = !inEditor && canBuildFromWallet;
        }

        public void UpdatePriceVisibility() {
            gameButton.UpdatePriceVisibility();
        }

        public async void OnClick() {
            // Hide deselects every button, so it runs before this button highlights itself.
            Ctx.Deps.GameButtons.BuildButtons.Hide();
            Ctx.Deps.GameButtons.BuildButtons.LastSelected = this;
            // The await lets the grid update and the highlight happen after the builder is
            // created, possibly in a later frame.
            var builder = await buildingItem.CreateBuilder(Ctx.Deps.GameGrid.gameObject.transform);
            Ctx.Deps.GameGrid.SetBuilder(builder, buildingItem);
            gameButton.Highlight();
            if (SettingsPanelProvider != null) {
                if (settingsPanel == null) {
                    settingsPanel = SettingsPanelProvider.Invoke();
                    // Passing false keeps the panel's local position, rotation and scale when it
                    // is reparented under this button.
                    settingsPanel.transform.SetParent(gameObject.transform, false);
                } else {
                    settingsPanel.SetActive(true);
                }
            }
        }

        public void Deselect() {
            gameButton.ClearHighlight();
            if (settingsPanel != null) {
                settingsPanel.SetActive(false);
            }
        }

        private void UpdateInventoryCount() {
            // The text still shows the old count, so a mismatch means the amount changed; only
            // then does the badge pulse.
            if (int.Parse(InventoryAmountPlayMode.text) != itemAmount) {
                AnimateInventoryAmount();
            }

            // The count badge shows only in play mode; both labels are always updated.
            InventoryAmountBadge.SetActive(!inEditor);
            InventoryAmountPlayMode.text = itemAmount.ToString();
            InventoryAmountEditor.text = itemAmount.ToString();

            // The decrease button is disabled when the count is 0.
            InventoryDecreaseAmount.interactable = itemAmount > 0;
            gameButton.Button.interactable = IsInteractable;
        }

        public void AnimateInventoryAmount() {
            // DOComplete finishes any running tween first so pulses don't pile up; then a scale
            // punch of 1.1 lasts 0.5 s with 2 vibrations and 0.1 elasticity.
            InventoryAmountBadge.transform.DOComplete();
            InventoryAmountBadge.transform.DOPunchScale(new Vector3(1.1f, 1.1f, 1.1f), 0.5f, 2, 0.1f).Play();
        }

        public void IncreaseInventoryCountClicked() {
            // Changes the inventory by one item for each click.
            Ctx.Deps.InventoryController.AddItem(buildingItem, 1);
        }

        public void DecreaseInventoryCountClicked() {
            Ctx.Deps.InventoryController.RemoveItem(buildingItem, 1);
        }
    }
}
