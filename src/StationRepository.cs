/*
 * Holds the level's stations in two dictionaries, one keyed by Name and one by LevelChar, and
 * keeps both in step on set, add, remove and clear; renames touch only the name map. Nested
 * serializable classes record each station's name and settings. They later reapply those settings
 * to stations found by name, so the repository must already be filled when a save is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using Game.Context;
using Game.Controller;
using Game.Railroad;
using UnityEngine;

namespace Game
{
    public class StationRepository : AbstractController, IStationRepository {

        private Dictionary<string, Station> stations = new Dictionary<string, Station>();
        private Dictionary<char, Station> stationsByRef = new Dictionary<char, Station>();

        /// <summary>
        /// Characters that may serve as a LevelChar: ASCII letters and Latin letters with
        /// diacritics.
        /// </summary>
        private static readonly ISet<char> stationChars = new HashSet<char>("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZàáâãäåæçèéêëìíîïðñòóôõöøùúûüýþÿāăąćĉċčďđēĕėęěĝğġģĥħĩīĭįıĳĵķĸĺļľŀłńņňŋōŏőŕŗřśŝşšţťŧũūŭůűųŵŷźżžſ".ToArray());
        
        private int nextStationIndex = 0;
        /// <summary>
        /// Each read returns the current value and then increments it: reads give 0, 1, 2 and so on
        /// until Clear resets it.
        /// </summary>
        public int NextStationIndex => nextStationIndex++;

        /// <summary>
        /// Only the values of the given dictionary are used. Both maps are rebuilt, keyed by Name
        /// and LevelChar, and ToDictionary throws if two stations share either key.
        /// </summary>
        public void SetStations(Dictionary<char, Station> stationsByRef)
        {
            this.stations = stationsByRef.Values.ToDictionary(station => station.Name);
            this.stationsByRef = stationsByRef.Values.ToDictionary(station => station.LevelChar);
        }

        /// <summary>
        /// Outside editor mode, a station without tracks is skipped silently. Dictionary.Add throws
        /// on a name or character already present.
        /// </summary>
        public void AddStation(Station station) {
            if (Deps.CurrentMode != GameMode.Editor) {
                if (station.Tracks.IsNullOrEmpty()) {
                    return;
                }
            }

            Debug.Log("Adding station: " + station.Name);
            
            stations.Add(station.Name, station);
            stationsByRef.Add(station.LevelChar, station);
        }

        /// <summary>
        /// The indexers here throw KeyNotFoundException for unknown keys; ContainStation checks a
        /// name first.
        /// </summary>
        public Station GetStationByName(string name) {
            return stations[name];
        }

        public Station GetStationByRef(char name) {
            return stationsByRef[name];
        }

        /// <summary>
        /// Equality is checked before trimming, so renaming North to ' North ' still removes the
        /// station and re-adds it under North. Add throws if another station already has the
        /// trimmed name.
        /// </summary>
        public void RenameStation(Station station, string newName) {
            if (station.Name == newName) {
                return;
            }

            newName = newName.Trim();
            Debug.Log("Renaming station: " + station.Name + " -> " + newName);
            stations.Remove(station.Name);
            station.Name = newName;
            stations.Add(newName, station);
            if (station.StationSign != null)
            {
                station.StationSign.SetName(newName);
            }
        }

        public bool ContainStation(string name) {
            return stations.ContainsKey(name);
        }

        /// <summary>
        /// Dictionary.Remove ignores missing keys; the StationRemoved event fires in any case.
        /// </summary>
        public void RemoveStation(Station station) {
            Debug.Log("Removing station: " + station.Name);
            
            stations.Remove(station.Name);
            stationsByRef.Remove(station.LevelChar);
            Deps.EventManager.TriggerEvent(Deps.EventManager.StationRemoved, station);
        }

        public void Clear() {
            stations.Clear();
            stationsByRef.Clear();
            nextStationIndex = 0;
        }
        
        /// <summary>
        /// Returns the live dictionary, so callers see later changes.
        /// </summary>
        public IReadOnlyDictionary<string, Station> GetStationMap() {
            return stations;
        }

        public IReadOnlyDictionary<char, Station> GetStationRefMap()
        {
            return stationsByRef;
        }
        
        public IEnumerable<Station> GetStations() {
            return stations.Values;
        }
        
        public int GetStationsCount() {
            return stations.Count();
        }

        [System.Serializable]
        public class SavedStationFull
        {
            private readonly string name;
            private readonly bool autoAccept;
            private readonly bool autoReverse;
            private readonly int? stationColorIndex;

            private SavedStationFull()
            {
            }

            public SavedStationFull(Station station)
            {
                this.name = station.Name;
                this.autoAccept = station.AutoAccept;
                this.autoReverse = station.AutoReverse;
                this.stationColorIndex = station.StationColorIndex;
            }

            /// <summary>
            /// Looks up the station by the saved name in the current repository and overwrites its
            /// flags; a null color index leaves the station's current color.
            /// </summary>
            public Station Load()
            {
                var station = Ctx.Deps.StationRepository.GetStationByName(name);
                station.AutoAccept = autoAccept;
                station.AutoReverse = autoReverse;
                if (stationColorIndex != null)
                {
                    station.StationColorIndex = stationColorIndex.Value;
                }

                return station;
            }
        }

        [System.Serializable]
        public class SavedStationRepository
        {
            private readonly List<SavedStationFull> savedStations;

            private SavedStationRepository()
            {
            }

            public SavedStationRepository(IStationRepository stationRepository)
            {
                this.savedStations = stationRepository.GetStations().Select(station => new SavedStationFull(station)).ToList();
            }

            public void Load()
            {
                // Stations are restored in saved order; a saved name not in the repository throws.
                savedStations.ForEach(savedStation => savedStation.Load());
            }
        }

        public static bool IsStationChar(char nextChar)
        {
            return stationChars.Contains(nextChar);
        }

        /// <summary>
        /// Returns an unused character from the set, or '\0' when every one is taken; which free
        /// character is picked depends on the HashSet's enumeration order.
        /// </summary>
        public char GetNextChar()
        {
            return stationChars.FirstOrDefault(c => !stationsByRef.ContainsKey(c));
        }
    }
}
