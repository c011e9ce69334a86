/*
 * Catalogue entry for the rectangle decoration, listed under Decoration; each call creates a fresh
 * RectanglePlaceable.
 */
using Game.Placeables.Items;
using Utils;

namespace Game.Placeables.Definitions
{
    public class RectanglePlaceableDefinition : IPlaceableDefinition
    {
        public CachedLocalizedString Name => "Rectangle";
        public Category Category => Category.Decoration;

        public IPlaceable CreatePlaceable()
        {
            return new RectanglePlaceable();
        }
    }
}
