/*
 * Static set of train factories for the game's maps. Setup caches named stations from a station
 * dictionary, and each factory chains TrainBuilder calls (stops, passes, transits, origin and
 * destination names, locomotive and car counts) into a Train for the given reporting number and
 * start time. Setup must run first because every factory reads the static station fields; a
 * station the current map lacks stays null and is handed to the builder as null. Transit times are
 * shared constants, so each direction of a pair uses the same durations.
 */
using System;
using System.Collections.Generic;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using Random = System.Random;

namespace Game.Level
{
    public static class TrainLibray
    {
        /// <summary>
        /// Shared transit times, each used for both directions of its pair, e.g.
        /// west2CentralDuration (3 minutes) in both WestToCentral and CentralToWest.
        /// </summary>
        private static readonly TimeSpan west2CentralDuration = new TimeSpan(0, 3, 0);
        private static readonly TimeSpan central2EastDuration = new TimeSpan(0, 4, 0);

        /// <summary>
        /// greatDamToIronFalls (6 minutes) is also the only transit in IndustrialToIronFalls;
        /// dejvice2BubnyDuration also starts both Docks routes.
        /// </summary>
        private static readonly TimeSpan minestownToGreatDam = TimeSpan.FromMinutes(4);
        private static readonly TimeSpan greatDamToIronFalls = TimeSpan.FromMinutes(6);
        private static readonly TimeSpan coachYard2CentralDuration = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan central2IronFallsDuration = TimeSpan.FromMinutes(4);
        private static readonly TimeSpan dejvice2BubnyDuration = TimeSpan.FromMinutes(3);
        private static readonly TimeSpan portToBubnyDuration = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Filled by Setup; being static, each Setup call replaces the previous map's stations for
        /// all later factory calls.
        /// </summary>
        private static Station eastEnd;
        private static Station central;
        private static Station westEnd;
        private static Station minestown;
        private static Station greatDam;
        private static Station ironFalls;
        private static Station coachYard;
        private static Station industrial;
        private static Station dejvice;
        private static Station bubny;
        private static Station port;

        /// <summary>
        /// Names used by Origin and Destination; they are assigned in Setup, so they are null until
        /// Setup has run.
        /// </summary>
        private static string manchester, liverpool, redmouth;

        /// <summary>
        /// Looks each station up by its display name; a missing key gives null instead of throwing,
        /// so the same Setup serves maps holding only some of these stations, such as the
        /// station-sensor tutorial's map.
        /// </summary>
        public static void Setup(IReadOnlyDictionary<string, Station> stations)
        {
            eastEnd = stations.ContainsKey("East End") ? stations["East End"] : null;
            central = stations.ContainsKey("Central") ? stations["Central"] : null;
            westEnd = stations.ContainsKey("West End") ? stations["West End"] : null;
            minestown = stations.ContainsKey("Minestown") ? stations["Minestown"] : null;
            greatDam = stations.ContainsKey("Great Dam") ? stations["Great Dam"] : null;
            ironFalls = stations.ContainsKey("Iron Falls") ? stations["Iron Falls"] : null;
            coachYard = stations.ContainsKey("Coach Yard") ? stations["Coach Yard"] : null;
            industrial = stations.ContainsKey("Industrial spur - Mines") ? stations["Industrial spur - Mines"] : null;
            dejvice = stations.ContainsKey("Dejvice") ? stations["Dejvice"] : null;
            bubny = stations.ContainsKey("Bubny") ? stations["Bubny"] : null;
            port = stations.ContainsKey("Docks") ? stations["Docks"] : null;
            manchester = "Manchester";
            redmouth = "Redmouth";
            liverpool = "Liverpool";
        }

        /// <summary>
        /// The same contains-then-index lookup as in Setup, for a single name.
        /// </summary>
        private static Station StationOrNull(IReadOnlyDictionary<string, Station> stations, string name)
        {
            return stations.ContainsKey(name) ? stations[name] : null;
        }

