/*
 * Start options for a map: the clock start time, some flags, and optional identifiers such as a
 * previous save, a trial train number and a random seed. Every property is get-only and is set
 * once by a constructor, so the nested builder is how a caller sets a few options and leaves the
 * rest at their defaults. Builder flag methods can only switch an option on, string methods
 * overwrite the earlier value, and Build copies the collected values into a new instance.
 */
namespace Game.Level {
    using System;

    [Serializable]
    public class MapStartSettings : IMapSettings {
        public bool SkipTime { get; }
        /// <summary>
        /// This has no backing field: every instance reports a fixed one hour, and no constructor
        /// argument changes it.
        /// </summary>
        public TimeSpan ContractRepeatTime => TimeSpan.FromHours(1);
        /// <summary>
        /// The parameterless constructor keeps this default of one second before 08:00; the full
        /// constructor overwrites it.
        /// </summary>
        public TimeSpan InitialTime { get; } = new TimeSpan(7, 59, 59);
        public string PreviousSave { get; }
        public bool FromEditor { get; }
        public string ForTrialTrain { get; }
        public string RandomGeneratorSeed { get; }
        public bool ContestParticipation { get; }
        public string ContinuationFlag { get; }

        public MapStartSettings() { }
        public MapStartSettings(
            TimeSpan initialTime,
            bool skipTime,
            string previousSave,
            bool fromEditor,
            string forTrialTrain,
            string randomGeneratorSeed,
            bool contestParticipation,
            string continuationFlag
        ) {
            InitialTime = initialTime;
            SkipTime = skipTime;
            PreviousSave = previousSave;
            FromEditor = fromEditor;
            ForTrialTrain = forTrialTrain;
            RandomGeneratorSeed = randomGeneratorSeed;
            ContestParticipation = contestParticipation;
            ContinuationFlag = continuationFlag;
        }

        public class MapSettingsBuilder {
            /// <summary>
            /// This matches the property default, so Build without a call to InitialTime gives the
            /// same start time as new MapStartSettings().
            /// </summary>
            TimeSpan initialTime = new TimeSpan(7, 59, 59);
            bool skipTime;
            bool fromEditor;
            string previousSave;
            string forTrialTrain;
            string randomGeneratorSeed;
            bool contestParticipation;
            string continuationFlag;

            public MapSettingsBuilder InitialTime(TimeSpan timeSpan) {
                initialTime = timeSpan;
                return this;
            }

            public MapSettingsBuilder SkipTime() {
                skipTime = true;
                return this;
            }

            public MapSettingsBuilder PreviousSave(string previousSave) {
                this.previousSave = previousSave;
                return this;
            }

            public MapSettingsBuilder FromEditor() {
                fromEditor = true;
                return this;
            }

            /// <summary>
            /// Keeps only the train's reporting number, not the train itself; a null train throws
            /// here.
            /// </summary>
            public MapSettingsBuilder ForTrialTrain(Game.Train.Train train) {
                forTrialTrain = train.ReportingNumber;
                return this;
            }

            public MapSettingsBuilder RandomGeneratorSeed(string randomGeneratorSeed) {
                this.randomGeneratorSeed = randomGeneratorSeed;
                return this;
            }

            public MapSettingsBuilder ContestParticipation() {
                contestParticipation = true;
                return this;
            }

            public MapSettingsBuilder ContinuationFlag(string continuationFlag) {
                this.continuationFlag = continuationFlag;
                return this;
            }

            /// <summary>
            /// Each call returns a new instance built from the current values, so one builder can
            /// produce several settings objects.
            /// </summary>
            public MapStartSettings Build() {
                return new MapStartSettings(
                    initialTime,
                    skipTime,
                    previousSave,
                    fromEditor,
                    forTrialTrain,
                    randomGeneratorSeed,
                    contestParticipation,
                    continuationFlag
                );
            }
        }
    }
}
