/*
 * Converts a level between its text form and a Level object. ParseLevel takes the first line as
 * the level definition, either JSON or the older pipe-separated form. The rows after it are grid
 * rows until a "+++" marker line. From then on, each marker switches which parser reads the lines
 * that follow: stations, length overrides, speed overrides, timetable or level content. WriteLevel
 * emits the definition as JSON, then the grid, then the sections in a fixed order. Because the
 * reader switches on markers rather than on position, it also accepts the sections in any other
 * order. When the level being written is the current one, WriteLevel also reads board state
 * through Ctx.Deps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Game.Contract;
using Game.Context;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.LevelStorage
{
    public class Codec
    {
        /// <summary>
        /// Section marker lines. The reader matches them with StartsWith, and each named marker
        /// also begins with this bare "+++", so the named markers must be tested before the bare
        /// one.
        /// </summary>
        private const string SectionSeparator = "+++";
        private const string StationsSeparator = "+++stations";
        private const string TimetableSeparator = "+++timetable";
        private const string LengthOverridesSeparator = "+++length overrides";
        private const string SpeedOverridesSeparator = "+++speed overrides";
        private const string LevelContentSeparator = "+++level content";
        /// <summary>
        /// Encodes platform numbers as single characters in the older timetable format. A
        /// character's position plus one gives the platform number, so '1' gives 1 and ';' gives
        /// 11.
        /// </summary>
        private const string PlatformNumberEncoding = "123456789:;";

        /// <summary>
        /// Tells the parsing loop which section the next non-marker line belongs to. Parsing starts
        /// in Level, which means grid rows.
        /// </summary>
        private enum TextSection
        {
            Level,
            Stations,
            LengthOverrides,
            SpeedOverrides,
            TimeTable,
            LevelContent,
        }

        /// <summary>
        /// Needs at least one '\n' in the text. With none, IndexOf returns -1, the range ..-1 is
        /// out of bounds and slicing throws. Only the first line is parsed.
        /// </summary>
        public static LevelDefinition ExtractLevelDefinition(string levelString)
        {
            int endIndex = levelString.IndexOf('\n');
            return ParseLevelDefinition(levelString[..endIndex]);
        }

        /// <summary>
        /// Takes a line that starts with '{' as JSON. Any other line is read as positional '|'
        /// fields, and fields missing from the end keep the defaults declared below.
        /// </summary>
        private static LevelDefinition ParseLevelDefinition(string definitionLine)
        {
            if (definitionLine.StartsWith("{"))
            {
                return JsonUtility.FromJson<SavedLevelDefinition>(definitionLine).LevelDefinition();
            }

            string levelEventSequencePath = null;
            bool pauseAllowed = true;
            bool timeSlowDownAllowed = true;
            bool timeFastForwardAllowed = true;
            bool editorMode = false;
            bool fastForwardAllowed = true;
            bool tutorialIsRunning = false;
            int startingYear = 0;
            int xpCap = 0;
            int coinCap = 0;
            ScoringModel scoringModel = ScoringModel.Economy;
            // For example, "Foo|campaign|1990|1|S" yields the name "Foo", the sequence path
            // "prague", starting year 1990, pause allowed and ScoringModel.Score. Every later flag
            // keeps its default of true or false.
            string[] strVals = definitionLine.Split('|');
            string levelName = strVals[0].Trim();
            int fields = strVals.Length;
            if (fields > 1)
            {
                levelEventSequencePath = strVals[1].Trim();
                // The path "campaign" is read as an alias and stored as "prague".
                if (levelEventSequencePath == "campaign")
                {
                    levelEventSequencePath = "prague";
                }
            }

            if (fields > 2)
            {
                // When int.TryParse fails, it sets the out value to 0, so a non-numeric year
                // leaves startingYear at 0 rather than keeping an earlier value.
                int.TryParse(strVals[2].Trim(), out startingYear);
            }

            if (fields > 3)
            {
                // Only the exact text "1" enables a flag here. "true", "yes" or an empty field all
                // disable it.
                pauseAllowed = strVals[3].Trim() == "1";
            }

            if (fields > 4)
            {
                // "N" selects no scoring and "S" selects score mode. Any other text, including an
                // empty field, falls back to Economy.
                switch (strVals[4].Trim())
                {
                    case "N":
                        scoringModel = ScoringModel.None;
                        break;
                    case "S":
                        scoringModel = ScoringModel.Score;
                        break;
                    default:
                        scoringModel = ScoringModel.Economy;
                        break;
                }
            }

            if (fields > 5)
            {
                timeSlowDownAllowed = strVals[5].Trim() == "1";
            }

            if (fields > 6)
            {
                timeFastForwardAllowed = strVals[6].Trim() == "1";
            }

            if (fields > 7)
            {
                editorMode = strVals[7].Trim() == "1";
            }

            if (fields > 8)
            {
                fastForwardAllowed = strVals[8].Trim() == "1";
            }

            if (fields > 9)
            {
                int.TryParse(strVals[9].Trim(), out xpCap);
            }

            if (fields > 10)
            {
                int.TryParse(strVals[10].Trim(), out coinCap);
            }

            // Definitions read from this legacy line are always stamped with game version
            // "1.0.13". ParseLevel compares that version with "1.8.0" to choose how timetable
            // platforms are encoded. The remaining numeric arguments are fixed at 0.
            return new LevelDefinition(
                levelName, levelEventSequencePath, "1.0.13",
                startingYear, timeFastForwardAllowed, editorMode, fastForwardAllowed,
                pauseAllowed, timeSlowDownAllowed, tutorialIsRunning, scoringModel,
                xpCap, 0, coinCap, 0, 0, 0);
        }

        /// <summary>
        /// Always writes the JSON form on a single line. Saved levels therefore come back through
        /// the JSON branch of ParseLevelDefinition and never through the pipe format.
        /// </summary>
        public static void WriteLevelDefinition(System.Text.StringBuilder output, LevelDefinition levelDefinition)
        {
            SavedLevelDefinition savedLevelDefinition = SavedLevelDefinition.From(levelDefinition);
            output.AppendLine(JsonUtility.ToJson(savedLevelDefinition));
        }

        /// <summary>
        /// Builds a rows-by-columns grid filled with '\0'. WriteGrid treats '\0' as the end of a
        /// row's content, so an untouched grid saves as empty lines. The network starts with no
        /// stations, no overrides and a most-abundant speed index of 0.
        /// </summary>
        public static RailNetwork EmptyRailNetwork(int rows, int columns)
        {
            char[][] grid = new char[rows][];
            for (int row = 0; row < rows; row++)
            {
                grid[row] = new char[columns];
                for (int col = 0; col < columns; col++)
                {
                    grid[row][col] = '\0';
                }
            }

            LevelContent.Stations stations = new(new List<Station>());
            return new RailNetwork(grid, stations.stations, new Dictionary<int, int>(), 0, new Dictionary<string, int>());
        }

        public static Level.Level ParseLevel(string levelString)
        {
            // The hash covers the whole input text exactly as given, so any change to the text,
            // even in whitespace, produces a different Hash on the level.
            byte[] hash = Utils.StringUtils.SHA256Hash(levelString);
            string[] lines = levelString.Split('\n');
            LevelDefinition levelDefinition = ParseLevelDefinition(lines[0]);
            int n = lines.Length;
            // Sized to the total line count as an upper bound on the number of grid rows. Unused
            // slots are left out by the copy after the loop.
            char[][] grid = new char[n][];
            int maxLength = 0;
            List<LevelContent.Stations.StationData> stations = new LevelContent.Stations(new List<Station>()).stations;
            int rows = 0;
            TextSection section = TextSection.Level;
            List<TrainBuilder.TextRefTrain> timetable = new();
            Dictionary<int, int> lengthOverrides = new();
            // Stays null unless a "MostAbundantSpeedIdx" line is read. This differs from
            // EmptyRailNetwork, which passes 0.
            int? mostAbundantSpeedIdx = null;
            Dictionary<string, int> speedOverrides = new();
            LevelContent.InventoryState inventoryState = new();
            LevelContent.AvailableResearchState availableResearchState = new(null);
            LevelContent.RushHourConfiguration rushHourConfiguration = new();
            LevelContent.SemaphoreContent semaphoreContent = new(null);
            for (int i = 1; i < n; i++)
            {
                string line = lines[i];
                if (line.StartsWith(StationsSeparator))
                {
                    section = TextSection.Stations;
                    continue;
                }

                if (line.StartsWith(TimetableSeparator))
                {
                    section = TextSection.TimeTable;
                    continue;
                }

                if (line.StartsWith(LengthOverridesSeparator))
                {
                    section = TextSection.LengthOverrides;
                    continue;
                }

                // Speed Overrides contentId to deal with Freight trains not
                // being able to accelerate as fast as many other trains in the tutorial
                if (line.StartsWith(SpeedOverridesSeparator)) // speed overrides
                {
                    section = TextSection.SpeedOverrides;
                    continue;
                }

                if (line.StartsWith(LevelContentSeparator))
                {
                    section = TextSection.LevelContent;
                    continue;
                }

                // until we have the new saving format, we need to also handle the legacy format with "+++" before
                // station data
                if (line.StartsWith(SectionSeparator) && section == TextSection.Level)
                {
                    section = TextSection.Stations;
                    continue;
                }

                switch (section)
                {
                    case TextSection.Level:
                    {
                        rows = i - 1;
                        grid[i - 1] = line.ToCharArray();
                        if (grid[i - 1].Length > maxLength)
                        {
                            maxLength = grid[i - 1].Length;
                        }

                        break;
                    }
                    case TextSection.Stations:
                    {
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            // Accepts "c = Name" or "c = Name | start | w w w w". Splitting on
                            // both '=' and '|' gives 2 or 4 parts. A name that itself contains '='
                            // or '|' produces a different count, and the line is skipped.
                            string[] parts = line.Split('=', '|');
                            if (parts.Length != 2 && parts.Length != 4)
                            {
                                Debug.LogWarning("Bad length for the station line: " + line);
                                // This continue applies to the enclosing for loop, so the line is
                                // dropped and parsing moves to the next line.
                                continue;
                            }

                            // Convert.ToChar(string) needs exactly one character after trimming.
                            // Any other length throws FormatException, which aborts the whole
                            // parse.
                            char levelChar = Convert.ToChar(Utils.StringUtils.TrimFull(parts[0]));
                            Codec.StationBuilder builder = StationBuilder.Create(Utils.StringUtils.TrimFull(parts[1]), levelChar);
                            if (parts.Length == 4)
                            {
                                // The start field must be exactly two space-separated tokens. The
                                // first token marks a possible level start unless it is "0", and
                                // the second token is not read.
                                string[] possibleLevelStartInfo = Regex.Split(Utils.StringUtils.TrimFull(parts[2]), " +");
                                if (possibleLevelStartInfo.Length != 2)
                                {
                                    // A malformed start or weights field drops the whole station
                                    // without logging a warning.
                                    continue;
                                }

                                bool possibleLevelStart = Utils.StringUtils.TrimFull(possibleLevelStartInfo[0]) != "0";
                                builder.PossibleLevelStart = possibleLevelStart;
                                string[] weightsInfo = Regex.Split(Utils.StringUtils.TrimFull(parts[3]), " +");
                                if (weightsInfo.Length != 4)
                                {
                                    continue;
                                }

                                // The four weights are read positionally as FREIGHT, IC, REG and
                                // COMMUTER. AddWeight uses int.Parse, so a non-numeric weight
                                // throws.
                                builder
                                    .AddWeight(TrainType.FREIGHT, weightsInfo[0])
                                    .AddWeight(TrainType.IC, weightsInfo[1])
                                    .AddWeight(TrainType.REG, weightsInfo[2])
                                    .AddWeight(TrainType.COMMUTER, weightsInfo[3]);
                            }

                            Station station = builder.Build();

                            // These stations can later be replaced wholesale by a level content
                            // line whose station list is non-null.
                            stations.Add(new LevelContent.Stations.StationData(station));
                        }

                        break;
                    }
                    case TextSection.TimeTable:
                    {
                        // A line reads "number type speed vehicles flags x stop stop ...". Tokens
                        // 0 to 5 are the header, and stops begin at token 6. Splitting on single
                        // spaces means a double space creates an empty token and shifts every
                        // later position.
                        string[] parts = StringUtils.TrimFull(line).Split(' ');
                        // Eight tokens means the header plus at least two stops. A line with a
                        // single stop is rejected here.
                        if (parts.Length < 8)
                        {
                            Debug.LogWarning("Cannot parse timetable line: " + line);
                            continue;
                        }

                        // this is hack, this should be a purely lossless asset
                        // but for some sad historical reason some assets don't contain proper typing
                        // so we need to do it here
                        if (parts[1] == "COMM")
                        {
                            parts[1] = "COMMUTER";
                        }

                        // When the name is unrecognised, TryParse leaves trainType at the enum's
                        // default value, and the train is still built.
                        Enum.TryParse(parts[1], out TrainType trainType);
                        // int.Parse throws on a non-numeric speed, which aborts the whole parse.
                        TrainBuilder.TextRefTrain train = new(parts[0], int.Parse(parts[2]), trainType);
                        for (int j = 6; j < parts.Length; j++)
                        {
                            // A stop token reads "station#platform#from#minutes#terminus". The
                            // first four fields are indexed unconditionally, so a token with fewer
                            // than four '#'-separated parts throws. The terminus field is
                            // optional.
                            string[] stopInfo = parts[j].Split('#');
                            char stationChar = char.Parse(stopInfo[0]);
                            // Field 2 carries the value WriteLevel emits from the visit's From. An
                            // unparsable value becomes TimeSpan.Zero.
                            if (!TimeSpan.TryParse(stopInfo[2], out TimeSpan stationVisitDuration))
                            {
                                stationVisitDuration = TimeSpan.Zero;
                            }

                            // AllowDecimalPoint permits no sign or surrounding whitespace, so a
                            // negative value such as "-5" fails to parse and falls back to 0
                            // minutes.
                            if (!double.TryParse(
                                    stopInfo[3],
                                    NumberStyles.AllowDecimalPoint,
                                    CultureInfo.InvariantCulture,
                                    out double durationMinutes))
                            {
                                durationMinutes = 0;
                            }

                            int? platform;
                            // is this a post-1.8.0 level where PlatformSide doesn't exist and int is there instead?
                            if (Utils.StringUtils.CompareVersions(levelDefinition.GameVersion, "1.8.0") > 0)
                            {
                                if (int.TryParse(stopInfo[1], out int number))
                                {
                                    // In this format WriteLevel writes 0 for a missing platform,
                                    // so a saved null platform comes back as platform 0 rather
                                    // than null.
                                    platform = number;
                                }
                                else
                                {
                                    platform = null;
                                }
                            }
                            else
                            {
                                if (!char.TryParse(stopInfo[1], out char platformChar) ||
                                    !IsPlatformNumber(platformChar))
                                {
                                    platform = null;
                                }
                                else
                                {
                                    // For example, ':' sits at index 9 of the encoding string and
                                    // gives platform 10, while '^' gives -1.
                                    platform = PlatformNumberFromChar(platformChar);
                                }
                            }

                            // A stop counts as a terminus only when a fifth field exists and
                            // equals "1".
                            train.WithStop(stationChar, platform, stationVisitDuration,
                                TimeSpan.FromMinutes(durationMinutes),
                                stopInfo.Length >= 5 && stopInfo[4] == "1");
                        }

                        // Only the second character of the flags token matters. "01" sets
                        // NoBrakingPenalization, while "0", "00" or "1" leave it false.
                        train.Train.NoBrakingPenalization = parts[4].Length > 1 && parts[4][1] == '1';
                        // Any vehicle character that is not recognised fails the whole string. The
                        // train then keeps whatever Vehicles it was built with.
                        if (TryParseVehicles(parts[3], out List<Vehicle> vehicles))
                        {
                            train.Train.Vehicles = vehicles;
                        }
                        else
                        {
                            Debug.LogWarning("Cannot parse vehicles: " + line);
                        }

                        // The train is added even when its vehicles failed to parse.
                        timetable.Add(train);
                        break;
                    }
                    case TextSection.LengthOverrides:
                    {
                        // example: "Tunnel 103 3"
                        string[] parts = StringUtils.TrimFull(line).Split(' ');
                        // A blank line in this section also lands here, because trimming and
                        // splitting it yields a single empty token.
                        if (parts.Length < 3)
                        {
                            Debug.LogWarning("Cannot parse lengths line: " + line);
                            continue;
                        }

                        if (parts[0] != "Tunnel")
                        {
                            Debug.LogWarning("Cannot parse lengths line (unsupported connection type): " + line);
                            continue;
                        }

                        if (!int.TryParse(parts[1], out int contentId))
                        {
                            Debug.LogWarning("Cannot parse lengths line (contentId): " + line);
                            continue;
                        }

                        if (!int.TryParse(parts[2], out int length))
                        {
                            Debug.LogWarning("Cannot parse lengths line (length): " + line);
                            continue;
                        }

                        // Dictionary.Add throws ArgumentException when the same contentId appears
                        // twice, which aborts the parse.
                        lengthOverrides.Add(contentId, length);
                        break;
                    }
                    case TextSection.SpeedOverrides:
                    {
                        string[] parts = StringUtils.TrimFull(line).Split(' ');
                        // The token count selects the line kind: two tokens mean the common
                        // "MostAbundantSpeedIdx n" and three mean "Connection key n".
                        switch (parts.Length)
                        {
                            case 2:
                            {
                                if (parts[0] != "MostAbundantSpeedIdx")
                                {
                                    Debug.LogWarning(
                                        "Cannot parse speed override line (unsupported common value): " + line);
                                    continue;
                                }

                                if (!int.TryParse(parts[1], out int idx))
                                {
                                    Debug.LogWarning("Cannot parse speed override line (contentId): " + line);
                                    continue;
                                }

                                // When several such lines appear, the last one wins.
                                mostAbundantSpeedIdx = idx;
                                break;
                            }
                            case 3:
                            {
                                if (parts[0] != "Connection")
                                {
                                    Debug.LogWarning(
                                        "Cannot parse speed override line (unsupported line header): " + line);
                                    continue;
                                }

                                if (!int.TryParse(parts[2], out int idx))
                                {
                                    Debug.LogWarning("Cannot parse speed override line (idx): " + line);
                                    continue;
                                }

                                // The connection key is kept as raw text. A repeated key makes
                                // Dictionary.Add throw.
                                speedOverrides.Add(parts[1], idx);
                                break;
                            }
                            default:
                                Debug.LogWarning("Cannot parse speed override line: " + line);
                                break;
                        }

                        break;
                    }
                    case TextSection.LevelContent:
                    {
                        // Each level content line that parses replaces all four states at once, so
                        // when several lines are present the last non-null one wins.
                        LevelContent levelContent = LevelContent.ParseLevelContent(line);
                        if (levelContent != null)
                        {
                            inventoryState = levelContent.inventoryState;
                            availableResearchState = levelContent.availableResearchState;
                            rushHourConfiguration = levelContent.rushHourConfiguration;
                            semaphoreContent = levelContent.semaphoreContent;
                            // Stations are replaced only when the content actually carries a list.
                            // Otherwise the stations from the stations section are kept.
                            if (levelContent.stations.stations != null)
                            {
                                stations = levelContent.stations.stations;
                            }
                        }

                        break;
                    }
                    default:
                        break;
                }
            }

            // add one more, so we compensate for not increasing it at the end of the cycle
            rows++;
            // Copies only the rows actually read, which drops the spare null slots. Each row keeps
            // its own length, so the grid can be ragged.
            char[][] gridCopy = new char[rows][];
            for (int i = 0; i < rows; i++)
            {
                gridCopy[i] = new char[grid[i].Length];
                System.Array.Copy(grid[i], gridCopy[i], grid[i].Length);
            }

            // Every timetable train is returned as a text-reference train. Trains starts empty
            // whatever the text contained.
            return new DefaultLevel(levelDefinition)
            {
                RailNetwork = new RailNetwork(gridCopy, stations, lengthOverrides, mostAbundantSpeedIdx, speedOverrides),
                TextRefsTrains = timetable,
                Trains = new List<Train.Train>(),
                Inventory = inventoryState,
                ResearchState = availableResearchState,
                RushHourConfiguration = rushHourConfiguration,
                SemaphoreContent = semaphoreContent,
                Hash = hash
            };
        }

        /// <summary>
        /// Writes each row up to its first '\0' and drops the rest of the row, even characters that
        /// are not '\0'. For example, "AB\0C" becomes "AB". Every row ends with '\n', which is the
        /// character ParseLevel splits on.
        /// </summary>
        private static void WriteGrid(System.Text.StringBuilder sb, char[][] grid)
        {
            foreach (char[] line in grid)
            {
                bool zeroFound = false;
                foreach (char ch in line)
                {
                    if (ch == '\0')
                    {
                        zeroFound = true;
                        continue;
                    }

                    if (zeroFound)
                    {
                        continue;
                    }

                    sb.Append(ch);
                }

                sb.Append("\n");
            }
        }

        /// <summary>
        /// Writes the sections in the order the reader accepts: definition, grid, stations, length
        /// overrides, speed overrides, timetable, level content. Each override line is written in
        /// the exact form its parser expects.
        /// </summary>
        public static string WriteLevel(Level.Level level)
        {
            System.Text.StringBuilder sb = new();
            WriteLevelDefinition(sb, level.LevelDefinition);
            RailNetwork railNetwork = level.RailNetwork;
            WriteGrid(sb, railNetwork.Grid);
            // The stations section header is written with no lines under it. Stations are saved
            // inside the level content section instead, and ParseLevel takes them from there.
            sb.AppendLine(StationsSeparator);
            sb.AppendLine(LengthOverridesSeparator);
            foreach (KeyValuePair<int, int> item in railNetwork.LengthOverrides)
            {
                sb.AppendLine($"Tunnel {item.Key} {item.Value}");
            }

            sb.AppendLine(SpeedOverridesSeparator);
            if (railNetwork.MostAbundantSpeedIdx.HasValue)
            {
                sb.AppendLine($"MostAbundantSpeedIdx {railNetwork.MostAbundantSpeedIdx.Value}");
            }

            foreach (KeyValuePair<string, int> item in railNetwork.SpeedOverrides)
            {
                sb.AppendLine($"Connection {item.Key} {item.Value}");
            }

            sb.AppendLine(TimetableSeparator);
            // Text-reference trains are written first. A train is left out when it has no visits
            // or when none of its visits has a StationRef.
            if (level.TextRefsTrains.Count > 0)
            {
                foreach (TrainBuilder.TextRefTrain train in level.TextRefsTrains)
                {
                    if (train.StationVisits == null || train.StationVisits.Count == 0)
                    {
                        continue;
                    }

                    // Each visit becomes "station#platform#from#minutes#terminus". A null platform
                    // is written as 0, and minutes is To minus From in invariant culture, matching
                    // what the timetable parser reads.
                    string stationVisits = string.Join(" ",
                        train.StationVisits.Where(visit => visit.StationRef != null).Select(visit =>
                            $"{visit.StationRef}#{visit.PlatformNum ?? 0}#" +
                            $"{visit.IncompleteStationVisit.From}#" +
                            $"{visit.IncompleteStationVisit.To.Subtract(visit.IncompleteStationVisit.From).TotalMinutes.ToString(CultureInfo.InvariantCulture)}#" +
                            $"{SaveUtils.BoolToNumeric(visit.IncompleteStationVisit.Terminus)}"));
                    if (stationVisits == string.Empty)
                    {
                        continue;
                    }

                    string vehiclesInfo = string.Join("", train.Train.Vehicles.Select(vehicle => vehicle.GetChar()));
                    // Header tokens: number, type, speed, vehicle characters, then "0" followed by
                    // the braking flag, then a constant "0", then the stops. The parser reads the
                    // braking flag from the second character of the fifth token.
                    sb.AppendLine(
                        $"{train.Train.ReportingNumber} {train.Train.TrainType} {train.Train.MaxSpeedKmph:D} {vehiclesInfo} 0{SaveUtils.BoolToNumeric(train.Train.NoBrakingPenalization)} 0 {stationVisits}");
                }
            }

            // Live trains are written into the same timetable section, so after a round trip
            // through ParseLevel they come back as text-reference trains.
            foreach (Train.Train train in level.Trains)
            {
                if (train.ScheduledVisits == null || train.ScheduledVisits.Count == 0)
                {
                    continue;
                }

                string stationVisits = string.Join(" ",
                    train.ScheduledVisits.Where(visit => visit.Station != null).Select(visit =>
                        $"{visit.Station.LevelChar}#{visit.PlatformNumber ?? 0}#{visit.From}#" +
                        $"{visit.To.Subtract(visit.From).TotalMinutes.ToString(CultureInfo.InvariantCulture)}#{SaveUtils.BoolToNumeric(visit.Terminus)}"));

                if (stationVisits == string.Empty)
                {
                    continue;
                }

                sb.AppendLine(
                    $"{train.ReportingNumber} {train.TrainType} {train.MaxSpeedKmph:D} {VehiclesAsString(train)} 0{SaveUtils.BoolToNumeric(train.NoBrakingPenalization)} 0 {stationVisits}");
            }

            sb.AppendLine(LevelContentSeparator);
            LevelContent.Stations stations = new(null) { stations = railNetwork.Stations };
            // The level on the board is written with the board's current signals (which replace
            // its semaphore content) and stations; any other level with its own.
            if (level == Ctx.Deps.LevelController?.CurrentLevel)
            {
                // This assignment changes the level object itself, so its SemaphoreContent stays
                // replaced after WriteLevel returns.
                level.SemaphoreContent = new LevelContent.SemaphoreContent(Ctx.Deps.NodeRepository.GetSemaphores());
                stations = new(Ctx.Deps.StationRepository.GetStations().ToList());
            }
            LevelContent.WriteLevelContent(
                sb, level.Inventory, level.ResearchState, level.RushHourConfiguration, level.SemaphoreContent, stations);

            return sb.ToString();
        }

        public static string VehiclesAsString(Train.Train train)
        {
            return VehiclesAsString(train.Vehicles);
        }

        /// <summary>
        /// Produces the vehicle string of a timetable line. For the round trip to work, each
        /// vehicle's GetChar must match one of the characters TryParseVehicles accepts.
        /// </summary>
        public static string VehiclesAsString(IEnumerable<Vehicle> vehicles)
        {
            return string.Join("", vehicles.Select(vehicle => vehicle.GetChar()));
        }

        /// <summary>
        /// Maps each character to a new vehicle and stops at the first unknown character, returning
        /// false with a null result. An empty string succeeds with an empty list.
        /// </summary>
        public static bool TryParseVehicles(string vehicles, out List<Vehicle> result)
        {
            List<Vehicle> partialResult = new();
            foreach (char vehicleType in vehicles)
            {
                switch (vehicleType)
                {
                    case Locomotive.Char:
                        partialResult.Add(new Locomotive());
                        break;
                    case CargoCar.Char:
                        partialResult.Add(new CargoCar());
                        break;
                    case PassengerCar.Char:
                        partialResult.Add(new PassengerCar());
                        break;
                    default:
                        result = null;
                        return false;
                }
            }

            result = partialResult;
            return true;
        }

        /// <summary>
        /// Covers the eleven characters of the encoding string plus '^'. The timetable parser calls
        /// this before PlatformNumberFromChar.
        /// </summary>
        public static bool IsPlatformNumber(char c)
        {
            return PlatformNumberEncoding.Contains(c) ||
                   c == '^';
        }

        /// <summary>
        /// A character outside the encoding returns 0, because IndexOf gives -1 and one is added.
        /// That is why callers check IsPlatformNumber first.
        /// </summary>
        public static int PlatformNumberFromChar(char c)
        {
            if (c == '^')
            {
                return -1;
            }

            return PlatformNumberEncoding.IndexOf(c) + 1;
        }

        /// <summary>
        /// Gathers one station line's fields and builds the Station from them. Only
        /// PossibleLevelStart and the weights can change after Create.
        /// </summary>
        private class StationBuilder
        {
            public bool PossibleLevelStart { get; set; } = false;
            private char LevelChar { get; }
            private string Name { get; }
            private Dictionary<TrainType, int> Weights { get; }

            private StationBuilder(string name, char levelChar)
            {
                LevelChar = levelChar;
                Name = name;
                Weights = new Dictionary<TrainType, int>();
            }

            public static StationBuilder Create(string name, char levelChar)
            {
                return new StationBuilder(name, levelChar);
            }

            public StationBuilder AddWeight(TrainType trainType, string weight)
            {
                // A repeated train type overwrites the earlier weight. int.Parse throws on text
                // that is not an integer.
                Weights[trainType] = int.Parse(weight);
                return this;
            }

            public Station Build()
            {
                return new Station(Name, LevelChar, PossibleLevelStart, Weights, false, false);
            }
        }
    }
}
