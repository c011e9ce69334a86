/*
 * Describes one stop or pass-through on a contracted route: the station, how long the train stays,
 * whether the route ends there, and an optional time offset that can be filled in after
 * construction. The public constructors leave Offset unset. Only the nested saved form restores
 * it, through the private constructor. Equality compares station, duration and terminus flag, and
 * compares Offset only when this instance has one. The nested serializable class stores a station
 * reference and the four values, and Load rebuilds the visit from them.
 */
using System;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Contract
{
    /// <summary>
    /// Definition of a visit to one station.
    /// </summary>
    public class ContractedStationVisit
    {
        [NotNull]
        public readonly Station Station;

        public readonly TimeSpan Duration;

        public readonly bool IsTerminus;

        /// <summary>
        /// Mutable, and left null by both public constructors; once it is set, Equals on this
        /// instance also requires a matching offset.
        /// </summary>
        public TimeSpan? Offset;

        /// <summary>
        /// True only for a zero Duration, so a visit built with a duration of zero also counts as
        /// non-stop.
        /// </summary>
        public bool NonStop => Duration == TimeSpan.Zero;

        /// <summary>
        /// nonStop true maps to TimeSpan.Zero; false maps to TrainController.DefaultStopDuration.
        /// </summary>
        public ContractedStationVisit([NotNull] Station station, bool nonStop, bool isTerminus) : this(station, nonStop ? TimeSpan.Zero : TrainController.DefaultStopDuration, isTerminus)
        {
        }

        public ContractedStationVisit([NotNull] Station station, TimeSpan duration, bool isTerminus) : this(station, null, duration, isTerminus)
        {
        }

        private ContractedStationVisit([NotNull] Station station, TimeSpan? offset, TimeSpan duration, bool isTerminus)
        {
            Station = station ?? throw new ArgumentNullException(nameof(station));
            Duration = duration;
            IsTerminus = isTerminus;
            Offset = offset;
        }

        private bool Equals(ContractedStationVisit other)
        {
            // Offset is compared only when this instance has one: a visit without an offset can
            // equal one that has an offset, but not the other way round.
            if (Offset.HasValue && !Offset.Equals(other.Offset)) return false;
            return Station.Equals(other.Station) && Duration.Equals(other.Duration) && IsTerminus == other.IsTerminus;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same type, so a subclass instance never equals a base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((ContractedStationVisit) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Station.GetHashCode();
                hashCode = (hashCode * 397) ^ Duration.GetHashCode();
                hashCode = (hashCode * 397) ^ IsTerminus.GetHashCode(); // Offset is set downstream and therefore not part of hash Code
                return hashCode;
            }
        }

        [Serializable]
        public class SavedContractedStationVisit
        {
            [NotNull]
            private readonly SavedStationReference stationReference;

            private readonly TimeSpan? offset;
            private readonly TimeSpan duration;
            private readonly bool isTerminus;

            private SavedContractedStationVisit()
            {
            }

            public SavedContractedStationVisit(ContractedStationVisit contractedStationVisit)
            {
                stationReference = new SavedStationReference(contractedStationVisit.Station);
                offset = contractedStationVisit.Offset;
                duration = contractedStationVisit.Duration;
                isTerminus = contractedStationVisit.IsTerminus;
            }

            public ContractedStationVisit Load()
            {
                // Goes through the private constructor, the only path that restores a saved
                // Offset.
                return new ContractedStationVisit(stationReference.Load(), offset, duration, isTerminus);
            }
        }
    }
}
