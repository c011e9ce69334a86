/*
 * Base row view for list panels. It holds one item and sets the row button's normal color from one
 * of three states: the highlight color, an alternate stripe for even rows when ColorEven is set,
 * or the color the button had at Awake. SetItem, Highlight and ClearHighlight change that state
 * and then call RefreshBackgroundColor, which writes the color through SetColor. FocusHighlight
 * works on its own, tweening the color for a short attention flash.
 */
using Game.Board;
using Game.Context;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Game.Hud.LeftPanel
{
    public abstract class AbstractListPanelItem<TItem> : Controller.AbstractUiView
    {
        public TItem Item;
        public bool ColorEven;
        protected bool Even;
        public bool Managed = true;
        protected Colors Colors;

        protected Button ButtonBg;
        
        /// <summary>
        /// Read once in Awake, before any recoloring, so rows that are neither striped nor
        /// highlighted can go back to the prefab's own color.
        /// </summary>
        private Color originalButtonColor;
        private bool highlighted;

        protected override void Awake()
        {
            base.Awake();
            ButtonBg = GetComponentInChildren<Button>();
            Colors = Ctx.Deps.Colors;
            if (ButtonBg != null)
            {
                var colorBlock = ButtonBg.colors;
                originalButtonColor = colorBlock.normalColor;
            }
        }

        public virtual void SetItem(TItem item, bool even)
        {
            Item = item;
            Even = even;
            // A reused row starts unhighlighted, so a highlight from its previous item is not
            // carried over.
            highlighted = false;
            RefreshBackgroundColor();
        }

        public virtual void RefreshBackgroundColor()
        {
            if (ButtonBg == null || Colors == null)
            {
                return;
            }
            if (highlighted)
            {
                SetColor(Colors.UiTableHighlightColor);
                return;
            }
            // Striping needs both flags; with ColorEven false, even rows also keep the original
            // color.
            SetColor(ColorEven && Even ? Colors.UiTableAlternateColor : originalButtonColor);
        }

        private void SetColor(Color color)
        {
            if (ButtonBg == null)
            {
                return;
            }
            // ColorBlock is a struct, so the copy has to be changed and then assigned back before
            // the button uses the new color.
            var colorBlock = ButtonBg.colors;
            colorBlock.normalColor = color;
            ButtonBg.colors = colorBlock;
        }


        public virtual void Highlight()
        {
            // The early return skips a redundant recolor when the row is already highlighted.
            if (highlighted)
            {
                return;
            }
            
            highlighted = true;
            RefreshBackgroundColor();
        }
    
        public virtual void ClearHighlight()
        {
            if (!highlighted)
            {
                return;
            }
            
            highlighted = false;
            RefreshBackgroundColor();
        }

        private Tween highlightTween;

        public void FocusHighlight()
        {

            var buttonBgColors = ButtonBg.colors;
            // A flash that is still running is completed first, which snaps the button to that
            // tween's end color before the new tween starts.
            highlightTween?.Complete();
            // Because of From(), the tween starts at UiSecondaryColor and fades over 2 seconds
            // back to the normal color read when the tween is built. Each step writes the whole
            // color block back to the button.
            highlightTween = DOTween.To(() => buttonBgColors.normalColor, value =>
            {
                buttonBgColors.normalColor = value;
                ButtonBg.colors = buttonBgColors;
            }, Colors.UiSecondaryColor, 2).From();
            highlightTween?.Restart(true);
        }
    }
}
