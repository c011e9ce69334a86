/*
 * An immutable, serializable record of one score change. It holds the text label, the game time,
 * the train's reporting number, the signed points and optional extra info such as a station or
 * signal name.
 */
using System;

namespace Game.Score {
    [Serializable]
    public class PenalizationLogEntry {
        public readonly TimeSpan Time;
        public readonly string Type;
        public readonly string Train;
        public readonly int Points;
        public readonly string AdditionalInfo;

        private PenalizationLogEntry() {
        }

        public PenalizationLogEntry(string type, TimeSpan time, string train, int points, string additionalInfo = null) {
            Type = type;
            Time = time;
            Train = train;
            Points = points;
            AdditionalInfo = additionalInfo;
        }
    }
}
