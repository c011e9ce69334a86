/*
 * Shows the grid's auto-block size and changes it through the build-control increase and decrease
 * input actions or the public click methods. Each change calls the grid, then rewrites the label
 * and the decrease button's state from the grid's new value. Handlers are attached in OnShow and
 * removed in OnHide, which OnDestroy also calls, so no handler stays on the shared input actions
 * after the panel is gone.
 */
using Game.Controller;
using TMPro;
using UnityEngine.UI;

namespace Game.Hud.Menu
{
    public class AutoBlockSizePanel : AbstractUiView
    {
        public Button DecreaseSize;

        public TextMeshProUGUI AutoblockSize;

        private void OnDestroy()
        {
            OnHide();
        }
    
        protected override void OnShow()
        {
            base.OnShow();
            AutoblockSize.text = Deps.GameGrid.AutoBlockSize.ToString();
            Deps.InputActions.BuildControls.IncreaseSize.performed += OnSizePlusClicked;
            Deps.InputActions.BuildControls.DecreaseSize.performed += OnSizeMinusClicked;
            
            UpdateButtons();
        }

        protected override void OnHide()
        {
            base.OnHide();
            Deps.InputActions.BuildControls.IncreaseSize.performed -= OnSizePlusClicked;
            Deps.InputActions.BuildControls.DecreaseSize.performed -= OnSizeMinusClicked;
        }

        private void OnSizePlusClicked(UnityEngine.InputSystem.InputAction.CallbackContext obj)
        {
            // Presses are ignored unless the panel is currently shown.
            if (!IsShown())
                return;
            
            AutoBlockPlusClicked();
        }
        private void OnSizeMinusClicked(UnityEngine.InputSystem.InputAction.CallbackContext obj)
        {
            if (!IsShown())
                return;
            
            AutoBlockMinusClicked();
        }
    
        public void AutoBlockPlusClicked()
        {
            Deps.GameGrid.OnSizeIncrease();
            AutoblockSize.text = Deps.GameGrid.AutoBlockSize.ToString();
            UpdateButtons();
        }

        public void AutoBlockMinusClicked()
        {
            Deps.GameGrid.OnSizeDecrease();
            AutoblockSize.text = Deps.GameGrid.AutoBlockSize.ToString();
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // The decrease button is disabled at size 1 or below, e.g. size 2 enables it and size
            // 1 disables it. The increase button is never changed here.
            DecreaseSize.interactable = Deps.GameGrid.AutoBlockSize > 1;
        }
    }
}
