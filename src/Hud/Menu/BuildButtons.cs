/*
 * Builds and runs the build menu. On Awake it adds one BuildingButton for each building item in
 * the Connections, Signals and Sensors sections, then caches the building buttons under the
 * connections and controls categories and the plain buttons under walls. Tool actions (track and
 * control buttons, walls, bulldoze, decorations) first call the public Hide, which puts the grid,
 * camera raycast, selections and placeable placing back into a neutral state, and only then
 * highlight their own button and pick a tool, so just that tool stays highlighted. While shown,
 * the panel follows inventory count changes to refresh which buttons are visible, and it adds
 * decoration buttons lazily, one per definition.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Board.Build;
using Game.Hud.Panels;
using UIElements;
using UnityEngine;

namespace Game.Hud.Menu {
    public class BuildButtons : VisibilityPanel {
        public AccordionItem TracksCategoryAccordion;
        public AccordionItem ControlsCategoryAccordion;
        public AccordionItem WallsCategoryAccordion;

        public MultiTargetButton Tracks;
        public GameObject ConnectionsCategory;

        public GameObject ConnectionsSection;
        public MultiTargetButton Controls;
        public GameObject ControlsCategory;

        public GameObject SignalsSection;
        public GameObject SensorsSection;

        public MultiTargetButton Walls;
        public GameObject WallsCategory;

        public MultiTargetButton Bulldoze;

        public GameButton ButtonPrefab;
        public AutoBlockSizePanel AutoBlockSizePanelPrefab;
        public GameButton BuildTrack0Button;

        public BuildingButton BuildingButtonPrefab;

        public GameButton BuildWallButton;
        public GameButton RemoveWallButton;

        public GameObject DecorationsCategory;
        public GameObject DecorationsContent;

        public GameObject InventoryExplanation;
        public GameObject InventoryExplanationRushHour;
        public GameObject InventoryExplanationOthers;

        /// <summary>
        /// Filled in Awake in the order Tracks, Controls, Walls, Bulldoze and used only to clear
        /// category highlights.
        /// </summary>
        private MultiTargetButton[] categoryButtons;
        private BuildingButton[] connectionsCategoryButtons;
        private BuildingButton[] controlsCategoryButtons;
        private MultiTargetButton[] wallCategoryButtons;

        /// <summary>
        /// The last track button the player chose; OnShow clicks it again so the track tool comes
        /// back each time the menu opens.
        /// </summary>
        private BuildingButton toSelect = null;

        /// <summary>
        /// Decoration definitions that already have a button, so repeated OnShow calls never create
        /// a second button for the same definition.
        /// </summary>
        private HashSet<Game.Placeables.IPlaceableDefinition> registeredPlaceables =
            new HashSet<Game.Placeables.IPlaceableDefinition>();

        /// <summary>
        /// Decoration buttons created in OnShow, kept so Hide can clear their highlight along with
        /// the other buttons.
        /// </summary>
        private List<GameButton> placeableButtons = new List<GameButton>();

        /// <summary>
        /// Write-only: a button is stored only if its item is a TrackItem, and otherwise the
        /// earlier value stays. For example, choosing a track and then a signal still leaves the
        /// track button in toSelect.
        /// </summary>
        public BuildingButton LastSelected {
            set {
                toSelect = value.BuildingItem is Building.Track.TrackItem ? value : toSelect;
            }
        }

        protected override void Awake() {
            base.Awake();
            categoryButtons = new[]{ Tracks, Controls, Walls, Bulldoze };

            // The same editor flag goes to every GetItems call below and to the BuildTrack0Button
            // filter.
            bool inEditor = Deps.CurrentMode == Context.GameMode.Editor;

            foreach (var item in Deps.BuildingItemRepository.GetItems(Building.BuildingCategory.Connections, inEditor)) {
                AddButton(ConnectionsSection, item);
            }

            foreach (var item in Deps.BuildingItemRepository.GetItems(Building.BuildingCategory.Signals, inEditor)) {
                AddButton(SignalsSection, item);
            }

            foreach (var item in Deps.BuildingItemRepository.GetItems(Building.BuildingCategory.Sensors, inEditor)) {
                AddButton(SensorsSection, item);
            }

            // These lookups run after the AddButton loops, so any buttons just added under these
            // categories are included. GetComponentsInChildren without includeInactive skips
            // inactive objects.
            connectionsCategoryButtons = ConnectionsCategory.GetComponentsInChildren<BuildingButton>();
            controlsCategoryButtons = ControlsCategory.GetComponentsInChildren<BuildingButton>();
            wallCategoryButtons = WallsCategory.GetComponentsInChildren<MultiTargetButton>();

            // Overwrites the field with a looked-up button. Because & binds tighter than ||, the
            // test reads (TrackItem and inEditor) or IsResearched: in the editor the first track
            // button qualifies, and in play mode the first researched item does. First throws if
            // no button matches.
            BuildTrack0Button = connectionsCategoryButtons
                .Where(button => button.BuildingItem is Building.Track.TrackItem & inEditor || button.BuildingItem.IsResearched)
                .Select(button => button.gameObject.GetComponent<GameButton>())
                .First();

            // Only the auto-block button gets a settings panel provider; if that item is absent,
            // no button gets one.
            var buildingButtonAB = connectionsCategoryButtons
                .FirstOrDefault(button => button.BuildingItem is Building.AutoBlock.AutoBlockItem);

            if (buildingButtonAB != null) {
                buildingButtonAB.SettingsPanelProvider = SettingsPanelProvider;
            }
        }

        /// <summary>
        /// Makes a new size panel under this menu; BuildingButton calls it only while it has no
        /// cached panel and then reparents the result under itself.
        /// </summary>
        private GameObject SettingsPanelProvider() {
            return Instantiate(AutoBlockSizePanelPrefab, transform).gameObject;
        }

        /// <summary>
        /// Setting BuildingItem makes the new button fill in its label, icon, research lock and
        /// price.
        /// </summary>
        private void AddButton(GameObject section, Building.IBuildingItem item) {
            var button = Instantiate(BuildingButtonPrefab, section.transform);
            button.BuildingItem = item;
        }

        protected override void OnShow() {
            // Paired with the unsubscribe in OnHide, so visibility refreshes only happen while the
            // menu is shown.
            Deps.EventManager.InventoryCountChanged += UpdateButtonsVisibility;

            if (DecorationsCategory.activeSelf) {
                // Each open only adds buttons for decoration definitions not yet in
                // registeredPlaceables.
                foreach (var definition in Deps.PlaceableController.GetCategory(Game.Placeables.Category.Decoration, true)
                             .Where(definition => !registeredPlaceables.Contains(definition))) {
                    var button = Instantiate(ButtonPrefab, DecorationsContent.transform);
                    definition.Name.FillLocalizedString(s => button.SetText(s));
                    // A price of 0 makes SetPrice hide the price text.
                    button.SetPrice(0);
                    button.SetResearched(true);
                    // Order matters: Hide shows the grid and cancels placing, so it must run
                    // before the highlight, the switch to placeable raycasting and ToPlace, or it
                    // would undo them.
                    button.Button.onClick.AddListener(() => {
                        Hide();
                        button.Button.Highlight();
                        PlaceableBuilding();
                        Deps.PlaceableController.ToPlace(definition);
                    });
                    registeredPlaceables.Add(definition);
                    placeableButtons.Add(button);
                }
            }

            if (toSelect != null) {
                // OnClick calls Hide and builds a new builder, which brings back the remembered
                // track tool.
                toSelect.OnClick();
            }

            UpdateExplanationShown();

            // Refreshes visibility first, then pulses each inventory badge once.
            UpdateButtonsVisibility();
            foreach (var button in connectionsCategoryButtons) {
                button.AnimateInventoryAmount();
            }

            foreach (var button in controlsCategoryButtons) {
                button.AnimateInventoryAmount();
            }
        }

        protected override void OnHide() {
            Deps.EventManager.InventoryCountChanged -= UpdateButtonsVisibility;
        }

        /// <summary>
        /// Coroutine that waits one frame before acting, so it must be run through StartCoroutine.
        /// </summary>
        public IEnumerator ShowTracksCategoryLate() {
            yield return null;
            TracksCategoryClicked();
        }


        /// <summary>
        /// Unlike the other category handlers, this one does not call Hide. It chooses the first
        /// usable connection only when the accordion is open and no track choice is remembered.
        /// </summary>
        public void TracksCategoryClicked() {
            HideCategories();
            if (TracksCategoryAccordion.IsOpen() && toSelect == null) {
                ActivateFirstConnectionButton();
            }
        }

        public void ControlsCategoryClicked() {
            HideCategories();
            Hide();
            // Hide runs first, so opening the category starts with a freshly selected control.
            if (ControlsCategoryAccordion.IsOpen()) {
                ActivateFirstControlsButton();
            }
        }

        public void WallsCategoryClicked() {
            HideCategories();
            Hide();
            // Auto-clicks the first wall-category button in hierarchy order, but only when it is
            // interactable.
            if (WallsCategoryAccordion.IsOpen() && wallCategoryButtons[0].IsInteractable()) {
                wallCategoryButtons[0].onClick.Invoke();
            }
        }

        public void BulldozeClicked() {
            // Hide clears the Bulldoze highlight, so the highlight is set only after Hide.
            HideCategories();
            Hide();
            Bulldoze.Highlight();
            Deps.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Bulldoze);
        }

        private void HideCategories() {
            foreach (MultiTargetButton categoryButton in categoryButtons) {
                categoryButton.ClearHighlight();
            }
        }

        /// <summary>
        /// Overload for plain buttons: only the highlight is cleared.
        /// </summary>
        private void Hide(MultiTargetButton[] buttons) {
            foreach (MultiTargetButton button in buttons) {
                button.ClearHighlight();
            }
        }

        /// <summary>
        /// Overload for building buttons: Deselect also hides any settings panel the button has
        /// opened.
        /// </summary>
        private void Hide(BuildingButton[] buttons) {
            foreach (BuildingButton button in buttons) {
                button.Deselect();
            }
        }

        /// <summary>
        /// Each button decides for itself whether it should be shown; see
        /// BuildingButton.UpdateButtonVisibility.
        /// </summary>
        private void UpdateButtonsVisibility() {
            foreach (var button in connectionsCategoryButtons) {
                button.UpdateButtonVisibility();
            }
            foreach (var button in controlsCategoryButtons) {
                button.UpdateButtonVisibility();
            }
        }

        public void UpdatePriceVisibility() {
            foreach (var button in connectionsCategoryButtons) {
                button.UpdatePriceVisibility();
            }
            foreach (var button in controlsCategoryButtons) {
                button.UpdatePriceVisibility();
            }
        }

        private void PlaceableBuilding() {
            Deps.GameGrid.Hide();
            Deps.CameraController.SetRaycastForPlaceable();
        }

        /// <summary>
        /// Shared reset used before every tool change: shows the grid, turns grid raycasting back
        /// on, deselects every category button, cancels placeable placing and clears the bulldoze
        /// and decoration highlights.
        /// </summary>
        public void Hide() {
            Deps.GameGrid.Show();

            Deps.CameraController.SetRaycastForGrid();

            Hide(connectionsCategoryButtons);
            Hide(controlsCategoryButtons);
            Hide(wallCategoryButtons);
            Deps.PlaceableController.CancelPlacing();
            Bulldoze.ClearHighlight();

            foreach (var button in placeableButtons) {
                button.Button.ClearHighlight();
            }
        }

        public void BuildWall() {
            Hide();
            // Hide first, then the tool type, then the highlight, so the reset cannot clear this
            // highlight.
            Deps.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Wall);
            BuildWallButton.Highlight();
        }

        public void RemoveWall() {
            Hide();
            Deps.GameGrid.SetTypeToBuild(GameGrid.TypeToBuild.RemoveWall);
            RemoveWallButton.Highlight();
        }

        public void ActivateFirstConnectionButton() {
            // Clicks the first connection button that is both shown and interactable; nothing
            // happens if there is none.
            connectionsCategoryButtons.FirstOrDefault(button => button.IsShown() && button.IsInteractable)?.OnClick();
        }

        private void ActivateFirstControlsButton() {
            controlsCategoryButtons.FirstOrDefault(button => button.IsShown() && button.IsInteractable)?.OnClick();
        }

        public BuildingButton GetButtonFor(Building.IBuildingItem buildingItem) {
            // Searches connections and then controls by reference equality and returns null if no
            // button matches; wall buttons are not searched.
            return connectionsCategoryButtons.Concat(controlsCategoryButtons).FirstOrDefault(button => button.BuildingItem == buildingItem);
        }

        /// <summary>
        /// The inventory explanation shows only in the editor on a level with an inventory, plus
        /// the rush-hour or the other variant. With no level loaded, the null-conditionals give
        /// false and all three are hidden. Example: editor, inventory, Economy scoring turns on
        /// InventoryExplanation and InventoryExplanationOthers.
        /// </summary>
        private void UpdateExplanationShown() {
            bool inEditor = Game.Context.Ctx.Deps.CurrentMode == Game.Context.GameMode.Editor;
            bool hasInventory = Deps.LevelController?.CurrentLevel?.LevelDefinition?.HasInventory == true;
            bool isRushHour = Deps.LevelController?.CurrentLevel?.LevelDefinition?.ScoringModel ==
                              Level.ScoringModel.RushHour;

            InventoryExplanation.SetActive(inEditor && hasInventory);
            InventoryExplanationRushHour.SetActive(inEditor && hasInventory && isRushHour);
            InventoryExplanationOthers.SetActive(inEditor && hasInventory && !isRushHour);
        }
    }
}