        /// <summary>
        /// Freight run with a fixed 23-minute transit rather than a shared constant; the reverse
        /// run, CoachYardToIndustrial, uses 18 minutes.
        /// </summary>
        public static Train.Train IndustrialToCoachYard(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(industrial, 1)
                .WithTransit(new TimeSpan(0, 23, 0))
                .WithStop(coachYard, 1)
                .HavingLocomotive()
                .HavingCargoCars(3)
                .Build();
        }

        public static Train.Train CoachYardToIndustrial(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(coachYard, 1)
                .WithTransit(new TimeSpan(0, 18, 0))
                .WithStop(industrial, 1)
                .HavingLocomotive()
                .HavingCargoCars(3)
                .Build();
        }

        /// <summary>
        /// Through train from the Manchester name to Liverpool: passes East End, stops at Central,
        /// passes West End; its two transits total 4 + 3 = 7 minutes.
        /// </summary>
        public static Train.Train EastToWest(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .Origin(manchester)
                .WithPass(eastEnd, 1)
                .WithTransit(central2EastDuration)
                .WithStop(central, 1)
                .WithTransit(west2CentralDuration)
                .WithPass(westEnd, 1)
                .Destination(liverpool)
                .HavingLocomotive()
                .HavingPassengerCars(4)
                .Build();
        }

        /// <summary>
        /// Mirror of EastToWest: the same two durations in reverse order, with 2 instead of 1 as
        /// each station's second argument.
        /// </summary>
        public static Train.Train WestToEast(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .Origin(liverpool)
                .WithPass(westEnd, 2)
                .WithTransit(west2CentralDuration)
                .WithStop(central, 2)
                .WithTransit(central2EastDuration)
                .WithPass(eastEnd, 2)
                .Destination(manchester)
                .HavingLocomotive()
                .HavingPassengerCars(4)
                .Build();
        }

