/*
 * A decoration whose displayed scale tracks its integer Size. It also holds a fill colour, and a
 * target scale and colour that DiamondCollider writes on hover. The nested SavedDiamond captures
 * size and world position for saving.
 */
using System;
using Game.Board;
using UnityEngine;

namespace Game.Decoration
{
    public class Diamond : MonoBehaviour
    {
        public int Size;
        public int MaxSize = 7;
        public SpriteRenderer Fill;
        public Colors Colors;
        public Vector3 targetScale;
        public Color targetColor;

        private void Awake()
        {
            // Colours come from the current main controller at Awake, so the default target colour
            // is in place before any hover.
            this.Colors = MainControllerHolder.Current.GetColors();
            targetColor = Colors.DiamondsDefaultColor;
        }

        public void SetFillColor(Color color)
        {
            Fill.color = color;
        }

        public void SetSize(int size)
        {
            if (Size == size)
            {
                return;
            }

            // Sizes above this diamond's MaxSize are ignored, leaving the current size.
            if (size > MaxSize)
            {
                return;
            }

            this.targetScale = Vector3.one;
            Size = size;
            // Scale is 0.3 per size step: size 3 gives 0.9, size 7 gives 2.1.
            transform.localScale = targetScale * (Size * 0.3f);
        }

        [Serializable]
        public class SavedDiamond
        {
            public readonly int Size;
            public readonly Vector3 Position;

            private SavedDiamond()
            {
                
            }
            
            public SavedDiamond(Diamond diamond)
            {
                this.Size = diamond.Size;
                this.Position = diamond.transform.position;
            }
        }
    }
}
