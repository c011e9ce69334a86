/*
 * Checks that a level written as text comes back unchanged after it is played and saved again.
 * LevelText builds that text from a JSON definition, the grid rows, section markers, one timetable
 * line and a level-content JSON in which only the signal list changes between calls. PlayAndSave
 * boots the game, starts it from the text, writes the live grid back into the rail network and
 * encodes the level again. The first test compares the two texts line by line and looks at the
 * tunnel. The second feeds signal azimuths that are off the axis and expects the saved facings to
 * be snapped, then checks GridDirection's rules for all eight directions.
 */
using System.Globalization;
using System.Linq;
using Game.Board.Build;
using Game.Context;
using Game.LevelStorage;
using Game.Railroad;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LevelFormatTests : GameTest
    {
        /// <summary>
        /// LevelText turns the single quotes into double quotes, so this becomes the JSON first
        /// line of the text.
        /// </summary>
        private const string Definition = "{'GameVersion':'1.9.0','Name':'Round Trip','Uuid':'round-trip','InitialScore':10000,'ContractsEnabled':false,'ConfirmEachContract':false,'SaveLoadPossible':true,'BuildingEnabled':true,'Endless':false,'HasInventory':false,'ScoringModel':0,'PerfectScore':0,'TrainEnterTimeout':0.0,'Difficulty':0,'Trains':1,'Stations':2,'TotalMinutes':30.0}";

        // The two stations' tracks meet only through tunnel 0 (portal glyph U+0310); the switches branch north-west and south-west.
        private static readonly string[] Rows =
        {
            "   A               B",
            "  \u2804_A2_\u2844\u20D6\u2848",
            "~\u2844\u20D6_A1_\u2844\u20D7\u2844\u2844\u28C4\u2844\u2840\u0310   \u2804\u0310\u2844\u2844\u20D6_B1_\u2844\u20D7\u2844\u2864\u2844~",
            "                \u2804_B2_\u2844\u20D6\u2844\u2842",
        };

        /// <summary>
        /// The coordinate pairs in each trackRef are the signal points in Facings, for example 1,1
        /// and 6,1 for Alpha's platform 1. Beta lists platform 2 before platform 1, and the round
        /// trip must keep that order.
        /// </summary>
        private const string Stations =
            "{'uuid':'A','name':'Alpha','mayBeInitial':false,'freight':0,'ic':0,'com':0,'stationColorIndex':0,'platformsData':[{'platformNum':1,'trackRef':'Node:Track:1,1-6,1:0'},{'platformNum':2,'trackRef':'Node:Track:2,2-7,2:0'}]}," +
            "{'uuid':'B','name':'Beta','mayBeInitial':false,'freight':0,'ic':0,'com':0,'stationColorIndex':0,'platformsData':[{'platformNum':2,'trackRef':'Node:Track:16,0-21,0:0'},{'platformNum':1,'trackRef':'Node:Track:17,1-22,1:0'}]}";

        /// <summary>
        /// The facings that the saved text is expected to carry, as grid point and azimuth in
        /// degrees.
        /// </summary>
        private static readonly (int X, int Y, int Azimuth)[] Facings = { (1, 1, 270), (6, 1, 90), (7, 2, 270), (17, 1, 270), (21, 0, 270), (22, 1, 90) };

        [Fact]
        public void ALevelTextComesBackFromTheGridAndBoardUnchanged()
        {
            string text = LevelText(Facings);

            // Saved on a system whose decimal separator is a comma, a stop of a minute and a half.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The culture is set only around the play and the save. The finally block restores it,
            // so later tests in the serialised collection do not inherit a comma separator.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Only trailing whitespace on each saved line is ignored. Every other character
                // has to match, including the dot in the 1.5 stop value.
                Assert.Equal(text.Split('\n'), PlayAndSave(text).Split('\n').Select(line => line.TrimEnd()));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // The text holds exactly one tunnel. It spans grid x 11 to 15 on row 1, and its build
            // length of 4 matches the "Tunnel 0 4" length override.
            Tunnel tunnel = Ctx.Deps.NodeRepository.GetNodes().OfType<Tunnel>().Single();
            Assert.Equal(new[] { new Vector2(11, 1), new Vector2(15, 1) }, tunnel.EndPoints.Select(p => p.GridPoint));
            Assert.Equal(4, tunnel.BuildLength);
        }

        [Fact]
        public void SignalFacingsAndRoutingFollowTheDirectionRules()
        {
            // Each azimuth is 9 or 22 degrees off a multiple of 90. Snapping to the nearest
            // 45-degree direction gives 261→270, 112→90 (135 is 23 away), 292→270 and 68→90.
            string saved = PlayAndSave(LevelText(new[] { (1, 1, 261), (6, 1, 112), (17, 1, 292), (22, 1, 68) }));

            // Only the last non-empty line, the level-content JSON that holds the signals, is
            // compared.
            Assert.Equal(LevelText(Facings).Split('\n').Last(l => l.Length > 0), saved.Split('\n').Last(l => l.Length > 0));
            var all = GridDirection.AllDirections;
            // Index i stands for azimuth i×45. For i=1 (45°), the opposite is index 5 (225°), odd
            // indices are diagonal, and the build directions come in the order 1, 0, 2.
            for (int i = 0; i < all.Count; i++)
            {
                Assert.Equal(i * 45f, all[i].GetAzimuth());
                Assert.Equal(all[(i + 4) % 8], all[i].Opposite());
                Assert.Equal(i % 2 == 1, all[i].IsDiagonal());
                // An azimuth 22 degrees below a direction rounds up to it. An azimuth 382 above (a
                // full turn plus 22) wraps back to it.
                Assert.Equal(all[i], GridDirection.AzimuthToDirection(i * 45f - 22f));
                Assert.Equal(all[i], GridDirection.AzimuthToDirection(i * 45f + 382f));
                Assert.Equal(new[] { all[i], all[(i + 7) % 8], all[(i + 1) % 8] }, all[i].PossibleBuildDirections());
            }
            // NaN maps to Zero, which has no build directions.
            Assert.Equal(GridDirection.Zero, GridDirection.AzimuthToDirection(float.NaN));
            Assert.Empty(GridDirection.Zero.PossibleBuildDirections());
        }

        /// <summary>
        /// The empty last element makes the joined text end with a newline, so both sides of the
        /// first test's split end with an empty line.
        /// </summary>
        private static string LevelText((int X, int Y, int Azimuth)[] facings)
        {
            string semaphores = string.Join(",", facings.Select(f => $"{{'gridPoint':{{'x':{f.X}.0,'y':{f.Y}.0}},'facingAzimuth':{f.Azimuth}.0}}"));
            string content = "{'inventoryState':{'inventory':[]},'availableResearchState':{'researchItemStates':[]},'rushHourConfiguration':{'trainsConfigurations':[],'waveOnsetPhases':[]}," +
                $"'semaphoreContent':{{'semaphores':[{semaphores}]}},'stations':{{'stations':[{Stations}]}}}}";
            return string.Join("\n", new[] { Definition.Replace('\'', '"') }.Concat(Rows).Concat(new[]
            {
                "+++stations", "+++length overrides", "Tunnel 0 4", "+++speed overrides", "MostAbundantSpeedIdx 3", "+++timetable",
                "R1 REG 80 LCC 00 0 A#1#08:01:00#1.5#0 B#1#08:10:00#1#1", "+++level content", content.Replace('\'', '"'), "",
            }));
        }

        // Plays the text as a shared level, then writes it as a save does (the live grid back into the rail network).
        private static string PlayAndSave(string text)
        {
            Boot();
            PlayText(text);
            Assert.True(UnityEngine.Object.FindObjectOfType<Game.GameController>()?.Loaded);
            IControllers deps = Ctx.Deps;
            Game.Level.Level level = deps.LevelController.CurrentLevel;
            // The rows are rebuilt from the board's character matrix, so the written grid reflects
            // what the game built and not the text it loaded.
            level.RailNetwork = level.RailNetwork.WithUpdatedGrid(deps.GameGrid.ToCharMatrix());
            return Codec.WriteLevel(level);
        }
    }
}
