/*
 * Base for connections drawn at a single grid point. A subclass fixes the connection type, stores
 * the instance in TConnection through its own property, and calls InitConnectionStub to record the
 * grid point and move to its board position. Position, grid point and visual-state node all come
 * from that one point and that connection.
 */
using Game.Contract;
using Game.Hud;
using Game.Railroad;
using UnityEngine;
using Track = Game.Railroad.Track;

namespace Game.Board
{
    public abstract class BoardConnectionStub<T> : BoardConnection where T : Connection
    {
        public TitlePanel TagTitlePanel;
        public Vector2 GridPoint;
        protected T TConnection;

        protected override Connection Connection => TConnection;

        public override Tag Tag => TagTitlePanel;

        public void InitConnectionStub(Vector2 point)
        {
            GridPoint = point;
            transform.position = GameBoard.ScalePoint(point, 0);
        }

        public override Vector3 GetPosition()
        {
            return transform.position;
        }

        public override Bounds GetBounds()
        {
            // A unit box at the position; subclasses may enlarge it.
            return new Bounds(transform.position, Vector3.one);
        }

        public override Vector2 GetGridPoint()
        {
            return GridPoint;
        }

        public override Node GetNodeForVisualState()
        {
            return TConnection;
        }
    }
}
