/*
 * Holds stations that are found by name or by a single-char reference. It supports adding,
 * renaming, removing and clearing them, and replacing the whole set from a char-keyed dictionary.
 * GetNextChar and NextStationIndex give the next reference char and index.
 */
using System.Collections.Generic;
using Game.Railroad;

namespace Game
{
    public interface IStationRepository
    {
        global::Game.Railroad.Station GetStationByName(string name);
        global::Game.Railroad.Station GetStationByRef(char name);

        IEnumerable<Station> GetStations();
        int GetStationsCount();
        IReadOnlyDictionary<string, Station> GetStationMap();
        void RemoveStation(Station item);
        bool ContainStation(string nameFieldText);
        void RenameStation(Station item, string nameFieldText);
        char GetNextChar();
        void SetStations(Dictionary<char, Station> stationsByRef);
        void AddStation(Station station);
        void Clear();
        int NextStationIndex { get; }
    }
}