        /// <summary>
        /// Shuttle limited to speed 100 with two passenger cars; EastToCentral is the reverse run.
        /// </summary>
        public static Train.Train CentralToEast(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(central, 3)
                .WithTransit(central2EastDuration)
                .WithStop(eastEnd, 2)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// The three-argument WithStop adds a 1-minute TimeSpan at East End, and the run ends at
        /// Central with WithTerminus rather than WithStop.
        /// </summary>
        public static Train.Train EastToCentral(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(eastEnd, 1, TimeSpan.FromMinutes(1))
                .WithTransit(central2EastDuration)
                .WithTerminus(central, 3)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// West-side counterpart of CentralToEast, using the 3-minute west2CentralDuration.
        /// </summary>
        public static Train.Train CentralToWest(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(central, 4)
                .WithTransit(west2CentralDuration)
                .WithStop(westEnd, 1)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Same shape as EastToCentral, with West End and west2CentralDuration.
        /// </summary>
        public static Train.Train WestToCentral(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(westEnd, 2, TimeSpan.FromMinutes(1))
                .WithTransit(west2CentralDuration)
                .WithTerminus(central, 4)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Speed limited to 80; two transits of 6 then 4 minutes (10 in all) with a stop at Great
        /// Dam between them. MinestownToIronFalls runs the same legs in reverse.
        /// </summary>
        public static Train.Train IronFallsToMinestown(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(ironFalls, 2, TimeSpan.FromMinutes(1))
                .WithTransit(greatDamToIronFalls)
                .WithStop(greatDam, 1)
                .WithTransit(minestownToGreatDam)
                .WithTerminus(minestown, 1)
                .HavingMaxSpeed(80)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        public static Train.Train MinestownToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(minestown, 1, TimeSpan.FromMinutes(1))
                .WithTransit(minestownToGreatDam)
                .WithStop(greatDam, 2)
                .WithTransit(greatDamToIronFalls)
                .WithTerminus(ironFalls, 2)
                .HavingMaxSpeed(80)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Passes Coach Yard, reaches Central after 1 minute and Iron Falls after 4 more, with
        /// Redmouth as the destination name.
        /// </summary>
        public static Train.Train CoachYardToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithPass(coachYard, 1)
                .WithTransit(coachYard2CentralDuration)
                .WithStop(central, 4)
                .WithTransit(central2IronFallsDuration)
                .WithStop(ironFalls, 1)
                .Destination(redmouth)
                .HavingLocomotive()
                .HavingPassengerCars(3)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// 4 minutes to Central, then 1 minute to Coach Yard; both end stations are passes, not
        /// stops.
        /// </summary>
        public static Train.Train EastToCoachYard(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithPass(eastEnd, 1)
                .WithTransit(central2EastDuration)
                .WithStop(central, 5)
                .WithTransit(coachYard2CentralDuration)
                .WithPass(coachYard, 1)
                .HavingLocomotive()
                .HavingPassengerCars(3)
                .Build();
        }

        /// <summary>
        /// The Central stop carries a 5-minute TimeSpan, the largest third argument in this class;
        /// the transits total 4 + 4 = 8 minutes.
        /// </summary>
        public static Train.Train EastToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(eastEnd, 1)
                .WithTransit(central2EastDuration)
                .WithStop(central, 4, TimeSpan.FromMinutes(5))
                .WithTransit(central2IronFallsDuration)
                .WithStop(ironFalls, 1)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Freight with four cargo cars toward Redmouth; its only transit is the 6-minute Great Dam
        /// to Iron Falls leg.
        /// </summary>
        public static Train.Train IndustrialToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithPass(industrial, 1)
                .WithPass(greatDam, 2)
                .WithTransit(greatDamToIronFalls)
                .WithPass(ironFalls, 1)
                .Destination(redmouth)
                .HavingLocomotive()
                .HavingCargoCars(4)
                .Build();
        }

        /// <summary>
        /// 3 + 4 = 7 minutes of transit via a Central stop, where the second argument is 6, a value
        /// no other factory gives Central.
        /// </summary>
        public static Train.Train WestToIronFalls(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithPass(westEnd, 2)
                .WithTransit(west2CentralDuration)
                .WithStop(central, 6)
                .WithTransit(central2IronFallsDuration)
                .WithStop(ironFalls, 1)
                .Destination(redmouth)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .Build();
        }

        /// <summary>
        /// Out and back: 3 minutes to Bubny and 3 back, starting and ending at Dejvice with second
        /// arguments 2 and then 1.
        /// </summary>
        public static Train.Train DejviceBubnyDejvice(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithStop(dejvice, 2, TimeSpan.FromMinutes(1))
                .WithTransit(dejvice2BubnyDuration)
                .WithStop(bubny, 2, TimeSpan.FromMinutes(1))
                .WithTransit(dejvice2BubnyDuration)
                .WithStop(dejvice, 1)
                .HavingMaxSpeed(100)
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .HavingLocomotive()
                .Build();
        }

        /// <summary>
        /// Names only Dejvice and the Docks station; between them three transits are chained, 3 + 2
        /// + 2 = 7 minutes.
        /// </summary>
        public static Train.Train DejviceToPort(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithPass(dejvice, 2)
                .WithTransit(dejvice2BubnyDuration)
                .WithTransit(TimeSpan.FromMinutes(2))
                .WithTransit(portToBubnyDuration)
                .WithPass(port, 1)
                .HavingMaxSpeed(80)
                .HavingLocomotive()
                .HavingCargoCars(5)
                .Build();
        }

        /// <summary>
        /// The same three transits in the same order, also 7 minutes, but the locomotive is added
        /// after the cargo cars rather than before them.
        /// </summary>
        public static Train.Train PortToDejvice(string reportingNumber, TimeSpan beginTime)
        {
            return new TrainBuilder(reportingNumber, beginTime)
                .WithPass(port, 1)
                .WithTransit(dejvice2BubnyDuration)
                .WithTransit(TimeSpan.FromMinutes(2))
                .WithTransit(portToBubnyDuration)
                .WithPass(dejvice, 1)
                .HavingMaxSpeed(80)
                .HavingCargoCars(5)
                .HavingLocomotive()
                .Build();
        }
    }
}
