/*
 * Enumerates one member, Hidden, which is therefore also value zero.
 */
namespace Game.Placeables
{
   public enum PlaceableCategory
   {
      Hidden
   }
}
