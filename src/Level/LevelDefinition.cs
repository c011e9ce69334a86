/*
 * Holds one level's metadata: identity, storage location, rule flags, scoring model, counters and
 * a screenshot. The constructor fills every rule flag with a default, turns minute counts into
 * optional TimeSpans and falls back to the running application version. The category is not
 * stored; it is worked out from Storage and ScoringModel each time it is read. Equality and
 * hashing use only Uuid, so two definitions with the same Uuid count as the same key in
 * dictionaries and sets.
 */
namespace Game.Level {
    using System;
    using UnityEngine;

    public class LevelDefinition {
        public string Name;
        public string Uuid;
        public string GameVersion;
        /// <summary>
        /// For the four playable storages the scoring model decides the category; for example,
        /// RushHour gives Waves. Any other scoring model falls back to the Endless flag. Tutorial
        /// and Test ignore scoring, and any Storage value not listed throws.
        /// </summary>
        public LevelCategory LevelCategory {
            get {
                switch (Storage) {
                    case Storage.Main:
                    case Storage.Community:
                    case Storage.Steam:
                    case Storage.Unused:
                        switch (ScoringModel) {
                            case ScoringModel.Economy: return LevelCategory.Endless;
                            case ScoringModel.RushHour: return LevelCategory.Waves;
                            case ScoringModel.Score: return LevelCategory.Timetable;
                            default: return Endless ? LevelCategory.Endless : LevelCategory.Timetable;
                        }
                    case Storage.Tutorial: return LevelCategory.Tutorial;
                    case Storage.Test: return LevelCategory.Test;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }
        public Storage Storage;

        public bool Editable => Storage == Storage.Community;
        public int InitialScore;
        public bool ContractsEnabled;
        public bool ConfirmEachContract;
        public bool SaveLoadPossible;
        public bool UnrestrictedBuildingEnabled;
        public bool Endless;
        public bool HasInventory;
        public ScoringModel ScoringModel;
        /// <summary>
        /// Only Economy and RushHour show a score, so the Score model, which maps to Timetable,
        /// hides it.
        /// </summary>
        public bool ShowScore => ScoringModel == ScoringModel.Economy || ScoringModel == ScoringModel.RushHour;
        public TimeSpan? TrainEnterTimeout;
        public int PerfectScore;
        public int Difficulty;
        public int Trains;
        public int Stations;
        public TimeSpan? TotalTime;
        public DateTime LastWriteDateTime;
        public Texture2D Screenshot;

        public LevelDefinition(
  string name,
  string uuid,
  string gameVersion = null,
  int initialScore = 0,
  bool contractsEnabled = true,
  bool confirmEachContract = false,
  bool saveLoadPossible = true,
  bool unrestrictedBuildingEnabled = true,
  bool endless = true,
  bool hasInventory = false,
  ScoringModel scoringModel = ScoringModel.Economy,
  int perfectScore = 0,
  double trainEnterTimeout = 0.0,
  int difficulty = 0,
  double totalMinutes = 0.0,
  int trains = 0,
  int stations = 0) {
            Name = name;
            Uuid = uuid;
            // A null version is replaced by the running build's Application.version, so
            // definitions made in code get the current version.
            GameVersion = gameVersion ?? Application.version;
            InitialScore = initialScore;
            ContractsEnabled = contractsEnabled;
            ConfirmEachContract = confirmEachContract;
            SaveLoadPossible = saveLoadPossible;
            UnrestrictedBuildingEnabled = unrestrictedBuildingEnabled;
            Endless = endless;
            HasInventory = hasInventory;
            ScoringModel = scoringModel;
            // A timeout of zero or less means there is none: 2.5 becomes 2 min 30 s, while the
            // default 0.0 leaves it null.
            TrainEnterTimeout = trainEnterTimeout > 0.0 ? TimeSpan.FromMinutes(trainEnterTimeout) : new TimeSpan?();
            PerfectScore = perfectScore;
            Difficulty = difficulty;
            // The same rule applies to the total: 90.0 gives 1 h 30 min, and 0.0 leaves TotalTime
            // null.
            TotalTime = totalMinutes > 0.0 ? TimeSpan.FromMinutes(totalMinutes) : new TimeSpan?();
            Trains = trains;
            Stations = stations;
        }

        public override String ToString() {
            return $"{LevelCategory} / {Name} [{Uuid}]";
        }

        /// <summary>
        /// Identity is the Uuid alone; Name, Storage and every setting are ignored.
        /// </summary>
        protected bool Equals(LevelDefinition other) {
            return Uuid == other.Uuid;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            // The runtime types must match exactly, so a subclass instance never equals a base
            // instance with the same Uuid.
            if (obj.GetType() != GetType()) {
                return false;
            }

            return Equals((LevelDefinition)obj);
        }

        /// <summary>
        /// Hashes only Uuid to stay consistent with Equals; a null Uuid hashes to 0.
        /// </summary>
        public override int GetHashCode() {
            return Uuid != null ? Uuid.GetHashCode() : 0;
        }
    }
}
