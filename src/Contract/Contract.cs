/*
 * Models a railway service contract: its origin, destination and optional mandatory stop, train
 * type, reuse mode, period, train counts and payment terms. Nested snapshot types save and restore
 * it. SavedContract copies a live contract into serializable fields, and its Load rebuilds a
 * contract, filling defaults for values a save may lack. SavedContractReference and GetLoaded
 * instead look up the existing instance in the contract controller, by Uuid or else by
 * ContractNumber. At run time the contract reads the shared timetable for its next train, derives
 * scheduling offsets from Period and ScheduledCount, and rescales payment from a train's measured
 * speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using Game.Topology;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Contract {
  /// <summary>
  /// Equality and hashing use only Uuid, so two separate instances with the same Uuid compare equal
  /// and collide in hashed collections.
  /// </summary>
  public class Contract {
    [Serializable]
    public class SavedContract {
      private readonly string uuid;
      private readonly ContractType contractType;
      private readonly TrainType trainType;
      private readonly ReuseMode reuseMode;
      public readonly int ContractNumber;
      private readonly ContractedStationVisit.SavedContractedStationVisit origin;
      private readonly ContractedStationVisit.SavedContractedStationVisit destination;
      private readonly ContractedStationVisit.SavedContractedStationVisit mandatoryStop;
      private readonly StationVisit.SavedStationVisit originFromPrototype;
      private readonly StationVisit.SavedStationVisit destinationFromPrototype;
      private readonly bool stopsAtEveryStation;
      private readonly TimeSpan period;
      private readonly int mandatoryCount;
      private readonly int? maxCount;
      private readonly TimeSpan offeredUntil;
      private readonly int paymentPerTrain;
      private readonly int paymentPerTrainMax;
      private readonly int paymentPerStationMax;
      private readonly int primaryResearchAward;
      private readonly int secondaryResearchAward;
      private readonly int delayPenalization;
      private readonly int wrongPlatformPenalization;
      /// <summary>
      /// Nullable so that data lacking this value leaves the rebuilt contract at the constructor's
      /// ScheduledCount of 0.
      /// </summary>
      public readonly int? scheduledCount;
      private readonly int dispatchedCount;
      /// <summary>
      /// When null, Load falls back to 80% of the train type's maximum speed.
      /// </summary>
      private readonly int? expectedAverageSpeed;
      public readonly Train.Train.SavedTrainReference prototype;
      public readonly Train.Train.SavedTrainReference currentTrain;
      public readonly Train.Train.SavedTrainReference currentBaseTrain;

      private readonly ContractStatus status;

      private readonly string gameVersion;

      // Unfortunately, the original was reset by serialization
      [NonSerialized]
      [System.Runtime.Serialization.IgnoreDataMember]
      private readonly Contract original = null;

      // used for newtosoft json loading
      private SavedContract() { }

      /// <summary>
      /// Origin and Destination are converted without a null check, so the contract must have both,
      /// while prototype, current train, mandatory stop and the from-prototype visits are only
      /// converted when present.
      /// </summary>
      public SavedContract(Contract contract) {
        this.trainType = contract.TrainType;
        this.reuseMode = contract.ReuseMode;
        this.contractType = contract.ContractType;
        this.uuid = contract.Uuid;
        this.ContractNumber = contract.ContractNumber;
        this.period = contract.Period;
        this.mandatoryCount = contract.MandatoryCount;
        this.scheduledCount = contract.ScheduledCount;
        this.maxCount = contract.MaxCount;
        this.expectedAverageSpeed = contract.ExpectedAverageSpeed;

        if (contract.Prototype != null)
          this.prototype = new Train.Train.SavedTrainReference(contract.Prototype);
        if (contract.CurrentTrain != null)
          this.currentTrain = new Train.Train.SavedTrainReference(contract.CurrentTrain);

        this.origin = new ContractedStationVisit.SavedContractedStationVisit(contract.Origin);
        this.destination = new ContractedStationVisit.SavedContractedStationVisit(contract.Destination);
        if (contract.MandatoryStop != null)
          this.mandatoryStop = new ContractedStationVisit.SavedContractedStationVisit(contract.MandatoryStop);
        this.stopsAtEveryStation = contract.StopsAtEveryStation;
        this.status = contract.Status;

        this.paymentPerTrain = contract.PaymentPerTrainActual;
        this.paymentPerTrainMax = contract.PaymentPerTrainMaximum;
        this.paymentPerStationMax = contract.PaymentPerStationMaximum;
        this.primaryResearchAward = contract.PrimaryResearchAward;
        this.secondaryResearchAward = contract.SecondaryResearchAward;
        this.delayPenalization = contract.DelayPenalization;
        this.wrongPlatformPenalization = contract.WrongPlatformPenalization;

        if (contract.OriginFromPrototype != null)
          this.originFromPrototype = new StationVisit.SavedStationVisit(contract.OriginFromPrototype);
        if (contract.DestinationFromPrototype != null)
          this.destinationFromPrototype = new StationVisit.SavedStationVisit(contract.DestinationFromPrototype);

        this.dispatchedCount = contract.DispatchedCount;
        this.original = contract;
        this.gameVersion = contract.gameVersion;
      }

      /// <summary>
      /// The constructor resets Status to OFFERED and ScheduledCount to 0, so the object
      /// initializer and the later steps must run afterwards to put the saved values back.
      /// </summary>
      public Contract Load() {
        var origin = this.origin.Load();
        var destination = this.destination.Load();
        var mandatoryStop = this.mandatoryStop?.Load();
        var originFromPrototype = this.originFromPrototype?.Load();
        var destinationFromPrototype = this.destinationFromPrototype?.Load();

        var contract = new Contract(
            uuid, contractType, this.trainType, reuseMode, this.ContractNumber,
            origin, destination, mandatoryStop, this.stopsAtEveryStation, this.period,
            this.mandatoryCount, this.maxCount, this.expectedAverageSpeed ?? (int)(TrainTypeConfig.MaxSpeed(this.trainType) * 0.8f))
        {
          Status = this.status,
          PaymentPerTrainActual = this.paymentPerTrain,
          PaymentPerTrainMaximum = this.paymentPerTrainMax,
          PaymentPerStationMaximum = this.paymentPerStationMax,
          DelayPenalization = this.delayPenalization,
          WrongPlatformPenalization = this.wrongPlatformPenalization,
          OriginFromPrototype = originFromPrototype,
          DestinationFromPrototype = destinationFromPrototype,
          DispatchedCount = this.dispatchedCount,
          PrimaryResearchAward = this.primaryResearchAward,
          SecondaryResearchAward = this.secondaryResearchAward,
          gameVersion = this.gameVersion
        };

        // Going through the ScheduledCount setter rather than the field recomputes NextOffset from
        // the restored Period.
        if (this.scheduledCount.HasValue)
          contract.ScheduledCount = this.scheduledCount.Value;

        // A contract loaded with no research award at all gets a primary award of 1.
        if (contract.PrimaryResearchAward == 0 && contract.SecondaryResearchAward == 0) {
          contract.PrimaryResearchAward = 1;
        }

        // A zero maximum payment gets a fallback. Offered contracts use the actual payment. Others
        // scale it by a random factor in [1.5, 2.5] before MathUtils.Ceiling with step 1000, e.g.
        // 4000 * 1.8 = 7200 before the ceiling. The result can therefore differ between loads.
        if (paymentPerTrainMax == 0) {
          if (status == ContractStatus.OFFERED) {
            contract.PaymentPerTrainMaximum = contract.PaymentPerTrainActual;
          }
          else {
            contract.PaymentPerTrainMaximum = MathUtils.Ceiling(
              paymentPerTrain * UnityEngine.Random.Range(1.5f, 2.5f),
              1000);
          }
        }

        return contract;
      }

      /// <summary>
      /// Returns the instance already held by the contract controller rather than building a new
      /// one. It matches by Uuid when one was saved and otherwise by ContractNumber. When nothing
      /// matches it logs a warning and returns null.
      /// </summary>
      public Contract GetLoaded() {
        Contract result = this.uuid != null
            ? Ctx.Deps.GameControllers.ContractController.Contracts
                .FirstOrDefault(c => c.Uuid == uuid)
            : Ctx.Deps.GameControllers.ContractController.Contracts
                .FirstOrDefault(c => c.ContractNumber == ContractNumber);

        if (result == null) {
          Debug.LogWarning($"Contract {this.ContractNumber} ({this.uuid}) not found.");
        }

        return result;
      }

    }

    [Serializable]
    public class SavedContractReference {
      private readonly string uuid;
      private readonly int contractNumber;

      // used for newtosoft json loading
      private SavedContractReference() { }

      public SavedContractReference(Contract contract) {
        uuid = contract.Uuid;
      }

      /// <summary>
      /// Same lookup as GetLoaded, but against the controller passed in rather than the global
      /// context.
      /// </summary>
      public Contract Load(IContractController contractController) {
        Contract result = this.uuid != null
            ? contractController.Contracts.FirstOrDefault(c => c.Uuid == uuid)
            : contractController.Contracts.FirstOrDefault(c => c.ContractNumber == contractNumber);
        if (result == null) {
          Debug.LogWarning($"Contract {this.contractNumber} ({this.uuid}) not found.");
        }

        return result;
      }
    }

    /// <summary>
    /// Identity used by equality, hashing and saved references; the constructor generates a GUID
    /// string when none is supplied.
    /// </summary>
    public readonly string Uuid;

    public readonly ContractType ContractType;
    public readonly TrainType TrainType;
    public readonly ReuseMode ReuseMode;

    public readonly int ContractNumber;

    public readonly int? ExpectedAverageSpeed;

    public readonly ContractedStationVisit Origin;
    public readonly ContractedStationVisit Destination;
    public readonly ContractedStationVisit MandatoryStop;
    public StationVisit OriginFromPrototype = null;
    public StationVisit DestinationFromPrototype = null;

    public readonly bool StopsAtEveryStation;

    public readonly TimeSpan Period;

    public int MandatoryCount; // Mandatory to finish the contract

    public int? MaxCount; // Total trains to be dispatched

    private int scheduledCount;
    private string gameVersion;

    /// <summary>
    /// The setter recomputes NextOffset as (value + 1) periods by repeated addition. For example,
    /// Period 30 min and value 2 loop for i = 0..2, giving 90 min. A value of 0 gives one period.
    /// </summary>
    public int ScheduledCount {
      get => this.scheduledCount;
      set {
        this.scheduledCount = value;

        this.NextOffset = TimeSpan.Zero;
        for (int i = 0; i <= scheduledCount; i++)
          this.NextOffset += this.Period;
      }
    }

    public int DispatchedCount;

    public TimeSpan NextOffset { get; private set; }

    /// <summary>
    /// Example: a prototype first scheduled at 08:00 with Period 30 min and ScheduledCount 1 gives
    /// 09:00; null when there is no prototype.
    /// </summary>
    public TimeSpan? NextScheduling
      => Prototype != null
        ? Prototype.FirstScheduled.From + this.NextOffset
        : (TimeSpan?)null;

    public TimeSpan? NextArrival => NextTrain?.PrepareTime;

    private ITimetable timetable;

    /// <summary>
    /// Picks the last of this contract's timetable trains that is not yet initialized; null when
    /// the timetable is absent or every train is initialized.
    /// </summary>
    public Train.Train NextTrain => timetable?.ByContract(this).LastOrDefault(c => !c.Initialized);

    public Train.Train Prototype { get; set; }
    public Train.Train CurrentTrain { get; set; }

    /// <summary>
    /// Distances hold one entry per leg between consecutive visits; ComputeOffsets indexes them by
    /// visit position.
    /// </summary>
    public DistanceMatrix<Station, AutoBlock>.RoutingResult RoutingResult { get; set; }

    public ContractStatus Status { get; set; }

    public int PaymentPerTrainActual { get; set; }

    public int PaymentPerTrainMaximum { get; set; }

    public int PaymentPerStationMaximum { get; set; }

    public int PrimaryResearchAward { get; set; }

    public int SecondaryResearchAward { get; set; }

    public int DelayPenalization { get; set; }
    public int WrongPlatformPenalization { get; set; }

    public int MaxSpeed => TrainTypeConfig.MaxSpeed(this.TrainType);

    /// <summary>
    /// ReuseMode combines ARRIVE or REUSE with KEEP or EXIT; any mode that is not one of the two
    /// REUSE values counts as arrive type.
    /// </summary>
    public bool IsArriveType => !IsReuseType;

    public bool IsKeepType => ReuseMode == ReuseMode.ARRIVE_KEEP || ReuseMode == ReuseMode.REUSE_KEEP;

    public bool IsReuseType => ReuseMode == ReuseMode.REUSE_EXIT || ReuseMode == ReuseMode.REUSE_KEEP;

    public bool IsExitType => ReuseMode == ReuseMode.ARRIVE_EXIT || ReuseMode == ReuseMode.REUSE_EXIT;

    public bool IsOffered => Status == ContractStatus.OFFERED;
    public bool IsActive => ContractController.ACTIVE_STATUSES.Contains(Status);
    /// <summary>
    /// A contract that is neither offered nor in the controller's active statuses counts as
    /// archived, and only non-archived ones can be rejected.
    /// </summary>
    public bool IsArchived => !IsOffered && !IsActive;
    public bool IsRejectable => !IsArchived;

    /// <summary>
    /// Only MANDATORY or REJECTED contracts carry a penalty: the mandatory trains not yet
    /// dispatched times the actual payment, e.g. (5 - 2) * 3000 = 9000.
    /// </summary>
    public int RejectPenalization => (Status == ContractStatus.MANDATORY || Status == ContractStatus.REJECTED)
        ? (MandatoryCount - DispatchedCount) * PaymentPerTrainActual
        : 0;

    /// <summary>
    /// True only when every node the prototype occupies is a platform of the origin station; since
    /// All is true on an empty sequence, a prototype occupying no nodes also counts.
    /// </summary>
    public bool PrototypeInOrigin =>
        Prototype != null &&
        Prototype.OccupiedNodes.All(node => node is Platform platform &&
                                    platform.Station != null &&
                                    platform.Station.Equals(this.Origin.Station));

    /// <summary>
    /// New contracts always start OFFERED; the timetable and application version are captured from
    /// the global context at construction time.
    /// </summary>
    public Contract(
      string uuid, ContractType contractType, TrainType trainType,
      ReuseMode reuseMode, int contractNumber,
      ContractedStationVisit origin, ContractedStationVisit destination, ContractedStationVisit mandatoryStop,
      bool stopsAtEveryStation, TimeSpan period, int mandatoryCount, int? maxCount, int? expectedAverageSpeed)
    {
      Uuid = uuid ?? System.Guid.NewGuid().ToString();

      this.timetable = Ctx.Deps.GameControllers.Timetable;
      this.ContractType = contractType;
      this.TrainType = trainType;
      this.ReuseMode = reuseMode;
      this.ContractNumber = contractNumber;
      this.Origin = origin;
      this.Destination = destination;
      this.MandatoryStop = mandatoryStop;
      this.StopsAtEveryStation = stopsAtEveryStation;
      this.Period = period;
      this.MandatoryCount = mandatoryCount;
      this.MaxCount = maxCount;
      this.Status = ContractStatus.OFFERED;
      this.ReuseMode = reuseMode;
      this.ExpectedAverageSpeed = expectedAverageSpeed;
      // Must follow the Period assignment, because the setter derives NextOffset from Period.
      this.ScheduledCount = 0;
      this.gameVersion = Ctx.Deps.GameController?.ApplicationVersion;
    }

    /// <summary>
    /// Single-train form: zero period, with both mandatory and maximum count set to 1.
    /// </summary>
    public Contract(
      string uuid, ContractType contractType, TrainType trainType,
      ReuseMode reuseMode, int contractNumber,
      ContractedStationVisit origin, ContractedStationVisit destination, ContractedStationVisit mandatoryStop,
      bool stopsAtEveryStation, int expectedAverageSpeed) : this(uuid, contractType, trainType, reuseMode, contractNumber, origin, destination,
          mandatoryStop, stopsAtEveryStation, TimeSpan.Zero, 1, 1, expectedAverageSpeed) {
    }

    public override string ToString() {
      return $"Contract #{this.ContractNumber} ({this.Uuid})";
    }

    public string ContractTrainsAbbr() {
      // Pattern matching the numbers produced by TrainNumber: the type prefix and contract number
      // followed by a wildcard.
      return $"trains {TrainTypeConfig.Prefix(this.TrainType)}{this.ContractNumber}*";
    }

    public string TrainNumber(int ordinalInContract) {
      // Only the last digit of the ordinal is kept, e.g. contract 42 with ordinal 13 gives prefix
      // + 423, the same as ordinal 3.
      return TrainTypeConfig.Prefix(this.TrainType) + (ContractNumber * 10 + (ordinalInContract % 10)).ToString();
    }

    private bool Equals(Contract other) {
      return this.Uuid.Equals(other.Uuid);
    }

    public override bool Equals(object obj) {
      if (obj is null) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != this.GetType())
        return false;
      return Equals((Contract)obj);
    }

    public override int GetHashCode() {
      return Uuid.GetHashCode();
    }

    /// <summary>
    /// Performance is average speed over expected speed, capped at 1. One-off contracts use the
    /// train's overall average, others the schedule-based one. Urban contracts also reset the
    /// maximum to the per-station maximum times the distinct stations visited, and drop the
    /// secondary award below 6 stations or else the primary. The actual payment is rounded with
    /// step 100 and capped at the maximum. For example, maximum 8000 at 75/100 speed gives 6000.
    /// The 500 floor applies after the cap, so it can exceed a maximum below 500.
    /// </summary>
    public void RecalculateRewardFromTrain(Train.Train train) {
      var expectedAverageSpeed = GetExpectedAverageSpeed();
      double averageSpeed = ContractType == ContractType.OneOff
          ? train.GetAverageSpeed()
          : train.GetAverageSpeedBySchedule();

      double performance = Math.Min(1.0, averageSpeed / expectedAverageSpeed);

      if (TrainType == TrainType.URBAN) {
        int stationsCount = train.ScheduledVisits.Select(visit => visit.Station).Distinct().Count();
        this.PaymentPerTrainMaximum = this.PaymentPerStationMaximum * stationsCount;

        if(stationsCount < 6) {
          this.SecondaryResearchAward = 0;
        } else {
          this.PrimaryResearchAward = 0;
        }
      }

      PaymentPerTrainActual = MathUtils.Ceiling(PaymentPerTrainMaximum * performance, 100);
      PaymentPerTrainActual = Math.Min(PaymentPerTrainActual, PaymentPerTrainMaximum);

      Debug.Log($"Payment for {this} adjusted to: {this.PaymentPerTrainActual}");
      if (PaymentPerTrainActual < 500) {
        Debug.LogWarning($"PaymentPerTrainActual lower then 500. Stop duration: {train.ScheduledStopsDurations()}, pass duration: {train.ScheduleDuration()}");
        PaymentPerTrainActual = 500;
      }
    }

    public int GetExpectedAverageSpeed() {
      return this.ExpectedAverageSpeed ?? (int)(this.MaxSpeed * 0.8f);
    }

    /// <summary>
    /// Visits are taken in the order origin, mandatory stop, destination, skipping a null stop.
    /// Non-one-off contracts, or any without an expected speed, get all offsets cleared. Otherwise
    /// the first visit starts at 2 minutes for reuse types or 1 minute for others. Each later
    /// offset adds the previous stop's duration, e.g. 1 + 2 = 3 minutes. It then passes this with
    /// the leg's travel time at expected speed through CeilToNextMinute.
    /// </summary>
    public void ComputeOffsets() {
      var allVisits = new List<ContractedStationVisit>()
          { Origin, MandatoryStop, Destination }.Where(ObjectUtils.NotNull).ToList();

      if (this.ContractType != ContractType.OneOff || !ExpectedAverageSpeed.HasValue) {
        allVisits.ForEach(s => { s.Offset = null; });
        return;
      }

      var offset = IsReuseType ? TimeSpan.FromMinutes(2) : TimeSpan.FromMinutes(1);
      for (var index = 0; index < allVisits.Count; index++) {
        var visit = allVisits[index];
        visit.Offset = offset;
        // The last visit has no outgoing leg, so Distances is only read for indices below the
        // visit count minus one.
        if (index == allVisits.Count - 1) continue;
        offset += visit.Duration;
        offset = TimeController.CeilToNextMinute(offset, MathUtils.DistanceToTime(RoutingResult.Distances[index], ExpectedAverageSpeed.Value));
      }
    }

    /// <summary>
    /// The prototype must have a control post at both its first and last vehicle, or this throws.
    /// Two or three scheduled visits use a single routing call, with the middle visit passed as the
    /// intermediate station. Other counts route each consecutive pair and concatenate routes and
    /// distances, taking the initial direction from the first leg. With fewer than two visits no
    /// leg is routed, leaving an empty route heading East with zero total distance.
    /// </summary>
    public void UpdateRoutingResultFromPrototype() {
      if (!Prototype.Vehicles.First().HasControlPost)
        throw new NotImplementedException("Only bidirectional trains supported");
      if (!Prototype.Vehicles.Last().HasControlPost)
        throw new NotImplementedException("Only bidirectional trains supported");

      var visits = Prototype.ScheduledVisits;
      switch (visits.Count) {
        case 2:
          this.RoutingResult = Ctx.Deps.GameBoard.DetermineBidirectionalRouting(visits[0].Station, null, visits[1].Station);
          break;
        case 3:
          this.RoutingResult = Ctx.Deps.GameBoard.DetermineBidirectionalRouting(visits[0].Station, visits[1].Station, visits[2].Station);
          break;
        default:
          var stationsList = new List<Station>();
          var initialDir = RailroadDirection.East;
          var distanceList = new List<int>();
          for (int i = 1; i < visits.Count; i++) {
            var result = Ctx.Deps.GameBoard.DetermineBidirectionalRouting(visits[i - 1].Station, null, visits[i].Station);
            if (i == 1) {
              initialDir = result.InitialDirection;
            }

            distanceList.AddRange(result.Distances);
            stationsList.AddRange(result.Route);
          }
          this.RoutingResult = new DistanceMatrix<Station, AutoBlock>.RoutingResult(
            initialDir, false, distanceList.Sum(), stationsList, distanceList);
          break;
      }
    }
  }
}
