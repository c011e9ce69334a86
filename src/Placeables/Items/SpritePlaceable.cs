/*
 * Placeable that uses one shared sprite prefab. Once placed, it fills that prefab with a sprite
 * loaded from its own address. Its saved state adds the sprite address, so Load rebuilds the same
 * sprite choice.
 */
using System;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utils;

namespace Game.Placeables.Items
{
    public class SpritePlaceable : AddressablePlaceable
    {
        public const string SpritePlaceableAddress = "Placeables/Sprite Placeable.prefab";
        private readonly string spriteAddress;

        public SpritePlaceable(string spriteAddress) : base(SpritePlaceableAddress)
        {
            this.spriteAddress = spriteAddress;
        }

        protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
        {
            // The base call must come first: it stores the component that the load callback
            // fetches through GetBoardObject.
            base.OnBoardObjectLoaded(boardPlaceable);
            AsyncUtils.LoadAssetAsync<Sprite>(spriteAddress, spriteHandle =>
            {
                // The placed prefab must carry a BoardSpritePlaceable, or this cast throws.
                GetBoardObject<BoardSpritePlaceable>().SetSprite(spriteHandle.Result);
            });
        }

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedSpritePlaceable(this);
        }

        [System.Serializable]
        public class SavedSpritePlaceable : SavedAddressablePlaceable
        {
            private readonly string spriteAddress;

            private SavedSpritePlaceable()
            {
            }

            public SavedSpritePlaceable(SpritePlaceable placeable) : base(placeable)
            {
                this.spriteAddress = placeable.spriteAddress;
            }

            public override IPlaceable Load()
            {
                return new SpritePlaceable(spriteAddress);
            }
        }
    }
}
