/*
 * Edits the current level's rush hour wave onset phases and keeps each scheduled train's
 * WaveOnsetPhasePresence list aligned with the phase list, one flag per phase index. Every edit
 * changes the live phase list in place and raises WaveOnsetPhaseConfigurationChanged. AddPhase and
 * ChangePhaseOrder also raise WaveOnsetPhaseSelected with the new index, so views follow the moved
 * or added phase. ApplyWaveOnsetPhasesToTrains repairs mismatched lengths and seeds a default
 * phase when none exist. The phase list is fetched from the current level on every access rather
 * than cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using DG.Tweening;
using Game.Level;
using static Game.LevelStorage.LevelContent;
using Game.Train;
using UnityEngine;
using static Extensions.DelegateExtensions;

namespace Game.LevelEditor.RushHour
{
    public class WaveOnsetConfigController : Controller.AbstractController,
        IWaveOnsetConfigController
    {
        /// <summary>
        /// A new phase starts at 4 minutes and intensity 80.
        /// </summary>
        private readonly TimeSpan defaultOnsetDuration = TimeSpan.FromMinutes(4);
        private const int defaultOnsetIntensity = 80;

        /// <summary>
        /// Durations wrap within 1 minute to 1 hour. The increment is kept as a double in minutes
        /// (1.0) because it is added directly to the minutes-based duration field.
        /// </summary>
        private readonly TimeSpan minPhaseDuration = TimeSpan.FromMinutes(1);
        private readonly TimeSpan maxPhaseDuration = TimeSpan.FromHours(1);
        private readonly double phaseDurationIncrement = TimeSpan.FromMinutes(1).TotalMinutes;

#pragma warning disable CS0067
        public event IWaveOnsetConfigController.WaveOnsetPhaseSelectedHandler WaveOnsetPhaseSelected;

        public void TriggerWaveOnsetPhaseSelected(int dataIndexClicked)
        {
            WaveOnsetPhaseSelected?.SafeInvoke(dataIndexClicked);
        }

        public event IWaveOnsetConfigController.WaveOnsetPhaseConfigurationChangedHandler
            WaveOnsetPhaseConfigurationChanged;

#pragma warning restore CS0067

        public void TriggerWaveOnsetPhaseConfigurationChanged()
        {
            WaveOnsetPhaseConfigurationChanged?.SafeInvoke();
        }

        /// <summary>
        /// Re-read on every access, so it is null when no level is loaded.
        /// </summary>
        private List<WaveOnsetPhase> waveOnsetPhases =>
            Deps.LevelController.CurrentLevel?.RushHourConfiguration.waveOnsetPhases;

        public void AddPhase()
        {
            // The new phase goes at the end, and a true flag is appended to each train so every
            // train takes part by default and lengths stay matched. Trains with a null presence
            // list are skipped.
            waveOnsetPhases.Add(new WaveOnsetPhase(defaultOnsetDuration, defaultOnsetIntensity));
            Deps.Timetable.GetScheduledTrains()
                .ForEach(train =>
                {
                    train.WaveOnsetPhasePresence?.Add(true);
                });

            TriggerWaveOnsetPhaseConfigurationChanged();
            TriggerWaveOnsetPhaseSelected(waveOnsetPhases.Count - 1);
        }

        public void ChangePhaseOrder(WaveOnsetPhase phaseToMove, int direction)
        {
            // With one phase or none there is nothing to swap.
            if (waveOnsetPhases.Count <= 1) return;

            var currentIndex = waveOnsetPhases.IndexOf(phaseToMove);
            // The direction must be -1 or 1. Moving the first phase up or the last phase down also
            // falls through to default and throws; for example, with 3 phases, index 2 with +1
            // throws.
            switch (direction)
            {
                case -1 when currentIndex != 0:
                    // Remove then insert at the neighbouring index. For example, moving B in
                    // [A,B,C] by -1 leaves [A,C], then inserts at 0 to give [B,A,C].
                    waveOnsetPhases.Remove(phaseToMove);
                    waveOnsetPhases.Insert(currentIndex - 1, phaseToMove);
                    TriggerWaveOnsetPhaseSelected(currentIndex - 1);
                    break;
                case 1 when currentIndex != waveOnsetPhases.Count - 1:
                    waveOnsetPhases.Remove(phaseToMove);
                    waveOnsetPhases.Insert(currentIndex + 1, phaseToMove);
                    TriggerWaveOnsetPhaseSelected(currentIndex + 1);
                    break;
                default:
                    throw new Exception("Received invalid direction");
            }

            // Swaps each train's flags at the old and new index, using currentIndex from before
            // the move, so the flags travel with the moved phase.
            Deps.Timetable.GetScheduledTrains()
                .ForEach(train =>
                {
                    (train.WaveOnsetPhasePresence[currentIndex], train.WaveOnsetPhasePresence[currentIndex + direction]) =
                        (train.WaveOnsetPhasePresence[currentIndex + direction], train.WaveOnsetPhasePresence[currentIndex]);
                });

            TriggerWaveOnsetPhaseConfigurationChanged();
        }

        public void ChangePhaseDuration(WaveOnsetPhase phaseToChange, int durationChange)
        {
            if (waveOnsetPhases.Count < 1) return;
            // A positive change adds one minute and wraps from 60 or more to 1; a negative change
            // subtracts one minute and wraps from 1 or less to 60. Zero changes nothing but still
            // raises the event. For example, 60 min +1 gives 1 min, and 4 min -1 gives 3 min.
            if (durationChange > 0)
                if (phaseToChange.Duration >= maxPhaseDuration)
                    phaseToChange.duration = minPhaseDuration.TotalMinutes;
                else
                    phaseToChange.duration += phaseDurationIncrement;
            else if (durationChange < 0)
                if (phaseToChange.Duration <= minPhaseDuration)
                    phaseToChange.duration = maxPhaseDuration.TotalMinutes;
                else
                    phaseToChange.duration -= phaseDurationIncrement;

            TriggerWaveOnsetPhaseConfigurationChanged();
        }

        public void ChangePhaseIntensity(WaveOnsetPhase phaseToChange, int intensityChange)
        {
            if (waveOnsetPhases.Count < 1) return;
            // Intensity steps by 10 between 0 and 100 and wraps at the ends. For example, 90 goes
            // to 100 and then to 0, and 0 going down becomes 100.
            if (intensityChange > 0)
                if (phaseToChange.intensity >= 100)
                    phaseToChange.intensity = 0;
                else
                    phaseToChange.intensity += 10;
            else if (intensityChange < 0)
                if (phaseToChange.intensity <= 0)
                    phaseToChange.intensity = 100;
                else
                    phaseToChange.intensity -= 10;

            TriggerWaveOnsetPhaseConfigurationChanged();
        }

        public void RemovePhase(WaveOnsetPhase phase)
        {
            // The index is found before anything is removed, so each train drops the matching
            // flag. The phase must be in the list; otherwise IndexOf gives -1 and RemoveAt throws.
            var indexToRemove = waveOnsetPhases.IndexOf(phase);
            Deps.Timetable.GetScheduledTrains()
                .ForEach(train =>
                {
                    train.WaveOnsetPhasePresence.RemoveAt(indexToRemove);
                });
            waveOnsetPhases.Remove(phase);

            TriggerWaveOnsetPhaseConfigurationChanged();
        }

        public void ResetToDefault()
        {
            // After clearing, AddPhase adds one default phase and gives each non-null presence
            // list a single true entry.
            waveOnsetPhases.Clear();
            Deps.Timetable.GetScheduledTrains()
                .ForEach(train => { train.WaveOnsetPhasePresence?.Clear(); });
            AddPhase();
        }

        public void ApplyWaveOnsetPhasesToTrains()
        {
            // A null current level also returns here, because null never equals RushHour.
            if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.RushHour) return;
            // A null or empty phase list is replaced by a single default phase.
            if (Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases.IsNullOrEmpty())
            {
                if (Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases == null)
                    Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases = new List<WaveOnsetPhase>();
                ResetToDefault();
            }
            var phaseCount = Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases.Count;

            Deps.Timetable.GetScheduledTrains()
                .ForEach(train =>
                {
                    // A null list gets capacity phaseCount and is then padded by the branch below.
                    if (train.WaveOnsetPhasePresence == null)
                        train.WaveOnsetPhasePresence = new List<bool>(phaseCount);

                    if (train.WaveOnsetPhasePresence.Count == phaseCount)
                        return; // all match

                    // Short lists are padded with true at the end. For example, with 3 phases and
                    // 1 entry, i = 2 and i = 3 each append, giving [x, true, true].
                    if (train.WaveOnsetPhasePresence.Count == 0 ||
                        train.WaveOnsetPhasePresence.Count < phaseCount)
                    {
                        for (var i = 1; i <= phaseCount; i++)
                            if (train.WaveOnsetPhasePresence.Count < i)
                                train.WaveOnsetPhasePresence.Add(true);
                        return;
                    }

                    // Long lists are trimmed from the end. For example, 5 entries with 3 phases
                    // calls RemoveRange(3, 2).
                    if (train.WaveOnsetPhasePresence.Count > phaseCount)
                        train.WaveOnsetPhasePresence.RemoveRange(phaseCount,
                            train.WaveOnsetPhasePresence.Count - phaseCount);
                });
        }
    }
}
