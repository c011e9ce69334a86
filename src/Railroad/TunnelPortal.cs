/*
 * Point for a tunnel mouth, paired with a board portal that supplies its grid position and name
 * coordinates. The constructor links the board portal back to this portal. Adding a connection
 * refreshes the board portal's direction.
 */
using System.Linq;
using Game.Board;
using UnityEngine;

namespace Game.Railroad
{
    public class TunnelPortal : Point
    {
        public BoardTunnelPortal BoardTunnelPortal;
        public Tunnel Tunnel;
        /// <summary>
        /// GridPoint is read from the board portal on each access, so a board portal is needed
        /// here.
        /// </summary>
        public override Vector2 GridPoint => BoardTunnelPortal.GridPoint;
        public override float Length => 0;

        public int TunnelId { get; }

        public TunnelPortal(BoardTunnelPortal boardTunnelPortal, int tunnelId)
        {
            TunnelId = tunnelId;
            BoardTunnelPortal = boardTunnelPortal;
            if (boardTunnelPortal != null)
            {
                boardTunnelPortal.TunnelPortal = this;
            }

            if (boardTunnelPortal != null)
            {
                boardTunnelPortal.TunnelPortal = this;
                SetName(boardTunnelPortal.GridPoint.x, boardTunnelPortal.GridPoint.y);
            }
        }

        public override BoardNode GetBoardNode() { return BoardTunnelPortal; }

        public override string GetNamePrefix()
        {
            return "Tunnel";
        }


        public bool HasConnection(Connection connection)
        {
            // A null connection returns false.
            return connection != null && Connections.Contains(connection);
        }

        public override void AddConnection(Connection connection)
        {
            base.AddConnection(connection);
            if (BoardTunnelPortal != null)
            {
                // The refresh runs after the base add so that it sees the new connection.
                BoardTunnelPortal.UpdateDirection();
            }
        }

        public override void RemoveConnection(Connection connection)
        {
            base.RemoveConnection(connection);
        }

        public override void ReplaceConnection(Connection oldConnection, Connection newConnection)
        {
            base.ReplaceConnection(oldConnection, newConnection);
        }

    }
}
