/*
 * Board component that shows a sprite handed to it after placement.
 */
using UnityEngine;

namespace Game.Placeables.Items
{
    public class BoardSpritePlaceable : BoardPlaceable
    {
        public SpriteRenderer SpriteRenderer;

        public void SetSprite(Sprite sprite)
        {
            SpriteRenderer.sprite = sprite;
        }
    }
}
