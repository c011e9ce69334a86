/*
 * Counts, per train type, the active non-one-off contracts at one station. Each contract ending
 * here adds one and each contract starting here subtracts one. Keep-type arrivals and reuse-type
 * departures go to stabling, while all other arrivals and departures go to border. InitFrom zeroes
 * every count before rebuilding from the given list. The station counts as stabling-balanced when
 * its commuter and IC stabling counts are both zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;

namespace Game.Contract {
  public class ContractBalances {
    private readonly Dictionary<TrainType, int> border = new Dictionary<TrainType, int>();
    private readonly Dictionary<TrainType, int> stabling = new Dictionary<TrainType, int>();
    private readonly Station station;

    public bool IsStablingBalanced { get; private set; }

    public ContractBalances(Station station) {
      this.station = station;
      Init();
    }

    public void InitFrom(List<Contract> contracts) {
      // Example: a REUSE_KEEP contract ending here adds 1 to stabling and one starting here
      // subtracts 1, leaving it balanced.
      Init();

      contracts
        .Where(c => Equals(c.Destination.Station, station) && IsActiveGenerated(c))
        .ForEach(IncreaseBy);
      contracts
        .Where(c => Equals(c.Origin.Station, station) && IsActiveGenerated(c))
        .ForEach(DecreaseBy);
    }

    public IReadOnlyDictionary<TrainType, int> Border => border;
    public IReadOnlyDictionary<TrainType, int> Stabling => stabling;

    public void Init() {
      foreach (TrainType trainType in Enum.GetValues(typeof(TrainType))) {
        border[trainType] = 0;
        stabling[trainType] = 0;
      }
      IsStablingBalanced = true;
    }

    private void IncreaseBy(Contract contract) {
      if (contract.IsKeepType) {
        this.stabling[contract.TrainType]++;
      } else {
        this.border[contract.TrainType]++;
      }
      UpdateIsStablingBalanced();
    }

    private void DecreaseBy(Contract contract) {
      if (contract.IsReuseType) {
        stabling[contract.TrainType]--;
      } else {
        this.border[contract.TrainType]--;
      }
      UpdateIsStablingBalanced();
    }

    private void UpdateIsStablingBalanced() {
      // Other train types are ignored, so their stabling counts never affect the flag.
      IsStablingBalanced = new[] { TrainType.COMMUTER, TrainType.IC }.Select(tt => stabling[tt]).All(value => value == 0);
    }

    internal static bool IsActiveGenerated(Contract contract) {
      return contract.ContractType != ContractType.OneOff && contract.IsActive;
    }
  }
}
