/*
 * Declares a configuration with one PlaceableCategory, an enum whose only member is Hidden.
 */
namespace Game.Placeables{
   public interface IPlaceableConfiguration
   {
      public PlaceableCategory Category { get; }
   }
}
