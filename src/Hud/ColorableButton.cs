/*
 * Wraps a MultiTargetButton as a Colorable with two states: the button's normal colour captured at
 * construction, and the shared highlighted colour. Setting CurrentColor to exactly
 * AlternativeColor highlights the button; any other value clears the highlight.
 */
using Game.Board;
using Game.Hud;
using UIElements;
using UnityEngine;

namespace Game.Hud
{
    public class ColorableButton : Colorable
    {
        private readonly MultiTargetButton button;
        private readonly Colors colors;

        public ColorableButton(MultiTargetButton button, Colors colors)
        {
            this.button = button;
            this.colors = colors;
            DefaultColor = button.colors.normalColor;
        }

        private bool highlighted;

        public Color CurrentColor
        {
            // The getter answers from the flag, not the button, so reading back after setting any
            // third colour gives DefaultColor.
            get => highlighted ? AlternativeColor : DefaultColor;
            set
            {
                if (value == AlternativeColor)
                {
                    highlighted = true;
                    button.Highlight();
                }
                else
                {
                    highlighted = false;
                    button.ClearHighlight();
                }
            }
        }

        public Color DefaultColor { get; }
        public Color AlternativeColor => colors.HighlightedColor;
    }
}
