/*
 * Models a queued narration: a voiceover key, an optional delay and time speed constraint, and
 * subtitles keyed by display time, all identified by a UUID. Equality and hashing use only Uuid,
 * so a narration rebuilt from a save equals the live one with the same id. SavedNarration stores
 * the full data. SavedNarrationReference stores only the Uuid and resolves it through the
 * narration controller on load.
 */
using System;
using System.Collections.Generic;
using Game.Context;
using FMODUnity;

namespace Game.Narrations
{
    public class Narration
    {
        private Dictionary<TimeSpan, string> subtitles = new();
        public string Uuid { get; }
        public string Voiceover { get; }
        public bool Finished { get; set; }
        public bool Dequeued { get; set; }
        public float Delay { get; }
        public int? TimeSpeedConstraint { get; }

        public Narration(string voiceover, float delay = 0f, int? timeSpeedConstraint = null, string uuid = null)
        {
            // A new GUID is used unless an id is passed in, which the save types do to keep
            // identity across loads.
            Uuid = uuid ?? System.Guid.NewGuid().ToString();
            Voiceover = voiceover;
            Delay = delay;
            TimeSpeedConstraint = timeSpeedConstraint;
        }

        public void AddSubtitle(TimeSpan displayTime, string localizedString)
        {
            // Indexer assignment, so a second subtitle at the same time replaces the first instead
            // of throwing.
            subtitles[displayTime] = localizedString;
        }

        protected bool Equals(Narration other)
        {
            return Uuid == other.Uuid;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Types must match exactly: a derived instance never equals a base Narration, even
            // with the same Uuid.
            if (obj.GetType() != GetType()) return false;
            return Equals((Narration)obj);
        }

        public override int GetHashCode()
        {
            return Uuid?.GetHashCode() ?? 0;
        }

        public static bool operator ==(Narration left, Narration right)
        {
            // The static object.Equals returns false when only one side is null, before it reaches
            // the override, so == does not throw on null.
            return Equals(left, right);
        }

        public static bool operator !=(Narration left, Narration right)
        {
            return !Equals(left, right);
        }

        [Serializable]
        public class SavedNarration
        {
            private readonly string uuid;
            private readonly string voiceover;
            private readonly float delay;
            private readonly int? timeSpeedConstraint;

            private readonly Dictionary<TimeSpan, string> subtitles;

            private SavedNarration()
            {
            }

            public SavedNarration(Narration item)
            {
                uuid = item.Uuid;
                voiceover = item.Voiceover;
                // Holds the narration's own dictionary instance rather than a copy.
                subtitles = item.subtitles;
                delay = item.Delay;
                timeSpeedConstraint = item.TimeSpeedConstraint;
            }

            public Narration Load()
            {
                // Passing the saved uuid makes the loaded narration equal to anything resolved by
                // SavedNarrationReference with that id.
                return new Narration(voiceover, delay, timeSpeedConstraint, uuid)
                {
                    subtitles = subtitles
                };
            }
        }

        [Serializable]
        public class SavedNarrationReference
        {
            private readonly string uuid;

            private SavedNarrationReference()
            {
            }

            public SavedNarrationReference(Narration narration)
            {
                uuid = narration.Uuid;
            }

            public Narration Load()
            {
                // The narration must already be known to the controller when this runs.
                return Ctx.Deps.NarrationController.GetNarrationByUuid(uuid);
            }
        }
    }
}
