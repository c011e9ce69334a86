/*
 * Checks that the HUD's score and points widgets follow the game's own numbers on three kinds of
 * level: a timetable level, a Rush Hour waves level and an economy level. Each test boots once and
 * moves between levels with Next, which waits until the previous level's controller is destroyed,
 * so every FindObjectOfType after it reaches the new level's widgets. Texts are compared with the
 * game's formatting helpers (Score, Money, MoneyDelta) rather than with literals, except where the
 * value is zero or a small count.
 */
using System.Linq;
using Game;
using Game.Context;
using Game.Hud;
using Game.Hud.Menu;
using Game.Hud.Score;
using Game.Level;
using Game.Level.Waves;
using Game.Score;
using Game.Time;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;
using Xunit;

namespace Tests
{
    public class HudScoreTests : GameTest
    {
        [Fact]
        public void TheScoreBlockShowsTheTimetableScoreTheWavesScoreTheMoneyAndTheCycleReport()
        {
            Boot();
            Play(Storage.Main, "two-stations");
            var info = Object.FindObjectOfType<ScoreInfo>();
            IncreasingScore score = Ctx.Deps.GameControllers.IncreasingScore;
            // Two frames let the HUD take the score before its text is read.
            EngineLoop.Run(2);
            Assert.Equal(score.Score.Score(), info.TimetableScoreText.text);
            int start = score.Score;
            BuyStationTracks();
            AcceptTrain(0);
            // Up to 3000 frames are allowed for the accepted train to change the score, and two
            // more let the text catch up. The NotEqual shows that the text really changed and is
            // not still showing its old value.
            EngineLoop.RunUntil(() => score.Score != start, 3000);
            EngineLoop.Run(2);
            Assert.NotEqual(start.Score(), info.TimetableScoreText.text);
            Assert.Equal(score.Score.Score(), info.TimetableScoreText.text);

            PlayerSettings.SetPlayedWavesOfChaos(true);
            Next(() => Play(Storage.Main, "prague-waves"));
            info = Object.FindObjectOfType<ScoreInfo>();
            Assert.True(info.TimetableScoreHolder.activeInHierarchy);
            Assert.Equal(Ctx.Deps.WavesScore.Score.Score(), info.TimetableScoreText.text);

            Next(() => PlayText(GameButtonsTests.EconomyLevel));
            info = Object.FindObjectOfType<ScoreInfo>();
            var wallet = (CryptoCurrencyWallet)Ctx.Deps.GameControllers.Wallet;
            var time = (TimeController)Ctx.Deps.GameControllers.TimeController;
            Assert.Equal(wallet.MoneyAmount.Money(), info.MoneyText.text);
            Assert.Equal("0", info.EndlessScoreText.text);
            // Bought in the first whole cycle, a branch shows in that cycle's report.
            EngineLoop.RunUntil(() => time.CurrentCycleOrdinal == 1, 600);
            // The amount is read after cycle 1 has begun, so the spending below can be measured
            // against it.
            int money = wallet.MoneyAmount;
            PointerClick(((GameButtons)Ctx.Deps.GameButtons).BuildButton);
            Click(Cell(7, 0), 1);
            Click(Cell(8, 1), 1);
            Click(Cell(10, 1), 2);
            // The HUD's money text must match the lowered amount with no extra frames run for it.
            Assert.True(wallet.MoneyAmount < money);
            Assert.Equal(wallet.MoneyAmount.Money(), info.MoneyText.text);

            // With the fast speed on, the loop below is capped at 2000 frames of 0.25 s, which is
            // 500 seconds of engine time, and it stops as soon as the first cycle balance is
            // recorded.
            time.Time25();
            // A quarter of a second a frame, until the hour's cycle ends.
            for (int i = 0; i < 2000 && wallet.CycleBalancesHistory.Count == 0; i++)
            {
                EngineLoop.Frame(0.25f);
            }
            // Single fails if more than one cycle has closed, so the report read below is for the
            // cycle in which the branch was bought.
            CycleBalance cycle = wallet.CycleBalancesHistory.Single();
            Assert.Equal(cycle.OperationalTurnover.Money(), info.EndlessScoreText.text);
            Assert.True(info.UnseenCycleReportBadge.activeSelf);
            HoverPanel hover = Object.FindObjectOfType<GameController>().HoverPanel;
            // PointerMove returns the object under the pointer. Asserting that it is the endless
            // score text makes sure no other element takes the hover.
            Assert.Equal(info.EndlessScoreText.gameObject, EventSystem.PointerMove(info.EndlessScoreText.transform.position));
            // Once the hover panel is active, two more frames let the cycle report fill its fields
            // before they are read.
            EngineLoop.RunUntil(() => hover.Panel.activeSelf, 600);
            EngineLoop.Run(2);
            CycleReport report = hover.CustomContentHolder.GetComponentInChildren<CycleReport>();
            Assert.Equal($"#{cycle.Cycle}", report.PreviousCycle.text);
            Assert.Equal(StringUtils.MoneyDelta(cycle.Building), report.Building.PreviousBalance.text);
            // A nonzero building delta shows that the earlier purchase was counted in this cycle.
            Assert.NotEqual("0", report.Building.PreviousBalance.text);
            // Showing the report on hover clears the unseen-report badge.
            Assert.False(info.UnseenCycleReportBadge.activeSelf);
        }

