/*
 * Lets a board object return its railroad IConnectionBoundToStation.
 */
using Game.Railroad;

namespace Game.Board
{
    public interface IBoardConnectionBoundToStation
    {
        IConnectionBoundToStation ConnectionBoundToStation { get; }
    }
}
