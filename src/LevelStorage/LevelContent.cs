/*
 * Bundles a level's per-level state (inventory, research flags, rush-hour wave settings, semaphore
 * facings and stations) into one object that JsonUtility writes as a single JSON line and reads
 * back. Each nested state class is built from live game objects through its constructor and is
 * turned back into game state by its Apply methods or CreateStation. Building items are stored
 * only by id string and are resolved through Ctx.Deps.BuildingItemRepository when applied. Parsing
 * returns null for any line that does not start with '{', so callers can tell the content line
 * apart from other lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Castle.Core.Internal;
using Game.Building;
using Game.Context;
using Game.Contract;
using Game.Level;
using Game.Level.Waves;
using Game.Railroad;
using static Game.Score.Wallet;
using Game.Train;
using UnityEngine;

namespace Game.LevelStorage {
    [Serializable]
    public class LevelContent {
      public InventoryState inventoryState;
      public AvailableResearchState availableResearchState;
      public RushHourConfiguration rushHourConfiguration;
      public SemaphoreContent semaphoreContent;
      public Stations stations;

      private LevelContent() { }

      public LevelContent(InventoryState inventoryState, 
        AvailableResearchState availableResearchState, 
        RushHourConfiguration rushHourConfiguration, 
        SemaphoreContent semaphoreContent,
        Stations stations) {
        this.inventoryState = inventoryState;
        this.availableResearchState = availableResearchState;
        this.rushHourConfiguration = rushHourConfiguration;
        this.semaphoreContent = semaphoreContent;
        this.stations = stations;
      }

      public static void WriteLevelContent(StringBuilder output, InventoryState inventory, AvailableResearchState availableResearchState, 
        RushHourConfiguration rushHourConfiguration, SemaphoreContent semaphoreContent, Stations stations) {
        var levelContent = new LevelContent(inventory, availableResearchState, rushHourConfiguration, semaphoreContent, stations);
        // JsonUtility.ToJson without pretty printing emits one line, which is what
        // ParseLevelContent expects to get back.
        output.AppendLine(JsonUtility.ToJson(levelContent));
      }

      public static LevelContent ParseLevelContent(string definitionLine) {
        // A line that does not start with '{' returns null rather than going to the JSON parser.
        if (!definitionLine.StartsWith("{")) {
          return null;
        }

        return JsonUtility.FromJson<LevelContent>(definitionLine);
      }

      [Serializable]
      public class InventoryState {
        public List<InventoryItem> inventory;

        public InventoryState() { }

        /// <summary>
        /// A null or empty dictionary leaves inventory null, and every Apply method treats that as
        /// nothing to apply.
        /// </summary>
        public InventoryState(Dictionary<IBuildingItem, int> inventory) {
          if (inventory.IsNullOrEmpty()) {
            return;
          }

          this.inventory = inventory.Select(inventoryItem => new InventoryItem(inventoryItem.Key, inventoryItem.Value)).ToList();
        }

        /// <summary>
        /// Records each item with amount 0, for callers that only need which items are present and
        /// not how many.
        /// </summary>
        public InventoryState(IEnumerable<IBuildingItem> presence) {
          this.inventory = presence.Select(inventoryItem => new InventoryItem(inventoryItem, 0)).ToList();
        }

        public void ApplyState(IInventoryController inventoryController) {
          // Clearing first makes the saved counts replace the controller's contents;
          // ApplyStateIncrement used alone adds to them.
          inventoryController.Clear();
          ApplyStateIncrement(inventoryController);
        }

        public void ApplyStateIncrement(IInventoryController target) {
          if (inventory.IsNullOrEmpty()) {
            return;
          }

          // Load resolves each saved id to an item, and that item's Id is then looked up again to
          // get the instance passed to AddItem with the saved amount.
          inventory.Select(inventoryItem => inventoryItem.Load()).ForEach(inventoryItem => {
            target.AddItem(Ctx.Deps.BuildingItemRepository.GetItem(inventoryItem.Key.Id), inventoryItem.Value);
          });
        }
        
        public void ApplyStateIncrement(BalanceChange target) {
          if (inventory.IsNullOrEmpty()) {
            return;
          }

          // Feeds each saved amount into the balance change as an inventory change, using the same
          // id resolution as the controller overload.
          inventory.Select(inventoryItem => inventoryItem.Load()).ForEach(inventoryItem => {
            target.UpdateInventoryChanges(Ctx.Deps.BuildingItemRepository.GetItem(inventoryItem.Key.Id), inventoryItem.Value);
          });
        }

        public void ApplyPresence(ISet<IBuildingItem> target) {
          if (inventory.IsNullOrEmpty()) {
            return;
          }

          // Only item identities are added and amounts are ignored, so an item saved with amount 0
          // still counts as present.
          inventory.Select(inventoryItem => inventoryItem.Load()).ForEach(inventoryItem => {
            target.Add(Ctx.Deps.BuildingItemRepository.GetItem(inventoryItem.Key.Id));
          });
        }

        /// <summary>
        /// Two states are equal when both hold the same list object (including both null), or when
        /// the lists match element by element in order. For example, [(a,1),(b,2)] and
        /// [(b,2),(a,1)] are unequal.
        /// </summary>
        protected bool Equals(InventoryState other) {
          if (inventory == other.inventory) {
            return true;
          }

          if (inventory == null || other.inventory == null) {
            return false;
          }
          
          return inventory.SequenceEqual(other.inventory);
        }

        public override bool Equals(object obj) {
          if (ReferenceEquals(null, obj)) return false;
          if (ReferenceEquals(this, obj)) return true;
          if (obj.GetType() != this.GetType()) return false;
          return Equals((InventoryState) obj);
        }

        public override int GetHashCode() {
          return inventory != null ? inventory.GetHashCode() : 0;
        }
      }

      [Serializable]
      public class InventoryItem {
        public string itemId;
        public int amount;

        private InventoryItem() { }

        /// <summary>
        /// Keeps the item's id instead of the item itself, so the entry serializes as plain text
        /// and is resolved again in Load.
        /// </summary>
        public InventoryItem(IBuildingItem inventoryItem, int count) {
          itemId = inventoryItem.Id;
          amount = count;
        }

        public KeyValuePair<IBuildingItem, int> Load() {
          return new KeyValuePair<IBuildingItem, int>(
            Ctx.Deps.BuildingItemRepository.GetItem(itemId),
            amount);
        }

        /// <summary>
        /// Equality compares id and amount, the same two values that GetHashCode combines.
        /// </summary>
        protected bool Equals(InventoryItem other) {
          return itemId == other.itemId && amount == other.amount;
        }

        public override bool Equals(object obj) {
          if (ReferenceEquals(null, obj)) return false;
          if (ReferenceEquals(this, obj)) return true;
          if (obj.GetType() != this.GetType()) return false;
          return Equals((InventoryItem) obj);
        }

        public override int GetHashCode() {
          return HashCode.Combine(itemId, amount);
        }
      }

      [Serializable]
      public class AvailableResearchState {
        public List<ResearchItemState> researchItemStates;

        private AvailableResearchState() { }

        public AvailableResearchState(List<ResearchController.ResearchItem> researchItemStates) {
          if (researchItemStates.IsNullOrEmpty()) {
            return;
          }

          this.researchItemStates = researchItemStates.Select(researchItem => new ResearchItemState(researchItem)).ToList();
        }

        /// <summary>
        /// Each saved entry is matched to a controller item by id and its locked and researched
        /// flags are applied as the initial state. Null entries and ids with no match are skipped.
        /// SingleOrDefault throws if two controller items share an id. In the Score and RushHour
        /// scoring models, ResearchAll is called afterwards with the set of items configured here.
        /// </summary>
        public void ApplyState(IResearchController researchController, string compatibleWithVersion, ScoringModel scoringModel) {
          ISet<ResearchController.ResearchItem> configuredExplicitly = new HashSet<ResearchController.ResearchItem>();
          
          this.researchItemStates?.ForEach(researchItem => {
            if (researchItem == null) {
              return;
            }
            
            var researchItemToModify = researchController.ResearchItems.SingleOrDefault(item => item.Id == researchItem.id);
            if (researchItemToModify == null) {
              return;
            }
            
            researchController.OverrideInitialResearchState(researchItemToModify, researchItem.locked, researchItem.researched);
            configuredExplicitly.Add(researchItemToModify);
          });

          if (scoringModel == ScoringModel.Score || scoringModel == ScoringModel.RushHour) {
            researchController.ResearchAll(compatibleWithVersion, configuredExplicitly);
          }
        }
      }

      [Serializable]
      public class ResearchItemState {
        public string id;
        public bool researched;
        public bool locked;

        private ResearchItemState() { }

        /// <summary>
        /// Snapshots only the id and the two flags that ApplyState writes back.
        /// </summary>
        public ResearchItemState(ResearchController.ResearchItem researchItem) {
          id = researchItem.Id;
          researched = researchItem.Researched;
          locked = researchItem.Locked;
        }
      }

      [Serializable]
      public class RushHourConfiguration {
        /// <summary>
        /// Both lists start empty, so a configuration that was never filled still serializes and
        /// applies with nothing to do.
        /// </summary>
        public List<WavesModeTrainSettings> trainsConfigurations = new List<WavesModeTrainSettings>();
        public List<WaveOnsetPhase> waveOnsetPhases = new List<WaveOnsetPhase>();

        public void UpdateTrainsConfiguration(List<Train.Train> trains) {
          // Replaces the whole list with one entry per train, so trains left out of the argument
          // lose their saved settings.
          trainsConfigurations = trains.Select(train => new WavesModeTrainSettings(train)).ToList();
        }

        public void ApplyState(Level.Level currentLevel) {
          trainsConfigurations?.ForEach(trainSettings => {
            // -1 marks a train whose occurrence factor was null when saved (see the
            // WavesModeTrainSettings constructor); such entries change nothing.
            if (trainSettings.waveOccurrenceFactor == -1) {
              return;
            }

            // Trains are matched by reporting number and the first match wins; entries with no
            // match are skipped.
            var train = currentLevel.Trains.FirstOrDefault(train => train.ReportingNumber == trainSettings.trainReportingNumber);
            if (train == null) {
              return;
            }

            train.WaveOccurrenceFactor = trainSettings.waveOccurrenceFactor;
            train.WaveOnsetPhasePresence = trainSettings.onsetPhasePresence;
          });

          // In the editor only the trains are updated; in other modes this configuration also sets
          // the current script's onset phases.
          if (Ctx.Deps.CurrentMode != GameMode.Editor) {
            WavesLevel.CurrentScript.WaveOnsetPhases = new WavesLevel.WaveOnsetPhases(this);
          }
        }
      }

      [Serializable]
      public class WavesModeTrainSettings {
        public string trainReportingNumber;
        public int waveOccurrenceFactor;
        public List<bool> onsetPhasePresence;

        public WavesModeTrainSettings(Train.Train train) {
          trainReportingNumber = train.ReportingNumber;
          // A null factor is stored as -1 because an int field cannot hold null.
          waveOccurrenceFactor = train.WaveOccurrenceFactor ?? -1;
          onsetPhasePresence = train.WaveOnsetPhasePresence;
        }
      }


      [Serializable]
      public class WaveOnsetPhase {
        public double duration;
        public int intensity;

        /// <summary>
        /// Stored as a double of minutes and converted back here; for example, 90 seconds is stored
        /// as 1.5 and read back as 00:01:30.
        /// </summary>
        public TimeSpan Duration => TimeSpan.FromMinutes(duration);

        public WaveOnsetPhase(TimeSpan duration, int intensity) {
          this.duration = duration.TotalMinutes;
          this.intensity = intensity;
        }
      }

      [Serializable]
      public class SemaphoreContent {
        public List<SemaphoreState> semaphores;

        private SemaphoreContent() {
        }

        public SemaphoreContent(List<Semaphore> semaphoreList) {
          // A null or empty list leaves semaphores null, which GetSemaphoreDirection answers with
          // GridDirection.Zero.
          if (semaphoreList is not { Count: > 0 }) {
            return;
          }

          semaphores = semaphoreList.Select(semaphore => new SemaphoreState(semaphore)).ToList();
        }
        
        [Serializable]
        public class SemaphoreState {
          public Vector2 gridPoint;
          public float facingAzimuth;

          private SemaphoreState() {
          }

          public SemaphoreState(Semaphore semaphore) {
            gridPoint = semaphore.GridPoint;

            // When the semaphore has no usable grid direction, the facing comes from the
            // ActingFrom end if there is one. Otherwise the rear's azimuth is snapped to a grid
            // direction, reversed, and turned back into an azimuth.
            if (semaphore.GridDirection == null || semaphore.GridDirection.IsZero) {
              if (semaphore.ActingFrom != null) {
                facingAzimuth = semaphore.ActingFrom.AzimuthFrom(semaphore);
                return;
              }

              facingAzimuth = Game.Board.Build.GridDirection.AzimuthToDirection(semaphore.Rear.AzimuthFrom(semaphore)).Opposite().GetAzimuth();
            } else {
              facingAzimuth = semaphore.GridDirection.GetAzimuth();
            }
          }
        }
        
        public Game.Board.Build.GridDirection GetSemaphoreDirection(int semaphoreColumn, int semaphoreRow) {
          if (semaphores.IsNullOrEmpty()) {
            return Game.Board.Build.GridDirection.Zero;
          }
          
          // The first saved entry whose grid point equals the column and row wins. When none
          // matches, the error is logged and the null azimuth is still passed to
          // AzimuthToDirection.
          var azimuth = semaphores.FirstOrDefault(s => s.gridPoint.x == semaphoreColumn && s.gridPoint.y == semaphoreRow)?.facingAzimuth;
          if (azimuth == null) {
            Debug.LogError("This shouldnt happen");
          }

          return Game.Board.Build.GridDirection.AzimuthToDirection(azimuth);
        }
      }

      [Serializable]
      public class Stations {
        public List<StationData> stations;

        private Stations() {
        }

        public Stations(List<Station> stationsList) {
          // Only a null list leaves stations null; an empty list gives an empty list.
          if (stationsList == null) {
            return;
          }
          stations = stationsList.Select(station => new StationData(station)).ToList();
        }

        [Serializable]
        public class StationData {
          public string uuid;
          public string name;
          public bool mayBeInitial;
          public int freight;
          public int ic;
          public int com;
          public int stationColorIndex;

          /// <summary>
          /// The one-character uuid is turned back into the station's level char; Single throws if
          /// the string does not hold exactly one character.
          /// </summary>
          public char LevelChar => uuid.ToCharArray().Single();

          public List<PlatformData> platformsData = new();

          private StationData() {
          }

          public StationData(Station station) {
            uuid = station.LevelChar.ToString();
            name = station.Name;
            mayBeInitial = station.MayBeInitial;

            // TryGetValue writes 0 to the out field when a train type has no weight, so missing
            // types are saved as 0.
            station.Weights.TryGetValue(TrainType.FREIGHT, out freight);
            station.Weights.TryGetValue(TrainType.IC, out ic);
            station.Weights.TryGetValue(TrainType.COMMUTER, out com);
            
            stationColorIndex = station.StationColorIndex;
            
            // Tracks with a null value are skipped; each remaining one is saved as its key and the
            // track's name.
            station.Tracks
              .Where(track => track.Value != null)
              .ForEach(track => platformsData.Add(new PlatformData(track.Key, track.Value.Name)));
          }

          public Station CreateStation() {
            // Rebuilds the station from the first character of uuid and the three saved weights,
            // with the color index set afterwards.
            var station = new Station(name, uuid[0], mayBeInitial, new() {
              {
                TrainType.FREIGHT, freight
              }, {TrainType.IC, ic}, {TrainType.COMMUTER, com}
            }, false, false);
            
            station.StationColorIndex = stationColorIndex;

            return station;
          }
        }

        [Serializable]
        public class PlatformData {
          public int platformNum;
          public string trackRef;

          private PlatformData() {
          }

          public PlatformData(int platformNum, string trackRef) {
            this.platformNum = platformNum;
            this.trackRef = trackRef;
          }
        }
      }
    }
}
