/*
 * Shows a bordered board panel sized in 96-unit cells, colored from the shared background color,
 * with a hover tint on its border.
 */
using Game.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Board
{
    public class BoardUIPanel : AbstractUiView, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Panel configuration")] 
        public int Rows = 7;
        public int Columns = 10;

        [Header("Colors")] 
        public Image PanelBorder;
        public Image PanelBackground;

        public Color AdjustmentColor;

        public Color HoverColor;

        public Vector2 Position;

        protected override void OnShow()
        {
            // Each grid cell is 96 units, so the default 10 columns by 7 rows gives 960 by 672.
            PanelBorder.rectTransform.sizeDelta = new Vector2(Columns * 96, Rows * 96);
            transform.position = Position;
            // The background is lightened by AdjustmentColor, then the Color multiply keeps RGB
            // and scales alpha by 0.8.
            PanelBackground.color = (Deps.Colors.BackgroundColor + AdjustmentColor) * new Color(1,1,1,0.8f);
            PanelBorder.color = Deps.Colors.BackgroundColor - AdjustmentColor;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Enter adds the tint; exit recomputes the base color instead of subtracting, so the
            // border always returns to its OnShow value.
            PanelBorder.color += HoverColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            PanelBorder.color = Deps.Colors.BackgroundColor - AdjustmentColor;
        }
    }
}
