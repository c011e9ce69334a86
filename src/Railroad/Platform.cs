/*
 * Declares a platform tied to a Station under a number, set together by SetStation, which also
 * exposes its Connection.
 */
namespace Game.Railroad
{
  public interface Platform
  {
     public Station Station { get; }
     public int StationNumber { get; }
     void SetStation(Station station, int platformNumber);
     public Connection Connection {  get; }
  }
}
