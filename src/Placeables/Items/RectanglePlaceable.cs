/*
 * Rectangle decoration built from a fixed prefab address; unlike the base type, it is included in
 * saves.
 */
namespace Game.Placeables.Items
{
    public class RectanglePlaceable : AddressablePlaceable
    {
        public override bool ShouldBeSaved => true;

        public RectanglePlaceable() : base("Placeables/Rectangle.prefab")
        {
        }

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedRectanglePlaceable(this);
        }

        [System.Serializable]
        public class SavedRectanglePlaceable : SavedAddressablePlaceable
        {
            private SavedRectanglePlaceable()
            {
            }

            public SavedRectanglePlaceable(RectanglePlaceable placeable) : base(placeable)
            {
            }

            /// <summary>
            /// Builds a fresh rectangle from its fixed prefab rather than from any stored address.
            /// </summary>
            public override IPlaceable Load()
            {
                return new RectanglePlaceable();
            }
        }
    }
}
