/*
 * Base for a track piece joined by two endpoint slots, giving speed limits, neighbour wiring,
 * heading and saved state. Endpoints are attached by matching grid points, then read by path,
 * heading and routing code; MaxSpeedIdx is the one value persisted by SavedConnectionState.
 */
using Game.Board;
using Game.Train;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Game.Railroad
{
    public abstract class Connection : Node
    {
        /// <summary>
        /// Flags-like values: Both equals StartToEnd plus EndToStart.
        /// </summary>
        public enum Direction
        {
            None = 0,
            StartToEnd = 1,
            EndToStart = 2,
            Both = 3
        }

        // The speed limits for different tracks
        // Should be ordered from lowest to highest
        public virtual int MaxSpeedIdx { get; set; } = 0;
        public static readonly List<int> Speeds = new List<int> { 40, 80, 120, 200 };
        /// <summary>
        /// Length of one grid track piece; a 1000-long auto block counts as 10 pieces.
        /// </summary>
        public const int TenCentimetrosInMilimeters = 100;
        /// <summary>
        /// Converts km/h to m/s; 120 gives about 33.3.
        /// </summary>
        public override float MaxSpeed => MaxSpeedKmph / 3.6f;

        public int MaxSpeedKmph
        {
            get
            {
                // While shunting, the limit is the lower of the track speed and the shunting
                // speed.
                if (AllocationState != State.Shunting) return Speeds[MaxSpeedIdx];
                else return Mathf.Min(Speeds[MaxSpeedIdx], Shunting.MaxSpeedKmph);
            }
        }
        public bool Upgradable => MaxSpeedIdx < Speeds.Count - 1;

        /// <summary>
        /// An endpoint counts as a dead end when its only neighbour is this connection.
        /// </summary>
        public IEnumerable<Point> DeadEnds => EndPoints.Where(point => point.GetNeighbours().All(c => c == this));

        public abstract Vector2[] EndPointGridPoints { get; }
        public float GridDirectLength
        {
            get
            {
                var gridPoints = EndPointGridPoints;
                // Straight-line grid distance between the two endpoint grid points, ignoring the
                // track's real length.
                return (gridPoints[0]-gridPoints[1]).magnitude;
            }
        }

        public virtual bool Discontinuity => false;

        public override HashSet<Node> GetNeighbours()
        {
            return new HashSet<Node>(EndPoints.Where(ObjectUtils.NotNull));
        }
        public Point GetNextInPath(Point from)
        {
            // Returns the endpoint that is not from; a point that matches neither yields
            // EndPoints[0].
            if (!ReferenceEquals(EndPoints[0], from)) return EndPoints[0];
            return EndPoints[1];
        }

        public void AddNeighbour(Point point)
        {
            for (var i = 0; i < 2; i++)
            {
                // Fills the first empty slot whose grid point equals the point's; with no match
                // both slots stay as they were.
                if (point.GridPoint != EndPointGridPoints[i] || EndPoints[i] != null) continue;
                EndPoints[i] = point;
                break;
            }
        }

        public void RemoveNeighbour(Point point)
        {
            ReplaceNeighbour(point, null);
        }

        public void ReplaceNeighbour(Point oldPoint, Point newPoint)
        {
            // The old point must be one of the endpoints, since IndexOf returns -1 otherwise and
            // the array write throws.
            var index = System.Array.IndexOf(EndPoints, oldPoint);
            EndPoints[index] = newPoint;
        }

        public virtual float AzimuthFrom(Point point)
        {
            // East maps to 90 degrees and every other heading to 270.
            return HeadingFrom(point) == RailroadDirection.East ? 90 : 270;
        }

        public virtual RailroadDirection HeadingFrom(Point point)
        {
            // With a missing endpoint the heading defaults to East.
            if (EndPoints[0] == null || EndPoints[1] == null) return RailroadDirection.East;
            if (ReferenceEquals(point, EndPoints[0]))
            {
                // From EndPoints[0] at x 2 towards EndPoints[1] at x 5 the heading is East; from
                // EndPoints[1] it is West.
                if (EndPoints[1].GridPoint.x > point.GridPoint.x) return RailroadDirection.East;
                return RailroadDirection.West;
            }
            if (point.GridPoint.x > EndPoints[0].GridPoint.x) return RailroadDirection.West;
            return RailroadDirection.East;
        }

        public static bool EndpointSequenceMatch(Connection c1, Connection c2)
        {
            var intersection = c1.EndPoints.Intersect(c2.EndPoints).FirstOrDefault();
            // True when the shared point ends one connection and starts the other, so both run in
            // the same endpoint order.
            return ReferenceEquals(c1.EndPoints[1], intersection) && ReferenceEquals(c2.EndPoints[0], intersection)
               || ReferenceEquals(c1.EndPoints[0], intersection) && ReferenceEquals(c2.EndPoints[1], intersection);
        }

        public Point OppositePoint(Point point)
        {
            return ReferenceEquals(EndPoints[0], point) ? EndPoints[1] : EndPoints[0];
        }

        public bool UpgradeSpeed()
        {
            // MaxSpeedIdx stays within the Speeds list; both methods return false at the bounds
            // instead of changing it.
            if (MaxSpeedIdx == Speeds.Count - 1) return false;
            MaxSpeedIdx++;
            return true;
        }
        public bool DowngradeSpeed()
        {
            if (MaxSpeedIdx == 0) return false;
            MaxSpeedIdx--;
            return true;
        }

        /// <summary>
        /// Slot 0 is the start and slot 1 the end for every Direction value.
        /// </summary>
        public readonly Point[] EndPoints = new Point[2];

        public override BoardNode GetBoardNode()
        {
            return BoardConnection;
        }

        public abstract BoardConnection BoardConnection { get; }

        public override ISavedNodeState GetSavedState()
        {
            return new SavedConnectionState(this);
        }

        public virtual Vector3 TrainLabelPosition(Train.Train train)
        {
            return Vector3.zero;
        }

        public virtual float TrainSpawnSpeed(Train.Train train, float brakingDistance)
        {
            return 0f;
        }
    }
}
