/*
 * Declares route handling between semaphores and connections. PossiblePaths maps each Node to a
 * list of Paths. The query methods take flags for shunting and for allowing non-free or inactive
 * nodes. CreatePath and DeallocatePath set and release routes, and AreStationsConnected tests
 * whether two stations are linked.
 */
using System.Collections.Generic;

namespace Game.Railroad
{
  public interface IInterlocking
  {
     public Dictionary<Node, List<Path>> PossiblePaths {get;}
     void MatchDefaultPaths();
     IEnumerable<Path> GetPossiblePaths(Semaphore origin, bool shunting, bool  allowNonFreeNodes, bool allowInactiveNodes);
     IEnumerable<Path> GetPossiblePaths(Semaphore origin, Connection destination, bool shunting, bool allowNonFreeNodes, bool allowInactiveNodes);
     IEnumerable<Connection> GetPossibleDestinations(Semaphore origin, bool shunting, bool allowNonFreeNodes, bool allowInactiveNodes);
     /// <summary>
     /// Unlike the semaphore queries, GetPath works on any two Nodes, and allowNonFreeNodes is
     /// optional, with false as its default.
     /// </summary>
     Path GetPath(Node origin, Node destination, bool shunting, bool allowNonFreeNodes = false);
     Path CreatePath(Path path, bool shunting);
     Path CreatePath(Semaphore origin, Connection destination, bool shunting);
     Path DeallocatePath(Semaphore semaphore);
     void DeallocateFromConnection(Connection from, Point towards);
     void AddPath(Path path);
     void SortPaths ();
     void Clear();
     bool AreStationsConnected(Station station1, Station station2);
  }
}
