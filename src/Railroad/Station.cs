/*
 * Holds a station's persisted settings, its numbered tracks and the trains waiting at it, and
 * drives platform automation. Departure sensors are registered per platform number, and when a
 * train sits on a track the matching sensor is asked to automate its departure. Auto-reverse turns
 * trains that are heading into a platform's single dead end. Stations compare and hash by name
 * alone, and SavedStationReference stores just that name so it can find the live station through
 * the station repository on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.Railroad.Sensor;
using Game.Train;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace Game.Railroad
{
    [System.Serializable]
    public class Station
    {
        /// <summary>
        /// Excluded from serialization, so it is not restored with the rest of the station.
        /// </summary>
        [NonSerialized] [IgnoreDataMember] public StationSign StationSign;
        public string Name;
        public char LevelChar;
        public bool MayBeInitial;
        public bool BorderStation => Tracks.Values.Any(track => track is not null && track.HasSink);
        public CoachYard CoachYard;
        public bool AutoAccept = false;
        public bool AutoReverse = false;
        public int StationIndex;
        public int StationColorIndex;
        public ContractBalances ContractBalances;

        public Dictionary<int, Track> Tracks = new();
        public Dictionary<TrainType, int> Weights = new();

        public Dictionary<int, DepartureSensor> DepartureSensors = new();

        /// <summary>
        /// Finds the track number whose track matches the train's head by name, then hands the
        /// train to that platform's sensor. Nothing happens if the head is on no track of this
        /// station or the platform has no sensor. fromDeparture picks between the sensor's
        /// departure handling and its after-entry handling.
        /// </summary>
        public virtual void AutomateTrainDeparture(Train.Train train, bool fromDeparture = true)
        {
            var trackNumber = -1;
            foreach (var pair in Tracks)
            {
                if (pair.Value.EqualsByName(train.Head))
                {
                    trackNumber = pair.Key;
                    break;
                }
            }
            if (trackNumber == -1)
            {
                return;
            }

            if (!DepartureSensors.ContainsKey(trackNumber))
            {
                return;
            }

            if (fromDeparture)
            {
                DepartureSensors[trackNumber].AutomateDepartureFromStation(train);
            }
            else
            {
                DepartureSensors[trackNumber].AutomateDepartureAfterTrainEntered(train);
            }
        }

        /// <summary>
        /// Reverses only when auto-reverse is on, the platform has no sink, it has exactly one dead
        /// end, and the train is heading toward that dead end.
        /// </summary>
        public void ProcessAutoReverse(Train.Train train, PlatformConnection platform)
        {
            if (!AutoReverse)
            {
                return;
            }
            if (platform.HasSink)
            {
                return;
            }
            if (platform.DeadEnds.Count() != 1)
            {
                return;
            }
            if (platform.DeadEnds.Single() != train.HeadsTowards)
            {
                return;
            }

            train.ReverseAsap(false);
        }

        /// <summary>
        /// The sensor is bound to the track first and then registered under the track's
        /// StationNumber.
        /// </summary>
        public void ActivateAutomation(Track track, DepartureSensor departureSensor)
        {
            departureSensor.AssignToConnection(track);
            AddDepartureSensor(track.StationNumber, departureSensor);
        }

        public void DeactivateAutomation(int platformNumber)
        {
            DepartureSensors.Remove(platformNumber);
        }

        /// <summary>
        /// Replaces any sensor already on that platform number and names it after the station, e.g.
        /// "Central sensor #2".
        /// </summary>
        public void AddDepartureSensor(int platformNumber, DepartureSensor departureSensor)
        {
            DepartureSensors[platformNumber] = departureSensor;
            departureSensor.FriendlyName = $"{Name} sensor #{platformNumber}";
            departureSensor.Station = this;
        }

        public bool AutomationEnabled(int platformNumber)
        {
            return DepartureSensors.ContainsKey(platformNumber);
        }

        /// <summary>
        /// ArrivalWaitingTrains and ReuseWaitingTrains split WaitingTrains by IsReuseType, so each
        /// waiting train appears in exactly one of them.
        /// </summary>
        public IEnumerable<Train.Train> ArrivalWaitingTrains => WaitingTrains.Where(train => !TrainToAcceptFromCoachYard(train));

        public IEnumerable<Train.Train> ReuseWaitingTrains => WaitingTrains.Where(TrainToAcceptFromCoachYard);
        public List<Train.Train> WaitingTrains = new();

        // True if at least one track is active
        public bool Active => Tracks.Values.Any(track => track?.Active ?? false);
        public bool HasActiveBorderPlatform => Tracks.Values.Any(track => track.Active && track.EndPoints.OfType<SinkEntry>().Any(sink => sink.Active));

        /// <summary>
        /// Chains to the two-argument constructor, then overwrites its defaults, including
        /// replacing the empty Weights dictionary with the given one.
        /// </summary>
        public Station(string name, char levelChar, bool mayBeInitial, Dictionary<TrainType, int> weights, bool autoAccept, bool autoReverse)
            : this(name, levelChar)
        {
            MayBeInitial = mayBeInitial;
            Weights = weights;
            AutoAccept = autoAccept;
            AutoReverse = autoReverse;
        }

        /// <summary>
        /// Parameterless constructor for serializers; it skips index and color assignment.
        /// </summary>
        private Station()
        {
        }

        public Station(string name, char levelChar)
        {
            Name = name;
            LevelChar = levelChar;
            MayBeInitial = true;

            ContractBalances = new ContractBalances(this);

            // The color wraps around the pool, e.g. index 7 with a pool of 5 colors gets color 2;
            // with no pool the color index stays 0.
            StationIndex = Ctx.Deps.StationRepository.NextStationIndex;
            if (Ctx.Deps.Colors.StationColorPool != null)
            {
                StationColorIndex = StationIndex % Ctx.Deps.Colors.StationColorPool.Length;
            }
        }

        /// <summary>
        /// Equality and hashing use Name only, so two station objects with the same name are
        /// interchangeable as dictionary keys; an object of a different runtime type is never
        /// equal.
        /// </summary>
        protected bool Equals(Station other)
        {
            return string.Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Station) obj);
        }

        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return $"Station {LevelChar} {Name}";
        }

        private bool TrainToAcceptFromCoachYard(Train.Train t)
        {
            return t.IsReuseType;
        }
    }

    [System.Serializable]
    public class SavedStationReference
    {
        /// <summary>
        /// The constructor sets only name; Load applies the nullable autoAccept and autoReverse
        /// only when they hold a value.
        /// </summary>
        private readonly string name;
        private readonly bool? autoAccept;
        private readonly bool? autoReverse;

        private SavedStationReference()
        {
        }

        public SavedStationReference(Station station)
        {
            this.name = station.Name;
        }

        public Station Load()
        {
            Station station = Ctx.Deps.StationRepository.GetStationByName(name);

            if (autoAccept != null)
            {
                station.AutoAccept = (bool) autoAccept;
            }

            if (autoReverse != null)
            {
                station.AutoReverse = (bool) autoReverse;
            }

            return station;
        }
    }
}
