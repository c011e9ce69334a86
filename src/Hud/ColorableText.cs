/*
 * Wraps a TextMeshPro text as a Colorable: CurrentColor reads and writes the text colour directly,
 * DefaultColor is the colour at construction and AlternativeColor is the shared highlighted
 * colour.
 */
using Game.Board;
using Game.Hud;
using TMPro;
using UIElements;
using UnityEngine;

namespace Game.Hud
{
    public class ColorableText : Colorable
    {
        private readonly TextMeshProUGUI text;
        private readonly Colors Colors;

        public ColorableText(TextMeshProUGUI text, Colors colors)
        {
            this.text = text;
            Colors = colors;
            DefaultColor = text.color;
        }

        public Color CurrentColor
        {
            get => text.color;
            set => text.color = value;
        }

        public Color DefaultColor { get; }
        public Color AlternativeColor => Colors.HighlightedColor;
    }
}
