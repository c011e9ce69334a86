/*
 * Holds a flat serializable copy of a LevelDefinition's settings. From copies them in and
 * LevelDefinition() rebuilds the definition. Optional time spans are stored as minutes, and an
 * absent value is stored as 0.
 */
using Game.Level;

namespace Game.LevelStorage {
    [System.Serializable]
    public class SavedLevelDefinition {
      public string GameVersion;
      public string Name;
      public string Uuid;
      public int InitialScore;
      public bool ContractsEnabled;
      public bool ConfirmEachContract;
      public bool SaveLoadPossible;
      public bool BuildingEnabled;
      public bool Endless;
      public bool HasInventory;
      public ScoringModel ScoringModel;
      public int PerfectScore;
      public double TrainEnterTimeout;
      public int Difficulty;
      public int Trains;
      public int Stations;
      public double TotalMinutes;

      /// <summary>
      /// BuildingEnabled takes UnrestrictedBuildingEnabled. A TotalTime of 1h30m is stored as
      /// TotalMinutes 90, and a null TrainEnterTimeout is stored as 0.
      /// </summary>
      public static SavedLevelDefinition From(LevelDefinition levelDefinition) {
        return new SavedLevelDefinition {
            Name = levelDefinition.Name,
            Uuid = levelDefinition.Uuid,
            GameVersion = levelDefinition.GameVersion,
            InitialScore = levelDefinition.InitialScore,
            ContractsEnabled = levelDefinition.ContractsEnabled,
            ConfirmEachContract = levelDefinition.ConfirmEachContract,
            SaveLoadPossible = levelDefinition.SaveLoadPossible,
            BuildingEnabled = levelDefinition.UnrestrictedBuildingEnabled,
            Endless = levelDefinition.Endless,
            HasInventory = levelDefinition.HasInventory,
            ScoringModel = levelDefinition.ScoringModel,
            PerfectScore = levelDefinition.PerfectScore,
            TrainEnterTimeout = levelDefinition.TrainEnterTimeout?.TotalMinutes ?? 0,
            Difficulty = levelDefinition.Difficulty,
            TotalMinutes = levelDefinition.TotalTime?.TotalMinutes ?? 0,
            Trains = levelDefinition.Trains,
            Stations = levelDefinition.Stations,
        };
      }

      /// <summary>
      /// The arguments are positional, so their order has to stay in step with the LevelDefinition
      /// constructor's parameters.
      /// </summary>
      public LevelDefinition LevelDefinition() {
        return new LevelDefinition(Name, Uuid, GameVersion, InitialScore, ContractsEnabled,
          ConfirmEachContract, SaveLoadPossible, BuildingEnabled, Endless, HasInventory, ScoringModel, PerfectScore,
          TrainEnterTimeout, Difficulty, TotalMinutes, Trains, Stations);
      }
    }
}
