/*
 * Fluent builder that assembles a train's schedule against an advancing clock. Each stop starts at
 * the running time, after an optional offset, and moves the clock forward by its duration. Passes
 * record a zero-length visit, and WithTransit only advances the clock. Vehicles, speed, origin,
 * destination and contract settings are collected and handed to the Train constructor in Build.
 * TextRefTrain is a separate path that records visits keyed by single-character station refs and
 * resolves them through the station repository later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Schedule
{
    public class TrainBuilder
    {
        /// <summary>
        /// 160 km/h converted to metres per second by dividing by 3.6, which is about 44.4.
        /// </summary>
        public static readonly float DEFAULT_MAX_SPEED = 160.0f / 3.6f;
        private readonly string reportingNumber;
        /// <summary>
        /// Running clock. It starts at the spawn time and moves forward with offsets, stop
        /// durations and transits.
        /// </summary>
        private TimeSpan time;
        private List<StationVisit> Stations = new List<StationVisit>();
        private List<Vehicle> Vehicles = new List<Vehicle>();
        private float maxSpeed;
        private string origin;
        private string destination;
        private bool firstStation = true;
        private bool prototype;
        private bool stableAtTerminus;
        private Contract.Contract contract;
        private int? ordinalInContract;

        public TrainBuilder(string reportingNumber, TimeSpan spawnTime)
        {
            this.reportingNumber = reportingNumber;
            this.time = spawnTime;
            this.maxSpeed = DEFAULT_MAX_SPEED;
        }

        /// <summary>
        /// Starting at 08:00, an offset of 5 minutes and a duration of 2 minutes gives a visit at
        /// 08:05–08:07 and leaves the clock at 08:07. A following WithTransit of 10 minutes and
        /// then a pass records the pass at 08:17.
        /// </summary>
        private TrainBuilder WithStop(TimeSpan? offset, Station station, int trackNumber, TimeSpan duration,
            bool terminus)
        {
            if (offset != null)
            {
                time += offset.Value;
            }

            TimeSpan stopStart = time;
            time += duration;
            // A track number of zero or less yields no platform.
            Track track = StationTrack(station, trackNumber);

            StationVisit visit;
            if (firstStation)
            {
                visit = new StationVisit(stopStart, time, station, (Platform) track, terminus);
                firstStation = false;
            }
            else
            {
                visit = new StationVisit(stopStart, time, station, (Platform) track, terminus);
            }

            Stations.Add(visit);
            return this;
        }

        private TrainBuilder WithStop(Station station, int trackNumber, TimeSpan duration, bool terminus)
        {
            return WithStop(null, station, trackNumber, duration, terminus);
        }

        public TrainBuilder WithStop(TimeSpan? offset, Station station, int trackNumber, TimeSpan duration)
        {
            return WithStop(offset, station, trackNumber, duration, false);
        }

        public TrainBuilder WithStop(Station station, int trackNumber, TimeSpan duration)
        {
            return WithStop(station, trackNumber, duration, false);
        }

        public TrainBuilder WithStop(Station station, int trackNumber)
        {
            return WithStop(station, trackNumber, TrainController.DefaultStopDuration);
        }

        private TrainBuilder WithTerminus(TimeSpan? offset, Station station, int trackNumber, TimeSpan duration)
        {
            return WithStop(offset, station, trackNumber, duration, true);
        }

        public TrainBuilder WithTerminus(Station station, int trackNumber, TimeSpan duration)
        {
            return WithTerminus(null, station, trackNumber, duration);
        }

        /// <summary>
        /// Uses the default stop duration with no offset.
        /// </summary>
        public TrainBuilder WithTerminus(Station station, int trackNumber)
        {
            return WithStop(station, trackNumber, TrainController.DefaultStopDuration, true);
        }

        /// <summary>
        /// Records a zero-length visit at the current time, after applying any offset, and does not
        /// advance the clock further.
        /// </summary>
        private TrainBuilder WithPass(TimeSpan? offset, Station station, int trackNumber)
        {
            if (offset != null)
            {
                time += offset.Value;
            }

            Track track = StationTrack(station, trackNumber);
            StationVisit visit;
            if (firstStation)
            {
                visit = new StationVisit(time, station, (Platform) track);
                firstStation = false;
            }
            else
            {
                visit = new StationVisit(time, station, (Platform) track);
            }

            Stations.Add(visit);
            return this;
        }

        public TrainBuilder WithPass(Station station, int trackNumber)
        {
            return WithPass(null, station, trackNumber);
        }

        /// <summary>
        /// Must follow ForContract. Contracted visits always pass track -1, so they get no fixed
        /// platform. The non-stop check comes first, so a non-stop visit becomes a pass even if it
        /// is marked as a terminus.
        /// </summary>
        public TrainBuilder WithContractedStationVisit(ContractedStationVisit visit)
        {
            if (this.contract == null) throw new Exception("WithContractedStationVisit can be called only after PrototypeForContract call.");
            if (visit.NonStop)
            {
                return WithPass(visit.Offset, visit.Station, -1);
            }

            if (visit.IsTerminus)
            {
                return WithTerminus(visit.Offset, visit.Station, -1, visit.Duration);
            }
            return WithStop(visit.Offset, visit.Station, -1, visit.Duration);
        }

        public TrainBuilder WithTransit(TimeSpan duration)
        {
            time += duration;
            return this;
        }

        public TrainBuilder Origin(string station)
        {
            origin = station;
            return this;
        }

        public TrainBuilder Destination(string station)
        {
            destination = station;
            return this;
        }

        public TrainBuilder HavingPassengerCars(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Vehicles.Add(new PassengerCar());
            }

            return this;
        }

        public TrainBuilder HavingCargoCars(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Vehicles.Add(new CargoCar());
            }

            return this;
        }

        public TrainBuilder HavingLocomotive()
        {
            Vehicles.Add(new Locomotive());
            return this;
        }

        /// <summary>
        /// Keeps the caller's list itself, so later Having calls append to that same list.
        /// </summary>
        public TrainBuilder HavingVehicles(List<Vehicle> vehicles)
        {
            Vehicles = vehicles;
            return this;
        }

        public TrainBuilder HavingMaxSpeed(int speedKmph)
        {
            // Converts km/h to m/s; 120 gives about 33.3.
            maxSpeed = speedKmph / 3.6f;
            return this;
        }

        /// <summary>
        /// Keep reuse modes make the train stable at its terminus. The ordinal within the contract
        /// is set to 0.
        /// </summary>
        public TrainBuilder ForContract(Contract.Contract contract, bool prototype = true)
        {
            this.prototype = prototype;
            this.contract = contract;
            this.stableAtTerminus = contract.ReuseMode == ReuseMode.ARRIVE_KEEP || contract.ReuseMode == ReuseMode.REUSE_KEEP;
            this.ordinalInContract = 0;
            return this;
        }

        /// <summary>
        /// Wraps a Train created up front with no visits or vehicles. Visit data is held with
        /// single-character station refs until ResolveRefs adds the real visits.
        /// </summary>
        public class TextRefTrain
        {
            public Train.Train Train;
            public List<TextRefStationVisit> StationVisits = new List<TextRefStationVisit>();
            private bool referenced;

            public TextRefTrain(string reportingNumber, int maxSpeed, TrainType trainType)
            {
                Train = new Train.Train(null, reportingNumber, maxSpeed / 3.6f, new List<StationVisit>(), new List<Vehicle>(),true,false, null, 0, null, false);
                Train.TrainType = trainType;
            }

            public void WithStop(char stationRef, int? platformNum, TimeSpan from, TimeSpan duration, bool terminus = false)
            {
                // A zero duration records a pass, and the terminus argument is not used in that
                // case.
                if (duration == TimeSpan.Zero)
                {
                    StationVisits.Add(new TextRefStationVisit(stationRef, platformNum, from));
                }
                else
                {
                    StationVisits.Add(new TextRefStationVisit(stationRef, platformNum, from, from + duration, terminus));
                }
            }

            /// <summary>
            /// Resolves each stored visit's station ref through the repository, then adds a full
            /// visit in stored order. The times and terminus flag come from the stored visit.
            /// </summary>
            public Train.Train ResolveRefs()
            {
                foreach (var visit in StationVisits)
                {
                    Station station = Context.Ctx.Deps.StationRepository.GetStationByRef(visit.StationRef);
                    Track track = null;
                    // A null platform number leaves the visit without a platform.
                    if (visit.PlatformNum != null) {
                        track = StationTrack(station, visit.PlatformNum.Value);
                    }
                    Train.AddScheduledVisit(new StationVisit(visit.IncompleteStationVisit.From, visit.IncompleteStationVisit.To, station, (Platform) track, visit.IncompleteStationVisit.Terminus));
                }

                return Train;
            }

            public class TextRefStationVisit
            {
                /// <summary>
                /// Carries only the times and the terminus flag. Its station is null, so it caches
                /// no destination text.
                /// </summary>
                public readonly StationVisit IncompleteStationVisit;
                public readonly char StationRef;
                public readonly int? PlatformNum;

                public TextRefStationVisit(char stationRef, int? platformNum, TimeSpan from, TimeSpan to, bool terminus)
                {
                    this.IncompleteStationVisit = new StationVisit(from, to, null, null, terminus);
                    this.StationRef = stationRef;
                    PlatformNum = platformNum;
                }
                
                public TextRefStationVisit(char stationRef, int? platformNum, TimeSpan at)
                {
                    this.IncompleteStationVisit = new StationVisit(at, null, null);
                    this.StationRef = stationRef;
                    PlatformNum = platformNum;
                }
            }
        }

        /// <summary>
        /// Positive numbers are looked up in the station's tracks. An unknown number logs a warning
        /// and falls back to the first track, or null if the station has none. Zero or negative
        /// numbers give null.
        /// </summary>
        private static Track StationTrack(Station station, int trackNumber)
        {
            Track track = null;
            if (trackNumber > 0)
            {
                if (!station.Tracks.ContainsKey(trackNumber))
                {
                    Debug.LogWarning("Wrong track number [" + trackNumber + "] for station: " + station.Name);
                    return station.Tracks.Values.FirstOrDefault();
                }

                track = station.Tracks[trackNumber];
            }
            return track;
        }

        public Train.Train Build()
        {
            // Stations and Vehicles are passed as the builder's own lists.
            var result = new Train.Train(null, this.reportingNumber, this.maxSpeed, this.Stations, this.Vehicles, true, this.prototype, this.contract, 0, null, false)
            {
                Destination = this.destination,
                Origin = this.origin,
                OrdinalInContract = this.ordinalInContract,
                StableAtTerminus = this.stableAtTerminus
            };
            return result;
        }

        /// <summary>
        /// Builds the consist in order: a locomotive, the configured cargo cars, then the passenger
        /// cars, and a second locomotive appended at the end when the type is bidirectional.
        /// </summary>
        public static List<Vehicle> ConstructVehicles(TrainType trainType)
        {
            List<Vehicle> vehicles = new List<Vehicle>();
            vehicles.Add(new Locomotive());
            for (int i = 0; i < TrainTypeConfig.CargoCars(trainType); i++)
            {
                vehicles.Add(new CargoCar());
            }

            for (int i = 0; i < TrainTypeConfig.PassengerCars(trainType); i++)
            {
                vehicles.Add(new PassengerCar());
            }

            if (TrainTypeConfig.Bidirectional(trainType))
            {
                vehicles.Add(new Locomotive());
            }

            return vehicles;
        }
    }
}
