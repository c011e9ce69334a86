/*
 * Builds randomized train contracts (freight, intercity, commuter and urban) and gives each one a
 * routing result and a payment. RandomContract draws a distance cap and asks RandomByType for a
 * contract within it. RandomByType draws a contract category on a roulette wheel whose weights
 * depend on research, then calls the matching builder. Each builder picks stations through the
 * RandomStation overloads, which weight stations per train type, then takes a contract number and
 * routing from the controller and prices the contract from the routed distance. Nested
 * GenerateWithRetries calls repeat any step that yields null. The instance state shared between
 * calls is the growing maxKnownDistance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Utils;

namespace Game.Contract
{
    /// <summary>
    /// Stateful generator. Each call may draw contract numbers from the controller and may raise
    /// maxKnownDistance, so repeated calls do not behave the same way.
    /// </summary>
    public class ContractGenerator
    {
        /// <summary>
        /// Supplies contract numbers, routing results and the enabled through/in/out direction
        /// flags that the builders read.
        /// </summary>
        private readonly IContractController contractController;
        /// <summary>
        /// A factor of 1.0 leaves the freight and intercity payment formulas unscaled. The commuter
        /// formula does not use it.
        /// </summary>
        private const float DistancePaymentMultiplier = 1.0f;

        public ContractGenerator(IContractController contractController)
        {
            this.contractController = contractController;
        }

        /// <summary>
        /// The largest routed distance seen so far. It starts at 20 and only ever grows, because it
        /// is updated with Math.Max. A larger value widens the range of distance caps drawn in
        /// RandomContract.
        /// </summary>
        private int maxKnownDistance = 20;

        public Contract RandomContract()
        {
            // Random.Next excludes its upper bound. With the initial 20 this is Next(6, 40), so
            // the cap is 6 to 39. After a 90-long route has been seen it becomes Next(30, 180).
            int maxDistance = RandomUtils.Random.Next(maxKnownDistance/3, maxKnownDistance * 2);
            var randomContract = GenerateWithRetries(() => {
                Contract contract = RandomByType();
                if (contract == null)
                {
                    return null;
                }

                // The maximum is updated before the cap check, so a contract rejected for being
                // too long still widens the caps drawn by later calls.
                maxKnownDistance = Math.Max(maxKnownDistance, contract.RoutingResult.Distance);
                // Returning null makes GenerateWithRetries try again. Each of its ten attempts
                // runs a full RandomByType call, which has its own ten attempts.
                if (contract.RoutingResult.Distance > maxDistance)
                {
                    return null;
                }

                return contract;
            });
            // The result is null when every attempt failed, and null is passed on to the caller
            // unchanged.
            if (randomContract != null)
            {
                UnityEngine.Debug.Log(String.Format(
                    "Random contract with distance of {0} for maxDistance {1}",
                    randomContract.RoutingResult.Distance, maxDistance));
            }

            return randomContract;
        }

        private Contract RandomByType()
        {
            // Three research flags decide which contract categories may be drawn below.
            bool fr = Game.Context.Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsFr);
            bool ic = Game.Context.Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsIc);
            bool urb = Game.Context.Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.UrbanContracts);
            
            // Each index matches a case of the switch below. Without any research only intercity
            // recurrent (2) and commuter (4) are possible, so commuter is drawn 4 times in 6.
            double[] weights = {
                0, // freight one time
                0, // ic one time
                2, // ic recurrent
                0, // regional
                0, // urban
                4, // commuter
            };

            // Once all three research flags are set the weights are 2,1,1,0,1,3 with a total of 8.
            // Freight is then drawn 2/8 of the time and commuter 3/8.
            if (fr)
            {
                weights[0] = 2;
            }

            if (ic)
            {
                weights[1] = 1;
                weights[2] = 1;
            }

            // Urban research also lowers the commuter weight from 4 to 3, giving urban part of its
            // share.
            if (urb)
            {
                weights[4] = 1;
                weights[5] = 3;
            }
            
            // The category is drawn once, outside the retry loop, so all ten attempts below build
            // the same category.
            int type = RandomUtils.RouletteWheel(weights);

            return GenerateWithRetries(() =>
            {
                Contract contract;
                switch (type)
                {
                    case 0:
                        contract = RandomFreightContract();
                        break;
                    case 1:
                        contract = RandomICContract(recurrent: false);
                        break;
                    case 2:
                        contract = RandomICContract(recurrent: true);
                        break;
                    case 3:
                        contract = RandomRegContract();
                        break;
                    case 4:
                        contract = RandomUrbanContract();
                        break;
                    default:
                        contract = RandomCommuterContract();
                        break;
                }

                // suppress contracts that might require activating a new station
                if (contract == null)
                {
                    return null;
                }

                // A contract is kept when at least one of origin, destination or mandatory stop is
                // an active station. Otherwise null forces another attempt.
                if (contract.Origin.Station.Active)
                {
                    return contract;
                }

                if (contract.Destination.Station.Active)
                {
                    return contract;
                }

                if (contract.MandatoryStop != null && contract.MandatoryStop.Station.Active)
                {
                    return contract;
                }

                return null;
            });
        }

        /// <summary>
        /// The members are cast from roulette-wheel indices, so their order must match the order of
        /// each weight array: 0 through, 1 in, 2 out, 3 station to station.
        /// </summary>
        private enum TrainRouting
        {
            BORDER2BORDER,
            BORDER2STATION,
            STATION2BORDER,
            STATION2STATION
        }
        
        private Contract RandomFreightContract()
        {
            // With two weights the wheel returns index 0 or 1, so freight is drawn as
            // BORDER2BORDER 70% of the time and BORDER2STATION 30% of the time.
            var routingWeights = new[] {0.70, 0.30};
            TrainRouting routing = (TrainRouting) RandomUtils.RouletteWheel(routingWeights);

            ReuseMode reuseModeEnd;
            switch (routing)
            {
                case TrainRouting.BORDER2BORDER:
                    reuseModeEnd = ReuseMode.ARRIVE_EXIT;
                    break;
                case TrainRouting.BORDER2STATION:
                    reuseModeEnd = ReuseMode.ARRIVE_DISAPPEAR;
                    break;
                default:
                    throw new NotImplementedException("Unknown routing: " + routing);
            }

            // Both routings drawn here start at a border station.
            var originStation = RandomStation(routing == TrainRouting.BORDER2BORDER || routing == TrainRouting.BORDER2STATION, TrainType.FREIGHT);
            // For the two routings drawn here randomOriginStop is false, so the origin is passed
            // non-stop. randomDestinationStop is true only for BORDER2STATION.
            bool 
                randomOriginStop = routing == TrainRouting.STATION2BORDER || routing == TrainRouting.STATION2STATION,
                randomDestinationStop = routing == TrainRouting.BORDER2STATION || routing == TrainRouting.STATION2STATION;

            if (originStation == null)
            {
                return null;
            }
            
            var origin = new ContractedStationVisit(
                station: originStation,
                nonStop: !randomOriginStop,
                isTerminus: false);

            // The destination is a border station for BORDER2BORDER and a non-border station for
            // BORDER2STATION.
            var destinationStation = RandomStation(routing == TrainRouting.BORDER2BORDER || routing == TrainRouting.STATION2BORDER, TrainType.FREIGHT);
            if (destinationStation == null)
            {
                return null;
            }
            ContractedStationVisit destination;
            // A border destination is passed non-stop. An inner destination becomes a terminus
            // with a stop of 15 to 44 minutes.
            if (!randomDestinationStop)
            {
                destination = new ContractedStationVisit(
                    station: destinationStation,
                    nonStop: true,
                    isTerminus: false);
            }
            else
            {
                destination = new ContractedStationVisit(
                    station: destinationStation,
                    duration: RandomFreightStopDuration(),
                    isTerminus: true);
            }

            // some freights will have mandatory stop
            ContractedStationVisit mandatoryStop = null;
            // A mandatory stop is forced when the train runs border to border or when origin
            // equals destination. Otherwise it is added half the time.
            if (RandomUtils.Random.NextDouble() < .5 || 
                origin.Station.Equals(destination.Station) ||
                routing == TrainRouting.BORDER2BORDER)
            {
                // Makes up to ten draws of a non-border freight station that differs from both
                // ends of the route.
                mandatoryStop = GenerateWithRetries(() =>
                {
                    Station station = RandomStation(false, TrainType.FREIGHT);
                    if (station == null || station.Equals(origin.Station) || station.Equals(destination.Station))
                    {
                        return null;
                    }
                    return new ContractedStationVisit(
                        station: station,
                        duration: RandomFreightStopDuration(),
                        isTerminus: false);
                });
                // If the endpoints coincide the stop is required, so the contract is abandoned
                // without one. If the endpoints differ, failing to find a stop just leaves it
                // null.
                if (mandatoryStop == null && origin.Station.Equals(destination.Station)) {
                    return null;
                }
            }


            // Gives a value from 5 to 19, which is passed as the expected average speed.
            int pathLength = RandomUtils.Random.Next(5, 20);
            // The controller can refuse to give a number. The contract is then dropped and the
            // caller retries.
            int? contractNumber = contractController.GenerateContractNumber();
            if (contractNumber == null)
            {
                return null;
            }

            var contract = new Contract(
                uuid: null,
                contractType: ContractType.OneOff,
                trainType: TrainType.FREIGHT,
                reuseMode: reuseModeEnd,
                contractNumber: contractNumber.Value,
                origin,
                destination: destination,
                mandatoryStop: mandatoryStop,
                stopsAtEveryStation: false,
                expectedAverageSpeed: pathLength
            );
            // Routing has to be set first because the payment below reads its Distance.
            contract.RoutingResult = contractController.DetermineNoShuntingRouting(contract);
            // The first argument is 1000 per unit of distance. A distance of 12 gives 12000, with
            // 1000 as the second GaussianRounded argument.
            contract.PaymentPerTrainMaximum = 
                RandomUtils.GaussianRounded((int) (1000 * contract.RoutingResult.Distance * DistancePaymentMultiplier), 1000);
            
            // No penalties for these types of contracts
            contract.DelayPenalization = 0;
            contract.WrongPlatformPenalization = 0;
            
            // Freight pays no primary research award and a secondary award of 1.
            contract.PrimaryResearchAward = 0;
            contract.SecondaryResearchAward = 1;
            return contract;
        }

        private TimeSpan RandomFreightStopDuration()
        {
            // Gives 15 to 44 minutes, because Next excludes its upper bound.
            return TimeSpan.FromMinutes(RandomUtils.Random.Next(15, 45));
        }

        /// <summary>
        /// Until CoachYard is researched the result is always BORDER2BORDER and the weights are
        /// ignored. After that the weights of disabled directions are zeroed in the caller's array
        /// and the wheel chooses. A WheelFailedException thrown here is not caught in this method;
        /// it reaches the GenerateWithRetries in RandomByType.
        /// </summary>
        private TrainRouting GenerateTrainRouting(double[] weights)
        {
            
            if (!Game.Context.Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.CoachYard)) {
                return TrainRouting.BORDER2BORDER;
            }
            
            if (!contractController.DirectionThroughEnabled)
            {
                weights[0] = 0;
            }

            if (!contractController.DirectionInEnabled)
            {
                weights[1] = 0;
            }

            if (!contractController.DirectionOutEnabled)
            {
                weights[2] = 0;
            }
            
            return (TrainRouting) RandomUtils.RouletteWheel(weights);
        }

        private Contract RandomICContract(bool recurrent)
        {
            // source and destination relative to border
            var routingWeights = new[] {0.6, 0.2, 0, 0};
            // STATION2BORDER stays at weight 0 unless a coach yard qualifies: one with a stabling
            // balance for recurrent contracts, or a stored IC train for one-off ones. With
            // 0.6,0.2,3,0 it is drawn 3/3.8, about 79% of the time.
            if (recurrent ? StationsWithIncomeImbalance(TrainType.IC).Any() : StationsWithFreeTrain(TrainType.IC).Any())
            {
                routingWeights[2] = 3;
            }

            // The routing is drawn once. Every retry below keeps it and only redraws the stations.
            TrainRouting routing = GenerateTrainRouting(routingWeights);

            ContractedStationVisit mandatoryStop = null;
            // Recurrent intercity contracts earn primary research and one-off ones earn secondary
            // research. Some routings raise paymentMultiplier and the secondary reward.
            int 
                primaryResearchReward = recurrent ? 1 : 0,
                secondaryResearchReward = recurrent ? 0 : 1,
                paymentMultiplier = 1;

            return GenerateWithRetries(() =>
            {
                Contract contract;
                ReuseMode reuseModeEnd;
                ContractedStationVisit origin, destination;
                switch (routing)
                {
                    case TrainRouting.BORDER2BORDER:
                        reuseModeEnd = ReuseMode.ARRIVE_EXIT;

                        // Both ends are IC-weighted border stations. A missing station or
                        // identical ends return null so another attempt is made.
                        var originStation = RandomStation(true, TrainType.IC);
                        var destinationStation = RandomStation(true, TrainType.IC);
                        if (originStation == null)
                        {
                            return null;
                        }

                        if (originStation.Equals(destinationStation))
                        {
                            return null;
                        }
                        if (destinationStation == null)
                        {
                            return null;
                        }

                        origin = new ContractedStationVisit(
                            station: originStation,
                            nonStop: true,
                            isTerminus: false);
                        destination = new ContractedStationVisit(
                            station: destinationStation,
                            nonStop: true,
                            isTerminus: false);

                        // some routes might go through mandatory stop
                        List<Station> candidates = 
                            RandomUtils.RouletteWheel(new[] {.9, .1}) == 0
                                ? new List<Station>(Game.Context.Ctx.Deps.StationRepository.GetStations())
                                : Game.Context.Ctx.Deps.GameBoard.DetermineNoShuntingRouting(originStation, null, destinationStation).Route;
                        // This only logs the first station without an IC weight. The filter below
                        // already excludes such stations from the candidates.
                        if (Game.Context.Ctx.Deps.StationRepository.GetStations().Any(station => 
                                !station.Weights.ContainsKey(TrainType.IC))) {
                            Station stationWithoutWeight = Game.Context.Ctx.Deps.StationRepository.GetStations().First(station => 
                                !station.Weights.ContainsKey(TrainType.IC));
                            UnityEngine.Debug.Log("Station without ic weigth" + stationWithoutWeight.Name);
                        }

                        // 15% of the time inactive stations may also serve as the mandatory stop.
                        var includingInactive = RandomUtils.Random.NextDouble() < 0.15;
                        // The candidates are every station (90%) or only the stations on the
                        // no-shunting route between the ends (10%). Both ends, border stations and
                        // stations without an IC weight are then removed.
                        var mandatoryStopCandidates = candidates.Where(station =>
                            !station.Equals(originStation)
                            && !station.Equals(destinationStation)
                            && (includingInactive || station.Active)
                            && !station.BorderStation
                            && station.Weights.ContainsKey(TrainType.IC));
                        // The choice is not random: it is the candidate with the highest positive
                        // IC weight. OrderByDescending is stable, so ties go to the candidate that
                        // comes first.
                        Station firstByStationWeight = mandatoryStopCandidates
                            .OrderByDescending(station => station.Weights[TrainType.IC])
                            .FirstOrDefault(station => station.Weights[TrainType.IC] > 0);
                        // If no candidate has a positive weight, the contract has no mandatory
                        // stop.
                        if (firstByStationWeight != null)
                            mandatoryStop = new ContractedStationVisit(firstByStationWeight, nonStop: false,
                                isTerminus: false);

                        break;
                    case TrainRouting.BORDER2STATION:
                        // The train enters from a border, ends at an inner terminus and is kept
                        // there. Payment is doubled for this routing.
                        reuseModeEnd = ReuseMode.ARRIVE_KEEP;
                        var originBorder = RandomStation(true, TrainType.IC);
                        if (originBorder == null)
                        {
                            return null;
                        }
                        origin = new ContractedStationVisit(
                            station: originBorder,
                            nonStop: false,
                            isTerminus: false);
                        var destinationStation2 = RandomStation(false, TrainType.IC);
                        if (destinationStation2 == null)
                        {
                            return null;
                        }
                        destination = new ContractedStationVisit(
                            station: destinationStation2,
                            nonStop: false,
                            isTerminus: true);
                        paymentMultiplier = 2;
                        break;
                    case TrainRouting.STATION2BORDER:
                        // The origin must be a coach-yard station from the same income-imbalance
                        // or free-train test that enabled this routing, and the exit must be an
                        // active border station. This routing doubles payment and adds one
                        // secondary research point.
                        reuseModeEnd = ReuseMode.REUSE_EXIT;
                        var originStation2 = recurrent ? RandomStationWithIncomeImbalance(TrainType.IC) : RandomStationWithFreeTrain(TrainType.IC);
                        if (originStation2 == null)
                        {
                            return null;
                        }
                        origin = new ContractedStationVisit(
                            station: originStation2,
                            nonStop: false,
                            isTerminus: false);
                        
                        var destinationStation3 = RandomStation(TrainType.IC, station => station.BorderStation && station.Active);
                        if (destinationStation3 == null)
                        {
                            return null;
                        }
                        destination = new ContractedStationVisit(
                            station: destinationStation3,
                            nonStop: false,
                            isTerminus: false);
                        paymentMultiplier = 2;
                        secondaryResearchReward += 1;
                        break;
                    default:
                        throw new NotImplementedException("Commuter contract for routing " + routing);
                }

                // A number is requested only after station selection has succeeded.
                int? contractNumber = contractController.GenerateContractNumber();
                if (!contractNumber.HasValue)
                {
                    return null;
                }

                if (recurrent)
                {
                    // The speed is drawn between the second entry of Connection.Speeds and 70% of
                    // its last entry, with the upper bound excluded.
                    var maxSpeed = RandomUtils.Random.Next(Connection.Speeds[1], (int) (Connection.Speeds[(Connection.Speeds.Count - 1)] * .7f));
            
                    contract = new Contract(
                        uuid: null,
                        contractType: ContractType.Recurrent,
                        trainType: TrainType.IC,
                        reuseMode: reuseModeEnd,
                        contractNumber: contractNumber.Value,
                        origin,
                        destination: destination,
                        mandatoryStop: mandatoryStop,
                        stopsAtEveryStation: false,
                        period: Game.Context.Ctx.Deps.GameControllers.TimeController.CyclePeriod,
                        mandatoryCount: 5,
                        maxCount: null,
                        expectedAverageSpeed: maxSpeed
                    );
                    contract.RoutingResult = contractController.DetermineNoShuntingRouting(contract);
                    // Payment is 1300 per distance unit at speed 120, scaled linearly by speed.
                    // For speed 120, distance 10 and multiplier 2 the first argument is 26000.
                    contract.PaymentPerTrainMaximum =
                        RandomUtils.GaussianRounded(
                            (int) (1300 * (maxSpeed / 120f) * contract.RoutingResult.Distance * DistancePaymentMultiplier * paymentMultiplier), 1000);
                }
                else
                {
                    // The speed is capped at 70% of the researched track speed. Research of 160
                    // gives 112 and then Next(30, 112), so 30 to 111.
                    int maxSpeed = (int) (Game.Context.Ctx.Deps.ResearchController.ResearchedValue(
                                              ResearchController.Research.TrackSpeed) * .7f);
                    // At 30 or below the speed is fixed at 30. This keeps Next's lower bound from
                    // exceeding its upper bound; research of 40 gives 28, which becomes 30.
                    if (maxSpeed <= 30)
                    {
                        maxSpeed = 30;
                    }
                    else
                    {
                        maxSpeed = RandomUtils.Random.Next(30, maxSpeed);
                    }
                    
                    contract = new Contract(
                        uuid: null,
                        contractType: ContractType.OneOff,
                        trainType: TrainType.IC,
                        reuseMode: reuseModeEnd,
                        contractNumber: contractNumber.Value,
                        origin,
                        destination: destination,
                        mandatoryStop: mandatoryStop,
                        stopsAtEveryStation: false,
                        maxSpeed
                    );

                    contract.RoutingResult = contractController.DetermineNoShuntingRouting(contract);
                    // Payment is 2000 per distance unit at speed 100. For speed 100, distance 10
                    // and multiplier 1 the first argument is 20000.
                    contract.PaymentPerTrainMaximum = RandomUtils.GaussianRounded(
                        (int) (2000 * (maxSpeed / 100f) * contract.RoutingResult.Distance * DistancePaymentMultiplier * paymentMultiplier), 1000);
                    
                    contract.SecondaryResearchAward += maxSpeed < 100 ? 1 : RandomUtils.Random.Next(1, 3);
                }
                // The awards and penalty amounts are the same for recurrent and one-off contracts.
                // Delay is centred on 1000 and wrong platform on 500.
                contract.PrimaryResearchAward = primaryResearchReward;
                contract.SecondaryResearchAward = secondaryResearchReward;
                contract.DelayPenalization = RandomUtils.GaussianRounded(1000, 100);
                contract.WrongPlatformPenalization = RandomUtils.GaussianRounded(500, 100);
                return contract;
            });
        }

        /// <summary>
        /// Always yields null. RandomByType keeps the regional weight at zero.
        /// </summary>
        private Contract RandomRegContract()
        {
            return null;
        }


        
        /// <summary>
        /// Commuter routings are weighted 0.3 through, 0.2 in and 0.5 out. The fourth weight is
        /// zero, so station to station is never drawn.
        /// </summary>
        private Contract RandomCommuterContract()
        {
            // source relative to border
            var routingWeights = new[] {0.3, 0.2, 0.5, 0};

            TrainRouting routing = GenerateTrainRouting(routingWeights);
            
            ContractedStationVisit mandatoryStop = null;
            // Commuter contracts always carry primary research. STATION2BORDER adds a secondary
            // point.
            int 
                primaryResearchReward = 1,
                secondaryResearchReward = 0,
                paymentMultiplier = 1;

            return GenerateWithRetries(() =>
            {
                Contract contract;
                ReuseMode reuseModeEnd;
                ContractedStationVisit origin, destination;
                switch (routing)
                {
                    
                    case TrainRouting.BORDER2BORDER:
                        reuseModeEnd = ReuseMode.ARRIVE_EXIT;
                        // The commuter train enters at a border station and also stops there.
                        var originBorder = RandomStation(true, TrainType.COMMUTER);
                        if (originBorder == null)
                        {
                            return null;
                        }
                        origin = new ContractedStationVisit(
                            station: originBorder,
                            nonStop: false,
                            isTerminus: false);

                        // A border-to-border commuter train returns to its own border 70% of the
                        // time.
                        if (RandomUtils.Random.NextDouble() < .7)
                        {
                            destination = new ContractedStationVisit(
                                station: origin.Station,
                                nonStop: false,
                                isTerminus: false);
                        }
                        else
                        {
                            // The second border is drawn independently, so it may still be the
                            // origin.
                            var destinationBorder = RandomStation(true, TrainType.COMMUTER);
                            if (destinationBorder == null)
                            {
                                return null;
                            }
                            destination = new ContractedStationVisit(
                                station: destinationBorder,
                                nonStop: false,
                                isTerminus: false);
                        }

                        // A non-border mandatory stop makes the train pass through the network
                        // even when it returns to its own border.
                        var mandatoryStopWithinNetwork = RandomStation(false, TrainType.COMMUTER);
                        if (mandatoryStopWithinNetwork == null)
                        {
                            return null;
                        }
                        
                        mandatoryStop = new ContractedStationVisit(
                            station: mandatoryStopWithinNetwork,
                            nonStop: false,
                            isTerminus: false);
                        
                        break;
                    case TrainRouting.BORDER2STATION:
                        // The train ends at an inner terminus and is kept there. Payment is
                        // doubled.
                        reuseModeEnd = ReuseMode.ARRIVE_KEEP;
                        var originCommuterStation = RandomStation(true, TrainType.COMMUTER);
                        if (originCommuterStation == null)
                        {
                            return null;
                        }
                        origin = new ContractedStationVisit(
                            station: originCommuterStation,
                            nonStop: false,
                            isTerminus: false);
                        
                        var destinationCommuterStation = RandomStation(false, TrainType.COMMUTER);
                        if (destinationCommuterStation == null)
                        {
                            return null;
                        }
                        destination = new ContractedStationVisit(
                            station: destinationCommuterStation,
                            nonStop: false,
                            isTerminus: true);
                        paymentMultiplier = 2;
                        break;
                    case TrainRouting.STATION2BORDER:
                        reuseModeEnd = ReuseMode.REUSE_EXIT;
                        // Unlike one-off intercity contracts, only coach yards with a positive
                        // stabling balance qualify as the origin.
                        var originStation = RandomStationWithIncomeImbalance(TrainType.COMMUTER);
                        if (originStation == null)
                        {
                            return null;
                        }
                        origin = new ContractedStationVisit(
                            station: originStation,
                            nonStop: false,
                            isTerminus: false);
                        
                        var destinationStation = RandomStation(TrainType.COMMUTER, station => station.BorderStation && station.Active);
                        if (destinationStation == null)
                        {
                            return null;
                        }
                        destination = new ContractedStationVisit(
                            station: destinationStation,
                            nonStop: false,
                            isTerminus: false);
                        secondaryResearchReward += 1;
                        paymentMultiplier = 2;
                        break;
                    default:
                        throw new NotImplementedException("Commuter contract for routing " + routing);
                }

                // The speed is 50% to 70% of the commuter maximum. A maximum of 100 gives Next(50,
                // 70), so 50 to 69.
                var trainTypeMaxSpeed = TrainTypeConfig.MaxSpeed(TrainType.COMMUTER);
                var maxSpeed = RandomUtils.Random.Next((int) (.5f * trainTypeMaxSpeed), (int) (.7f * trainTypeMaxSpeed));

                int? contractNumber = contractController.GenerateContractNumber();
                if (!contractNumber.HasValue)
                {
                    return null;
                }
                contract = new Contract(
                    uuid: null,
                    contractType: ContractType.Recurrent,
                    trainType: TrainType.COMMUTER,
                    reuseMode: reuseModeEnd,
                    contractNumber: contractNumber.Value,
                    origin,
                    destination: destination,
                    mandatoryStop: mandatoryStop,
                    stopsAtEveryStation: true,
                    period: Game.Context.Ctx.Deps.GameControllers.TimeController.CyclePeriod,
                    mandatoryCount: 5,
                    maxCount: null,
                    expectedAverageSpeed: maxSpeed
                );

                // Commuter contracts stop at every station and use bidirectional routing, not
                // no-shunting routing.
                contract.RoutingResult = contractController.DetermineBidirectionalRouting(contract);
                
                // Payment is 300 per distance unit times the routing multiplier, without
                // DistancePaymentMultiplier. Distance 20 with multiplier 2 gives 12000.
                contract.PaymentPerTrainMaximum = 
                    RandomUtils.GaussianRounded(300 * contract.RoutingResult.Distance * paymentMultiplier, 1000);

                contract.DelayPenalization = RandomUtils.GaussianRounded(500, 100);
                contract.WrongPlatformPenalization = RandomUtils.GaussianRounded(500, 100);
                contract.PrimaryResearchAward = primaryResearchReward;
                contract.SecondaryResearchAward = secondaryResearchReward;
                
                return contract;
            });
        }

        /// <summary>
        /// An urban contract is a loop that starts and ends at the same station with a coach yard.
        /// It is reused and kept there, and pays per station.
        /// </summary>
        private Contract RandomUrbanContract()
        {
            ContractedStationVisit origin, destination;
            ReuseMode reuseModeEnd = ReuseMode.REUSE_KEEP;
            int 
                primaryResearchReward = 1,
                secondaryResearchReward = 1;

            return GenerateWithRetries(() =>
            {
                Contract contract;
                // includingNeighbours is false, so only active stations with a coach yard qualify.
                // Urban draws are unweighted.
                var station = RandomStation(TrainType.URBAN, 
                    candidate => candidate.CoachYard != null, 
                    includingNeighbours: false);
                if (station == null)
                {
                    return null;
                }
                origin = new ContractedStationVisit(
                    station: station,
                    nonStop: false,
                    isTerminus: false);
                destination = new ContractedStationVisit(
                    station: station,
                    nonStop: false,
                    isTerminus: true);

                var trainTypeMaxSpeed = TrainTypeConfig.MaxSpeed(TrainType.URBAN);
                var maxSpeed = RandomUtils.Random.Next((int) (.5f * trainTypeMaxSpeed), (int) (.7f * trainTypeMaxSpeed));
                
                int? contractNumber = contractController.GenerateContractNumber();
                if (!contractNumber.HasValue)
                {
                    return null;
                }

                contract = new Contract(
                    uuid: null,
                    contractType: ContractType.Recurrent,
                    trainType: TrainType.URBAN,
                    reuseMode: reuseModeEnd,
                    contractNumber: contractNumber.Value,
                    origin,
                    destination: destination,
                    mandatoryStop: null,
                    stopsAtEveryStation: true,
                    period: Game.Context.Ctx.Deps.GameControllers.TimeController.CyclePeriod,
                    mandatoryCount: 5,
                    maxCount: null,
                    expectedAverageSpeed: maxSpeed
                );
                contract.RoutingResult = contractController.DetermineBidirectionalRouting(contract);
                // Urban contracts set a per-station payment instead of a per-train payment.
                contract.PaymentPerStationMaximum = RandomUtils.GaussianRounded(600, 250);

                contract.DelayPenalization = RandomUtils.GaussianRounded(500, 100);
                contract.WrongPlatformPenalization = RandomUtils.GaussianRounded(500, 100);
                contract.PrimaryResearchAward = primaryResearchReward;
                contract.SecondaryResearchAward = secondaryResearchReward;
                
                return contract;
            });
        }
        
        /// <summary>
        /// Calls the generator up to ten times and returns the first non-null result, or default(T)
        /// if none succeeds. A WheelFailedException counts as a failed attempt, while any other
        /// exception propagates. Because these calls are nested, one RandomContract call can reach
        /// up to 10×10×10 builder attempts.
        /// </summary>
        private static T GenerateWithRetries<T>(Func<T> resultGenerator)
        {
            for (int i = 0; i < 10; i++)
            {
                T result;
                try
                {
                    result = resultGenerator.Invoke();
                }
                catch (RandomUtils.WheelFailedException)
                {
                    continue;
                }
                if (result != null)
                {
                    return result;
                }
            }

            return default(T);
        }
        /// <summary>
        /// Restricts the draw to border or non-border stations according to the flag.
        /// </summary>
        private Station RandomStation(bool borderStation, TrainType trainType) {
            return RandomStation(trainType, station => station.BorderStation == borderStation);
        }
        
        private Station RandomStationWithFreeTrain(TrainType trainType)
        {
            // The set turns the predicate into a membership test. An empty set returns null
            // without using the wheel.
            var stationsWithFreeTrain = new HashSet<Station>(StationsWithFreeTrain(trainType));
            if (stationsWithFreeTrain.Count <= 0)
            {
                return null;
            }

            return RandomStation(trainType, station => stationsWithFreeTrain.Contains(station));
        }

        private static IEnumerable<Station> StationsWithFreeTrain(TrainType trainType)
        {
            // Qualifying stations are those whose coach yard holds at least one stored train of
            // the given type.
            return Game.Context.Ctx.Deps.NodeRepository.GetCoachYards().Where(coachYard =>
                coachYard.StoredTrainsCount[trainType] > 0).Select(coachYard => coachYard.Station);
        }

        private Station RandomStationWithIncomeImbalance(TrainType trainType)
        {
            var candidateStations = new HashSet<Station>(StationsWithIncomeImbalance(trainType));
            if (candidateStations.Count <= 0)
            {
                return null;
            }

            return RandomStation(trainType, station => candidateStations.Contains(station));
        }

        private static IEnumerable<Station> StationsWithIncomeImbalance(TrainType trainType)
        {
            // Qualifying stations are those whose coach yard station has a positive stabling
            // balance for the given type.
            return Game.Context.Ctx.Deps.NodeRepository.GetCoachYards().Where(coachYard =>
                coachYard.Station.ContractBalances.Stabling[trainType] > 0).Select(coachYard => coachYard.Station);
        }

        /// <summary>
        /// Filters stations by the predicate and by activity. When includingNeighbours is not
        /// given, there is a 13% chance that inactive stations with an active neighbour in the
        /// topology also qualify. The survivors are then drawn on a wheel weighted per train type,
        /// or uniformly for URBAN.
        /// </summary>
        private Station RandomStation(TrainType trainType, Predicate<Station> predicate, bool? includingNeighbours = null)
        {
            if (includingNeighbours == null)
            {
                includingNeighbours = RandomUtils.Random.NextDouble() < .13;
            }
            List<Station> candidates = Game.Context.Ctx.Deps.StationRepository.GetStations().
                Where(s => predicate(s)).
                Where(s => s.Active || (includingNeighbours.Value && Game.Context.Ctx.Deps.GameBoard.StationsTopology.HasNodes()
                    && Game.Context.Ctx.Deps.GameBoard.StationsTopology.Neighbours(s).Any(s1 => s1.Active))).
                ToList();
            if (candidates.Count == 0)
            {
                return null;
            }
            if (trainType != TrainType.URBAN)
            {
                // Dropping stations without a weight for this type keeps the Weights lookup below
                // from failing on a missing key.
                candidates = candidates.Where(s => s.Weights.ContainsKey(trainType)).ToList();
            }
            double[] weights = trainType == TrainType.URBAN
                ? Enumerable.Repeat(1.0, candidates.Count).ToArray() 
                : candidates.Select(s => (double) s.Weights[trainType]).ToArray();
            // The list can become empty only after the weight filter, because the check above
            // already handled an empty predicate result.
            if (weights.Length == 0)
            {
                return null;
            }
            // A wheel failure is returned as null, so callers treat it like having no candidate.
            try
            {
                return candidates[RandomUtils.RouletteWheel(weights)];
            }
            catch (RandomUtils.WheelFailedException)
            {
                return null;
            }
        }
    }
}
