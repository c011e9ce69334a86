using System;
using System.Collections.Generic;

namespace Game.Board.Build
{
    /// <summary>
    /// One step on the grid: a row step (north is +1) and a column step (east is +1). Directions
    /// with the same steps are equal, so any instance can serve as a dictionary key.
    /// </summary>
    public sealed class GridDirection : IEquatable<GridDirection>
    {
        public static readonly GridDirection Zero = new GridDirection(0, 0);
        public static readonly GridDirection N = new GridDirection(1, 0);
        public static readonly GridDirection Ne = new GridDirection(1, 1);
        public static readonly GridDirection E = new GridDirection(0, 1);
        public static readonly GridDirection Se = new GridDirection(-1, 1);
        public static readonly GridDirection S = new GridDirection(-1, 0);
        public static readonly GridDirection Sw = new GridDirection(-1, -1);
        public static readonly GridDirection W = new GridDirection(0, -1);
        public static readonly GridDirection Nw = new GridDirection(1, -1);

        /// <summary>
        /// Clockwise from north, so the index times 45 is the azimuth.
        /// </summary>
        public static readonly IReadOnlyList<GridDirection> AllDirections = new[] { N, Ne, E, Se, S, Sw, W, Nw };

        public int Row { get; }

        public int Column { get; }

        public GridDirection(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public bool IsZero => Row == 0 && Column == 0;
        public bool IsNorth => Row == 1 && Column == 0;
        public bool IsNorthEast => Row == 1 && Column == 1;
        public bool IsEast => Row == 0 && Column == 1;
        public bool IsSouthEast => Row == -1 && Column == 1;
        public bool IsSouth => Row == -1 && Column == 0;
        public bool IsSouthWest => Row == -1 && Column == -1;
        public bool IsWest => Row == 0 && Column == -1;
        public bool IsNorthWest => Row == 1 && Column == -1;

        public bool IsDiagonal()
        {
            return Row != 0 && Column != 0;
        }

        public GridDirection Opposite()
        {
            return new GridDirection(-Row, -Column);
        }

        /// <summary>
        /// Clockwise degrees from north (N 0, E 90, S 180, W 270). Zero has no azimuth and gives
        /// NaN, which equals no azimuth.
        /// </summary>
        public float GetAzimuth()
        {
            var index = IndexOf(this);
            return index < 0 ? float.NaN : index * 45f;
        }

        /// <summary>
        /// A track may go on straight or turn by 45 degrees to either side, so these are this
        /// direction and its two neighbours. Zero has none.
        /// </summary>
        public List<GridDirection> PossibleBuildDirections()
        {
            var index = IndexOf(this);
            if (index < 0)
            {
                return new List<GridDirection>();
            }
            return new List<GridDirection> { this, AllDirections[(index + 7) % 8], AllDirections[(index + 1) % 8] };
        }

        /// <summary>
        /// Rounds to the nearest multiple of 45 degrees, so 44.99 gives Ne and 359 gives N. Null or
        /// NaN gives Zero.
        /// </summary>
        public static GridDirection AzimuthToDirection(float? azimuth)
        {
            if (azimuth == null || float.IsNaN(azimuth.Value))
            {
                return Zero;
            }
            var steps = (int)Math.Floor(azimuth.Value / 45f + 0.5f);
            return AllDirections[(steps % 8 + 8) % 8];
        }

        private static int IndexOf(GridDirection direction)
        {
            for (var i = 0; i < AllDirections.Count; i++)
            {
                if (AllDirections[i].Equals(direction))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool Equals(GridDirection other)
        {
            return other is not null && Row == other.Row && Column == other.Column;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GridDirection);
        }

        public override int GetHashCode()
        {
            return Row * 397 ^ Column;
        }

        public static bool operator ==(GridDirection left, GridDirection right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(GridDirection left, GridDirection right)
        {
            return !(left == right);
        }
    }
}
