/*
 * Declares a placeable factory with a localized name and a Category, whose CreatePlaceable returns
 * an IPlaceable.
 */
using Utils;

namespace Game.Placeables
{
    public interface IPlaceableDefinition
    {
        public CachedLocalizedString Name { get; }
        public Category Category { get; }
        public IPlaceable CreatePlaceable();
    }
}
