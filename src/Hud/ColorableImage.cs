/*
 * Wraps an Image as a Colorable: CurrentColor reads and writes the image colour directly,
 * DefaultColor is the colour at construction and AlternativeColor is the shared highlighted
 * colour.
 */
using Game.Board;
using Game.Hud;
using UIElements;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class ColorableImage : Colorable
    {
        private readonly Image image;
        private readonly Colors Colors;

        public ColorableImage(Image image, Colors colors)
        {
            this.image = image;
            Colors = colors;
            DefaultColor = image.color;
        }

        public Color CurrentColor
        {
            get => image.color;
            set => image.color = value;
        }

        public Color DefaultColor { get; }
        public Color AlternativeColor => Colors.HighlightedColor;
    }
}
