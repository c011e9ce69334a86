/*
 * Drives the in-level points panel and, on each UI refresh, picks which counter is visible from
 * the current level's scoring model: trains left to dispatch for Score, the wallet's research
 * points for Economy, and a wave counter for RushHour. Awake zeroes the displays first, and
 * OnUiUpdate keeps the panel hidden until the game controller has loaded and a level exists.
 */
using Game.Controller;
using Game.Hud;
using Game.Level;
using Game.Level.Waves;
using Game.Schedule;
using System;
using UnityEngine;

namespace Game
{
    public class PointsInfo : AbstractUiView
    {
        public ResearchCost ResearchCost;
        public TrainWithNumber TrainsToDispatch;
        public TrainWithNumber WavesCounter;
        public GameObject WavesCounterContent;
        public GameObject Content;
        public Timetable Timetable;
        public GameController GameController;
        public Score.CryptoCurrencyWallet Wallet;

        protected override void Awake()
        {
            base.Awake();
            // Starts both counters at zero so no stale number shows before the first update with a
            // level.
            TrainsToDispatch.SetNumber(0, true);
            ResearchCost.SetResearchCost(0, 0, false, false);
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();

            // Returns early while loading or between levels, so the level definition below is read
            // only when a current level exists.
            if (!GameController.Loaded || GameController.LevelController.CurrentLevel == null)
            {
                Content.gameObject.SetActive(false);
                return;
            }

            // Each case sets the visibility of the panels it uses, because the same objects
            // persist between updates; a scoring model with no case keeps the previous update's
            // visibility and values.
            switch (GameController.LevelController.CurrentLevel.LevelDefinition.ScoringModel)
            {
                case ScoringModel.None:
                    Content.gameObject.SetActive(false);
                    WavesCounterContent.SetActive(false);
                    break;
                case ScoringModel.Score:
                    Content.gameObject.SetActive(true);
                    ResearchCost.gameObject.SetActive(false);
                    TrainsToDispatch.gameObject.SetActive(true);
                    WavesCounterContent.SetActive(false);
                    TrainsToDispatch.SetNumber(Timetable.TrainsToDispatchCount(), false);
                    break;
                case ScoringModel.Economy:
                    Content.gameObject.SetActive(true);
                    ResearchCost.gameObject.SetActive(true);
                    TrainsToDispatch.gameObject.SetActive(false);
                    WavesCounterContent.SetActive(false);
                    ResearchCost.SetResearchCost(Wallet.ResearchPointsPrimary, Wallet.ResearchPointsSecondary, false, false);
                    break;
                case ScoringModel.RushHour:
                    Content.gameObject.SetActive(false);
                    WavesCounterContent.SetActive(true);
                    // Shows the current wave out of a fixed 10, so ordinal 3 gives 3/10; the
                    // ordinal comes from the static WavesLevel.CurrentScript, not from a field of
                    // this view.
                    WavesCounter.SetText(String.Format("{0}/{1}", WavesLevel.CurrentScript.WaveOrdinal, 10));
                    break;
            }
        }
    }
}