        [Fact]
        public void ThePointsShowTheTrainsToDispatchTheResearchPointsAndTheWaveCounter()
        {
            Boot();
            Play(Storage.Main, "two-stations");
            var points = Object.FindObjectOfType<PointsInfo>();
            EngineLoop.Run(2);
            Assert.True(points.TrainsToDispatch.gameObject.activeInHierarchy);
            Assert.False(points.ResearchCost.gameObject.activeInHierarchy);
            Assert.False(points.WavesCounterContent.activeSelf);
            // The trains-to-dispatch count is printed with plain ToString, unlike the formatted
            // score texts.
            Assert.Equal(Ctx.Deps.Timetable.TrainsToDispatchCount().ToString(), points.TrainsToDispatch.Number.text);

            Next(() => PlayText(GameButtonsTests.EconomyLevel));
            points = Object.FindObjectOfType<PointsInfo>();
            var wallet = (CryptoCurrencyWallet)Ctx.Deps.GameControllers.Wallet;
            Assert.True(points.ResearchCost.Primary.Number.gameObject.activeInHierarchy);
            Assert.False(points.TrainsToDispatch.gameObject.activeInHierarchy);
            Assert.Equal("0", points.ResearchCost.Primary.Number.text);
            // A contract train run on time pays its points this way.
            wallet.AddResearchPointsPrimary(3);
            // Two frames let the points widget pick up the new balance, so the text goes from "0"
            // to "3".
            EngineLoop.Run(2);
            Assert.Equal("3", points.ResearchCost.Primary.Number.text);

            PlayerSettings.SetPlayedWavesOfChaos(true);
            Next(() => Play(Storage.Main, "prague-waves"));
            points = Object.FindObjectOfType<PointsInfo>();
            // On the waves level the points content is hidden and only the wave counter shows,
            // written as the current ordinal over 10.
            Assert.False(points.Content.activeSelf);
            Assert.True(points.WavesCounter.Number.gameObject.activeInHierarchy);
            Assert.Equal($"{WavesLevel.CurrentScript.WaveOrdinal}/10", points.WavesCounter.Number.text);
        }

        // Another level started from the one in play, once the old one has gone.
        private static void Next(System.Action start)
        {
            // The old controller is taken before start runs, while it is still the live one.
            GameController old = Object.FindObjectOfType<GameController>();
            start();
            // Unity's == treats a destroyed object as null, so this waits up to 600 frames for the
            // old level to be torn down. Without this wait, lookups could still find the old
            // level's objects.
            EngineLoop.RunUntil(() => old == null, 600);
            WaitForGame();
            EngineLoop.Run(2);
        }
    }
}
