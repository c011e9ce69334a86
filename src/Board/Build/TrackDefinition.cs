using System.Collections.Generic;
using System.Linq;

namespace Game.Board.Build
{
    /// <summary>
    /// The alphabet of a level's grid rows. A track cell is the Braille pattern U+2800 plus its
    /// direction bits. Station letters, platform numbers, autoblock marks and tunnel portal glyphs
    /// are read by GameGrid itself. The glyph that follows a cell's char (a signal, sensor,
    /// freight platform or coach yard) is a combining mark, so it shares that cell's column.
    /// </summary>
    public static class TrackDefinition
    {
        private const char TrackGlyphBase = '\u2800';

        /// <summary>
        /// One bit per direction, clockwise from north: N 1, Ne 2, E 4, Se 8, S 16, Sw 32, W 64,
        /// Nw 128.
        /// </summary>
        public static readonly Dictionary<GridDirection, byte> DirectionMasks =
            GridDirection.AllDirections.Select((direction, index) => (direction, mask: (byte)(1 << index)))
                .ToDictionary(pair => pair.direction, pair => pair.mask);

        public static readonly Dictionary<byte, GridDirection> DirectionMasksReversed =
            DirectionMasks.ToDictionary(pair => pair.Value, pair => pair.Key);

        /// <summary>
        /// Every track shape a cell may hold: one to four directions where each direction has a
        /// partner at 135 or 180 degrees, as a switch links only tracks more than 90 degrees apart.
        /// </summary>
        public static readonly Dictionary<char, byte> PossibleTracks =
            Enumerable.Range(1, 255).Select(mask => (byte)mask).Where(IsPossibleTrack)
                .ToDictionary(mask => (char)(TrackGlyphBase + mask), mask => mask);

        public static readonly Dictionary<byte, char> PossibleTracksReversed =
            PossibleTracks.ToDictionary(pair => pair.Value, pair => pair.Key);

        /// <summary>
        /// Contents with a char of their own. The autoblock marks that follow a station letter are
        /// autoblock cells themselves; '=', 'Ϗ' and 'ϓ' read as '-'.
        /// </summary>
        public static readonly Dictionary<char, GridCell.ContentType> ContentMap = new Dictionary<char, GridCell.ContentType>
        {
            { '#', GridCell.ContentType.Wall },
            { '.', GridCell.ContentType.FakeWall },
            { '_', GridCell.ContentType.Platform },
            { '~', GridCell.ContentType.Sink },
            { '-', GridCell.ContentType.AutoBlock },
            { '=', GridCell.ContentType.AutoBlock },
            { 'Ϗ', GridCell.ContentType.AutoBlock },
            { 'ϓ', GridCell.ContentType.AutoBlock },
            { '>', GridCell.ContentType.AutoBlockRoutingSensor },
            { ']', GridCell.ContentType.AutoBlockArrivalSensor },
            { ')', GridCell.ContentType.AutoBlockBothSensors },
        };

        public static readonly Dictionary<GridCell.ContentType, char> ContentMapReversed = new Dictionary<GridCell.ContentType, char>
        {
            { GridCell.ContentType.Wall, '#' },
            { GridCell.ContentType.FakeWall, '.' },
            { GridCell.ContentType.Platform, '_' },
            { GridCell.ContentType.Sink, '~' },
            { GridCell.ContentType.AutoBlock, '-' },
            { GridCell.ContentType.AutoBlockRoutingSensor, '>' },
            { GridCell.ContentType.AutoBlockArrivalSensor, ']' },
            { GridCell.ContentType.AutoBlockBothSensors, ')' },
        };

        /// <summary>
        /// Combining marks outside the tunnel portal range: arrows give a signal's side (above for
        /// manual, harpoons for auto, below for shunting), small letters the rest.
        /// </summary>
        public static readonly Dictionary<GridCell.ContentType, char> SignalMapReversed = new Dictionary<GridCell.ContentType, char>
        {
            { GridCell.ContentType.ManualSemaphoreEast, '\u20D7' },
            { GridCell.ContentType.ManualSemaphoreWest, '\u20D6' },
            { GridCell.ContentType.AutoSemaphoreEast, '\u20D1' },
            { GridCell.ContentType.AutoSemaphoreWest, '\u20D0' },
            { GridCell.ContentType.ShuntingSemaphoreEast, '\u20EF' },
            { GridCell.ContentType.ShuntingSemaphoreWest, '\u20EE' },
            { GridCell.ContentType.RoutingSensor, '\u036C' },
            { GridCell.ContentType.ArrivalSensor, '\u0363' },
            { GridCell.ContentType.BothTrackSensors, '\u036F' },
            { GridCell.ContentType.DepartureSensor, '\u0369' },
            { GridCell.ContentType.FreightPlatform, '\u0368' },
            { GridCell.ContentType.CoachYard, '\u036E' },
        };

        public static readonly Dictionary<char, GridCell.ContentType> SignalContentMap =
            SignalMapReversed.ToDictionary(pair => pair.Value, pair => pair.Key);

        private static bool IsPossibleTrack(byte mask)
        {
            var indices = Enumerable.Range(0, 8).Where(i => (mask & (1 << i)) != 0).ToList();
            if (indices.Count > 4)
            {
                return false;
            }
            return indices.Count == 1 || indices.All(i => indices.Any(j => (j - i + 8) % 8 is >= 3 and <= 5));
        }
    }
}
