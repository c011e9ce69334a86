/*
 * Checks the game's string, time, random and localization helpers on plain values, without playing
 * a level. Tests that change process-wide state put it back in a finally block so later tests
 * start from the defaults. That state is the current culture, the static random source or the
 * localization settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.Localization.Settings;
using Utils;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class UtilsTests
    {
        [Fact]
        public void LevelTextSurvivesCompressAndGarbageGivesNull()
        {
            string level = "{\"Name\":\"Prague\"}\n  A1_\u2844\n+++stations\nA = Alpha\n";
            string shared = CompressUtils.Compress(level);

            // The text mixes JSON, a non-ASCII character and newlines and must come back
            // unchanged. A string that was never compressed yields null instead of throwing.
            Assert.NotEqual(level, shared);
            Assert.Equal(level, CompressUtils.Decompress(shared));
            Assert.Null(CompressUtils.Decompress("this is not a share string"));
        }

        [Fact]
        public void VersionsCompareInNumericOrder()
        {
            // Parts compare as numbers: 10 beats 9 in the second part, although as text 1.10.0
            // would sort before 1.9.2.
            Assert.True(StringUtils.CompareVersions("1.10.0", "1.9.2") > 0);
            Assert.True(StringUtils.CompareVersions("1.8.0", "1.8.1") < 0);
            Assert.Equal(0, StringUtils.CompareVersions("2.0.0", "2.0.0"));
        }

        [Fact]
        public void MoneyIsGroupedAndDeltasCarryTheirSign()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Invariant culture fixes the comma as group separator, so the expected strings hold
            // on any machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("1,234,567", 1234567.Money());
                Assert.Equal("+1,000", StringUtils.MoneyDelta(1000));
                Assert.Equal("-250", StringUtils.MoneyDelta(-250));
                Assert.Equal("0", StringUtils.MoneyDelta(0));
                // int.MinValue has no positive counterpart, so this checks that sign and grouping
                // still come out at the bottom of the range.
                Assert.Equal("-2,147,483,648", StringUtils.MoneyDelta(int.MinValue));
                // From 200 to 250 is a rise of 50 on 200, giving +25 %. From -200 to -300 is a
                // fall of 100 on 200, giving -50 %, so the sign follows the change. A zero base
                // gives an empty string.
                Assert.Equal("+25 %", StringUtils.PercentualDelta(200, 250));
                Assert.Equal("-50 %", StringUtils.PercentualDelta(-200, -300));
                Assert.Equal("", StringUtils.PercentualDelta(0, 5));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ClockTimeWrapsIntoTheDay()
        {
            // Seconds are dropped, not rounded, and hours wrap into one day: 25 hours shows 01:00
            // and -1 hour shows 23:00.
            Assert.Equal("09:05", new TimeSpan(9, 5, 59).TimeHHMM());
            Assert.Equal("01:00", TimeSpan.FromHours(25).TimeHHMM());
            Assert.Equal("23:00", TimeSpan.FromHours(-1).TimeHHMM());
        }

        [Fact]
        public void DurationsKeepWholeUnitsAndSign()
        {
            // Durations don't wrap, so 25 hours stays 25. Fractions are cut toward zero: 75.9 s is
            // 01:15, -5.5 s is -00:05, and -0.5 s is 00:00 with no sign.
            Assert.Equal("25:03:00", StringUtils.TimeHHMMSS(new TimeSpan(25, 3, 0)));
            Assert.Equal("01:15", StringUtils.TimeMMSS(TimeSpan.FromSeconds(75.9)));
            Assert.Equal("-00:05", StringUtils.TimeMMSS(TimeSpan.FromSeconds(-5.5)));
            Assert.Equal("00:00", StringUtils.TimeMMSS(TimeSpan.FromSeconds(-0.5)));
        }

        [Fact]
        public void SeededRandomHelpersRepeatTheirDraws()
        {
            try
            {
                // The overloads without a Random argument draw from RandomUtils.Random, so
                // reseeding it makes the whole sequence repeat.
                Assert.Equal(Draws(42), Draws(42));
                Assert.NotEqual(Draws(42), Draws(43));
            }
            finally
            {
                RandomUtils.Random = new Random();
            }
        }

        [Fact]
        public void RouletteWheelNeverDrawsZeroWeightAndFailsWithoutPositiveWeight()
        {
            var random = new Random(7);
            // With weights 2, 0 and 1, the 200 seeded draws must include indices 0 and 2 and never
            // 1.
            var drawn = Enumerable.Range(0, 200).Select(_ => RandomUtils.RouletteWheel(random, new[] { 2, 0, 1 })).ToList();

            Assert.Equal(new[] { 0, 2 }, drawn.Distinct().OrderBy(i => i));
            Assert.Throws<RandomUtils.WheelFailedException>(() => RandomUtils.RouletteWheel(new[] { 0.0, 0.0 }));
            Assert.Throws<RandomUtils.WheelFailedException>(() => RandomUtils.RouletteWheel(new double[0]));
            // A negative weight fails even when the total is positive.
            Assert.Throws<RandomUtils.WheelFailedException>(() => RandomUtils.RouletteWheel(new[] { -1.0, 3.0 }));
        }

        [Fact]
        public void LocalizedStringShowsKeyFollowsArgumentsAndRefillsOnRefresh()
        {
            LocalizationSettings.StandInReset();
            try
            {
                Assert.Equal("PlayButton", new CachedLocalizedString("UI", "PlayButton").GetLocalizedString());

                var entry = LocalizationSettings.StringDatabase.GetTable("UI").AddEntry("Trains", "{0} trains");
                var trains = new CachedLocalizedString("UI", "Trains") { Arguments = new object[] { 3 } };
                Assert.Equal("3 trains", trains.GetLocalizedString());
                trains.Arguments = new object[] { 4 };
                Assert.Equal("4 trains", trains.GetLocalizedString());

                var filled = new List<string>();
                // The callback gets the string at once with argument 5, then again once
                // RefreshString picks up the changed entry text.
                trains.FillLocalizedString(filled.Add, 5);
                entry.Value = "{0} wagons";
                trains.RefreshString();
                Assert.Equal(new[] { "5 trains", "5 wagons" }, filled);
            }
            finally
            {
                LocalizationSettings.StandInReset();
            }
        }

        private static int[] Draws(int seed)
        {
            RandomUtils.Random = new Random(seed);
            return Enumerable.Range(0, 8)
                .Select(i => i % 2 == 0
                    ? RandomUtils.GaussianRounded(100, 30)
                    : RandomUtils.RouletteWheel(new[] { 1.0, 1.0, 1.0, 1.0 }))
                .ToArray();
        }
    }
}
