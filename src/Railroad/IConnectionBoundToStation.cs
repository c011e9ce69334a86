/*
 * Declares a settable Station binding plus a read-only int maximum distance from that station.
 */
namespace Game.Railroad
{
   public interface IConnectionBoundToStation
   {
      public Station Station { get; set; }
      public int MaxDistanceFromStation { get; }
   }
}
