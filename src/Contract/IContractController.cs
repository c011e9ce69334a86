/*
 * Declares contract management. It exposes the full contract list plus active and offered views,
 * and generation switches per train kind and direction with a minimum reward and a mandatory
 * station. It also accepts, declines and rejects contracts, creates contracts from a schedule
 * Train and schedules the next Train instance. Finally it adjusts schedules after station visit or
 * reversing changes and gives contract-based routing.
 */
using System;
using System.Collections.Generic;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using UnityEngine;
using Utils;

namespace Game.Contract
{
    public interface IContractController
    {
        List<Contract> Contracts { get; }
        IEnumerable<Contract> ActiveContracts { get; }
        IEnumerable<Contract> OfferedContracts { get; }
        int maxGeneratedContracts { get; }
        bool LimitReached { get; }
        bool GenerationHalted { get; }
        bool AutoAccept { get; set; }
        bool GenerationEnabled { get; set; }
        bool RecurrentICEnabled { get; set; }
        bool RecurrentCommuterEnabled { get; set; }
        bool RecurrentUrbanEnabled { get; set; }
        bool OneTimeFreightEnabled { get; set; }
        bool OneTimeICEnabled { get; set; }
        bool DirectionThroughEnabled { get; set; }
        bool DirectionInEnabled { get; set; }
        bool DirectionOutEnabled { get; set; }
        int? MinimumReward { get; set; }
        Station MandatoryStation { get; set; }
        
        Contract NextToSchedule(TimeSpan currentTime);
        Predicate<Contract> ContractRejectionConstraint { get; set; }

        /// <summary>
        /// Returns int?, so callers have to handle the case where no number is produced.
        /// </summary>
        int? GenerateContractNumber();
        void AcceptContractConditions(Contract contract);
        void DeclineContractConditions(Contract contract);
        
        /// <summary>
        /// Takes the same terms as CreateContractFromSchedule except status and expectedAvgSpeed.
        /// Research points default to 1 primary and 0 secondary, and type defaults to Recurrent in
        /// both methods.
        /// </summary>
        Contract CreateAcceptedContractFromSchedule(Train.Train schedule,
            TrainType trainType,
            ReuseMode reuseMode,
            int contractNumber,
            bool stopsAtEveryStation,
            TimeSpan period,
            int mandatoryCount,
            int? maxCount,
            int paymentPerTrain,
            int delayPenalization,
            int wrongPlatformPenalization,
            int primaryResearchPoints = 1,
            int secondaryResearchPoints = 0,
            ContractType type = ContractType.Recurrent);

        /// <summary>
        /// Nested enum with the outcomes Ok, ContractNumberConflict and SameStation.
        /// </summary>
        public enum CustomContractResult
        {
            Ok,
            ContractNumberConflict,
            SameStation
        }

        /// <summary>
        /// maxCount and expectedAvgSpeed are nullable and may be absent. Every other numeric term,
        /// including both research point counts, must be passed explicitly here.
        /// </summary>
        Contract CreateContractFromSchedule(
            ContractStatus status,
            Train.Train schedule,
            TrainType trainType,
            ReuseMode reuseMode,
            int contractNumber,
            bool stopsAtEveryStation,
            TimeSpan period,
            int mandatoryCount,
            int? maxCount,
            int paymentPerTrain,
            int delayPenalization,
            int wrongPlatformPenalization,
            int primaryResearchPoints,
            int secondaryResearchPoints,
            int? expectedAvgSpeed,
            ContractType type = ContractType.Recurrent);

        ContractedStationVisit CustomStationVisit(
            Station station,
            TrainType trainType,
            bool destination);

        Train.Train ScheduleNextInstance(Contract contract);

        /// <summary>
        /// Takes a StationVisit and two TimeSpans, fromAdjustment and toAdjustment, that bound the
        /// change made to adjustedTrain.
        /// </summary>
        void ApplyStationVisitAdjustment(
            StationVisit adjustBy,
            Train.Train adjustedTrain,
            TimeSpan fromAdjustment,
            TimeSpan toAdjustment);

        void ApplyVehiclesReversingAdjustment(Train.Train adjustedTrain);
        void Reject(Contract contract);
        /// <summary>
        /// These overloads take a Contract and return the same RoutingResult type as the
        /// station-based routing methods on IGameBoard.
        /// </summary>
        Topology.DistanceMatrix<Station, AutoBlock>.RoutingResult DetermineNoShuntingRouting(Contract randomContract);
        Topology.DistanceMatrix<Station, AutoBlock>.RoutingResult DetermineBidirectionalRouting(Contract contract);
        void Clear();
        void AcceptContract(Contract contract);
        void RecalculateDistancesAndRewards();
    }
}
