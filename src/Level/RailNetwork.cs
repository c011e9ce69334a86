/*
 * Read-only container for a character grid, the station data, and the length and speed overrides
 * that describe a rail network.
 */
namespace Game.Level {
    using System.Collections.Generic;
    using static LevelStorage.LevelContent.Stations;

    public class RailNetwork {
        public readonly char[][] Grid;
        public readonly List<StationData> Stations;
        public readonly Dictionary<int, int> LengthOverrides;
        public readonly int? MostAbundantSpeedIdx;
        public readonly Dictionary<string, int> SpeedOverrides;

        public RailNetwork(char[][] grid, List<StationData> stations, Dictionary<int, int> lengthOverrides, int? mostAbundantSpeedIdx, Dictionary<string, int> speedOverrides) {
            Grid = grid;
            Stations = stations;
            LengthOverrides = lengthOverrides;
            MostAbundantSpeedIdx = mostAbundantSpeedIdx;
            SpeedOverrides = speedOverrides;
        }

        /// <summary>
        /// Returns a new network with only the grid replaced. The station list and both
        /// dictionaries are shared with this instance by reference.
        /// </summary>
        public RailNetwork WithUpdatedGrid(char[][] grid) => new RailNetwork(grid, Stations, LengthOverrides, MostAbundantSpeedIdx, SpeedOverrides);
    }
}
