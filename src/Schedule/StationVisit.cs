/*
 * Represents one scheduled call of a train at a station: a time window from From to To, the
 * station, an optional platform, and flags for terminus, departure and exit. Setting Station,
 * Platform or RelativeTimes rebuilds a cached display string, and DestinationText returns that
 * string, so the text reflects the last of those setters. A visit whose From equals To counts as
 * non-stop, and AdjustFromTo keeps that property while widening short stops to the default stop
 * duration. Value equality, copying and the nested save form let visits be compared, duplicated
 * for a new train, and persisted and reloaded through station and node references.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Schedule
{
    public class StationVisit : ICloneable
    {
        /// <summary>
        /// Start of the visit window. For a non-stop pass it equals To.
        /// </summary>
        public TimeSpan From;
        public TimeSpan To;
        /// <summary>
        /// Backing field, written through RelativeTimes so that the cached text is refreshed.
        /// </summary>
        private bool relativeTimes = false;
        private Station station;
        private Platform platform;
        public bool Terminus = false;
        public bool Departed = false;
        public bool Exited = false;
        /// <summary>
        /// Filled by CacheDestinationText. It stays null while no station is set, or while game
        /// controllers exist without a localization controller.
        /// </summary>
        private string cachedDestinationText = null;

        public bool RelativeTimes
        {
            get { return this.relativeTimes; }
            // Each of these three setters rebuilds the cached text, because that text depends on
            // the station name, the platform number and whether times are relative.
            set
            {
                this.relativeTimes = value;
                this.CacheDestinationText();
            }
        }

        public Station Station
        {
            get { return this.station;}
            set
            {
                this.station = value;
                this.CacheDestinationText();
            }
        }

        public Platform Platform
        {
            get { return this.platform; }
            set
            {
                this.platform = value;
                this.CacheDestinationText();
            }
        }
        
        /// <summary>
        /// A zero-length window marks a pass-through. For example, From = To = 08:15 is non-stop,
        /// while 08:15–08:16 is a one-minute stop.
        /// </summary>
        public bool NonStop
        {
            get { return this.From == this.To; }
        }
        
        public TimeSpan StopDuration
        {
            get { return this.To.Subtract(From); }
        }
        
        public int StopDurationMinutes
        {
            // The cast truncates toward zero, so a 90-second stop reports 1.
            get { return (int) StopDuration.TotalMinutes; }
        }

        public int? PlatformNumber
        {
            // Null when no platform is assigned. The destination text shows that case as any
            // platform.
            get { return this.Platform?.StationNumber; }
        }

        /// <summary>
        /// Moves the visit so it starts at the given time. Non-stop visits stay zero-length. A
        /// stopping visit keeps its end unless that would leave less than the default stop
        /// duration, in which case To is pushed out. With a 2-minute default, 10:00–10:05 moved to
        /// 10:04 keeps 10:05 as To, which leaves 1 minute, so To becomes 10:06.
        /// </summary>
        public void AdjustFromTo(TimeSpan from)
        {
            if (this.NonStop)
            {
                this.From = from;
                this.To = from;
            }
            else
            {
                this.From = from;
                if (this.To - this.From < TrainController.DefaultStopDuration)
                {
                    this.To = this.From + TrainController.DefaultStopDuration;
                }
            }
        }

        /// <summary>
        /// Copy moved by offset with Departed and Exited cleared, so the new train starts with no
        /// progress. RelativeTimes takes its default of false.
        /// </summary>
        public StationVisit ShiftedCopyForNewTrain(TimeSpan offset)
        {
            return new StationVisit(From + offset, To + offset, Station, Platform, NonStop, Terminus, false, false);
        }

        private StationVisit() {}
        
        /// <summary>
        /// Station and Platform are assigned through their properties, so the destination text is
        /// cached during construction. RelativeTimes is still false at that point, so the text
        /// includes the platform label.
        /// </summary>
        public StationVisit(TimeSpan from, TimeSpan to, Station station, Platform platform, bool terminus)
        {
            this.From = from;
            this.To = to;
            this.Station = station;
            this.Platform = platform;
            this.Terminus = terminus;
        }

        /// <summary>
        /// Non-stop form: a zero-length window at a single instant, with no terminus.
        /// </summary>
        public StationVisit(TimeSpan at, Station station, Platform platform) : this(at, at, station, platform, false)
        {
        }

        /// <summary>
        /// Adds the progress flags on top of the public constructor. Used by ShiftedCopyForNewTrain
        /// and Clone.
        /// </summary>
        private StationVisit(TimeSpan from, TimeSpan to, Station station, Platform platform, bool nonStop, bool terminus, bool departed, bool exited) : this(from, to, station, platform, terminus)
        {
            Departed = departed;
            Exited = exited;
        }

        public void ChangeTrackNumber(int newTrackNumber)
        {
            // Looks up the new platform by its number in the station's track map. Going through
            // the Platform setter refreshes the cached text.
            Platform = Station.Tracks[newTrackNumber];
        }

        /// <summary>
        /// Overlap test on the two windows, where touching ends do not count. A visit 10:00–10:05
        /// does not match a search 10:05–10:10. A pass at 10:05 does match a search 10:00–10:10,
        /// because neither check rejects it.
        /// </summary>
        public bool MatchesRangeSearch(Station station, TimeSpan from, TimeSpan to)
        {
            if (this.To <= from) return false;
            if (to <= this.From) return false;

            return Equals(this.Station, station);
        }

        protected bool Equals(StationVisit other)
        {
            // Platforms are compared by station number rather than by reference, and a null
            // platform matches only another null platform.
            return From.Equals(other.From) && To.Equals(other.To) && Equals(Station, other.Station) && Equals(Platform?.StationNumber, other.Platform?.StationNumber) && NonStop == other.NonStop && Terminus == other.Terminus && Departed == other.Departed && Exited == other.Exited;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a base instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((StationVisit) obj);
        }
        
        public static bool operator ==(StationVisit left, StationVisit right)
        {
            // Calls the static object.Equals, which handles nulls before reaching the override, so
            // two null visits compare equal.
            return Equals(left, right);
        }

        public static bool operator !=(StationVisit left, StationVisit right)
        {
            return !Equals(left, right);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-xor wrap on overflow. Each field is folded in by
            // multiplying the running value and xoring in the next field's hash.
            unchecked
            {
                int hashCode = From.GetHashCode();
                hashCode = (hashCode * 397) ^ To.GetHashCode();
                hashCode = (hashCode * 397) ^ (Station != null ? Station.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Platform != null ? Platform.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ NonStop.GetHashCode();
                hashCode = (hashCode * 397) ^ Terminus.GetHashCode();
                hashCode = (hashCode * 397) ^ Departed.GetHashCode();
                hashCode = (hashCode * 397) ^ Exited.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return $"{this.Station}[{this.Platform}]: {this.From}-{this.To}";
        }

        public object Clone()
        {
            // The RelativeTimes initializer runs after the constructor, so the cached text is
            // rebuilt a second time with the copied setting.
            return new StationVisit(From, To, Station, Platform, NonStop, Terminus, Departed, Exited)
            {
                RelativeTimes = this.RelativeTimes,
            };
        }

        /// <summary>
        /// Serializable snapshot of a visit. Station and platform are stored as references and
        /// resolved again in Load. The platform is stored through its connection node, and a visit
        /// without a platform leaves track null.
        /// </summary>
        [Serializable]
        public class SavedStationVisit
        {
            private readonly TimeSpan from;
            private readonly TimeSpan to;
            private readonly bool relativeTimes;
            private readonly SavedStationReference stationReference;
            private readonly SavedNodeReference track;
            private readonly bool departed;
            /// <summary>
            /// Nullable so that saves lacking this value can be told apart from ones that store
            /// false.
            /// </summary>
            private readonly bool? exited;
            private readonly bool terminus;
            
            [NonSerialized, IgnoreDataMember] private readonly StationVisit original;

            private SavedStationVisit()
            {
            }

            public SavedStationVisit(StationVisit stationVisit)
            {
                this.from = stationVisit.From;
                this.to = stationVisit.To;
                this.relativeTimes = stationVisit.RelativeTimes;
                this.stationReference = new SavedStationReference(stationVisit.Station);
                if (stationVisit.Platform != null)
                {
                    this.track = new SavedNodeNameReference(stationVisit.Platform.Connection);
                }

                this.departed = stationVisit.Departed;
                this.exited = stationVisit.Exited;
                this.terminus = stationVisit.Terminus;
                this.original = stationVisit;
            }

            public StationVisit Load()
            {
                // The resolved node is cast with as, so a node that is not a Platform loads as no
                // platform. The initializer sets RelativeTimes after construction, which refreshes
                // the cached text.
                var visit = new StationVisit(from, to, stationReference.Load(), track?.GetNode() as Platform, terminus)
                {
                    RelativeTimes = this.relativeTimes,
                    Departed = departed,
                };
                if (exited != null) {
                    visit.Exited = exited.Value;
                }
                
                /* Backward compatibility only: older saves don't have Exited cached, so the departed flag is used instead. */
                if (exited == null) {
                    visit.Exited = this.departed;
                }

                return visit;
            }
        }
        
        public string DestinationText()
        {
            return cachedDestinationText;
        }

        /// <summary>
        /// Builds the station name and, unless times are relative, a font-tagged suffix holding the
        /// platform number or an any-platform label. It does nothing when no station is set, or
        /// when game controllers exist but localization is not ready, which leaves the earlier text
        /// in place. With no game controllers at all, the label falls back to the literal "any".
        /// </summary>
        private void CacheDestinationText()
        {
            if (Station == null) return;
            if (Context.Ctx.Deps.GameControllers != null && Context.Ctx.Deps.GameControllers.LocalizationController == null) return;
            
            StringBuilder bob = StringUtils.ReusableStringBuilder().Append(Station.Name);
            if (!RelativeTimes)
            {
                bob = bob.Append("  <font=\"Rajdhani-Regular SDF\">");
                if (PlatformNumber != null)
                {
                    bob.Append(PlatformNumber.Value.GetPlatformNumber());
                }
                else
                {
                    bob.Append(Context.Ctx.Deps.GameControllers != null ? Context.Ctx.Deps.GameControllers.LocalizationController.LsAnyPlatform.GetLocalizedString() : "any");
                }

                bob.Append("</font>");
            }

            // ToString produces the stored string, so later reuse of the builder does not change
            // the cached text.
            cachedDestinationText = bob.ToString();
        }
    }
}
