/*
 * Enumerates placeable categories; Decoration is the only member, so it is also value zero.
 */
namespace Game.Placeables
{
   public enum Category
   {
      Decoration,
   }
}
