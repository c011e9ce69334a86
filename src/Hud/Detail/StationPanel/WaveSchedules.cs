/*
 * Lists the distinct routes starting at the selected station in the current wave, one row per
 * station sequence. RoutesToDisplay filters the repository's trains and removes duplicates.
 * upToDateTrainsForWave records which wave ordinal the cached list belongs to (-1 means stale).
 * GetItems and OnUiUpdate compare it with the running wave to decide when to rebuild. SetItem then
 * gathers, for each row, every train with the same route and hands that list to the WaveSchedule
 * row.
 */
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using Game.Level;
using Game.Level.Waves;
using Game.Train;
using UnityEngine;
using UnityEngine.Localization.PropertyVariants;

namespace Game.Hud.Detail.StationPanel
{
    public class WaveSchedules : AbstractListPanel<Train.Train, WaveSchedule>
    {
        public WaveSchedule WaveSchedule;

        private Railroad.Station station;
        public Railroad.Station Station
        {
            get => station;
            set
            {
                // Null and same-station assignments are ignored and trigger no rebuild.
                if (value == null) return;
                if (value.Equals(station)) return;
                station = value;
        
                // invalidate cached train list that gets filled on a wave's start
                upToDateTrainsForWave = -1;
                UpdateNow(force: true);
            }
        }

        
        private IEnumerable<Train.Train> trainsForStationThisWave = new List<Train.Train>();
        private readonly List<Train.Train> uniqueTrainSchedulesForThisStation = new();
        /// <summary>
        /// Wave ordinal the cached unique list was built for; -1 forces a rebuild.
        /// </summary>
        private int upToDateTrainsForWave = -1;
        
        protected override void OnUiUpdate()
        {
            // When there is no wave script, the lifted comparison with null is false, so nothing
            // is forced.
            if (upToDateTrainsForWave < WavesLevel.CurrentScript?.WaveOrdinal)
            {
                UpdateNow(force: true);
            }
        }
        
        
        protected override IList<Train.Train> GetItems()
        {
            if (WavesLevel.CurrentScript == null)
                return new List<Train.Train>();
        
            if (upToDateTrainsForWave != WavesLevel.CurrentScript?.WaveOrdinal)
            {
                return RoutesToDisplay();
            }

            return uniqueTrainSchedulesForThisStation;
        }

        /// <summary>
        /// we need to find all unique trains, which means we group trains, that leave
        /// the station multiple times and are the exact same train.
        ///
        /// problem: the schedules need to be the same exactly, no way around it. we cannot really generate a Schedule
        /// from each train and compare it. We can only display the same train multiple times!
        /// </summary>
        private IList<Train.Train> RoutesToDisplay()
        {
            if (WavesLevel.CurrentScript == null || station == null)
                return new List<Train.Train>();
        
            // Lazy LINQ query: every enumeration, including the one in SetItem, runs the filter
            // again against the repository's current trains.
            trainsForStationThisWave = Context.Ctx.Deps.TrainRepository.Trains.Where(train =>
            {
                // Keeps non-prototype trains of the current wave whose first scheduled stop is
                // this station.
                if (!train.IsPrototype && train.OrdinalInContract == WavesLevel.CurrentScript.WaveOrdinal)
                {
                    return train.FirstScheduled.Station == station;
                }

                return false;
            });

            if (trainsForStationThisWave.IsNullOrEmpty())
            {
                // Stays stale so the next update tries again, for example when the wave's trains
                // appear later.
                upToDateTrainsForWave = -1;
                return new List<Train.Train>();
            }

            uniqueTrainSchedulesForThisStation.Clear();
            trainsForStationThisWave.ForEach(potentialDuplicateTrain =>
            {
                if (uniqueTrainSchedulesForThisStation.IsNullOrEmpty())
                {
                    uniqueTrainSchedulesForThisStation.Add(potentialDuplicateTrain);
                    return;
                }
            
                // Set when a stored train already has the same station sequence. Only trains with
                // no such match are added.
                var isUniqueSchedule = false;
                foreach (var uniqueTrain in uniqueTrainSchedulesForThisStation)
                {
                    // Routes are compared by the count and order of their stations only, not by
                    // their times. Example: A S→X→Y, B S→X→Y and C S→Z give the rows A and C.
                    if (uniqueTrain.ScheduledVisits.Count != potentialDuplicateTrain.ScheduledVisits.Count)
                    {
                        continue;
                    }

                    bool areTheSame = true;
                    for (int i = 0; i < potentialDuplicateTrain.ScheduledVisits.Count; i++)
                    {
                        if (potentialDuplicateTrain.ScheduledVisits[i].Station != uniqueTrain.ScheduledVisits[i].Station)
                        {
                            areTheSame = false;
                            break;
                        }
                    }
                
                    if (areTheSame)
                    {
                        isUniqueSchedule = true;
                        break;
                    }
                }
                
                if(!isUniqueSchedule)
                    uniqueTrainSchedulesForThisStation.Add(potentialDuplicateTrain);
            });

            upToDateTrainsForWave = WavesLevel.CurrentScript.WaveOrdinal;
        
            return uniqueTrainSchedulesForThisStation;
        }

        protected override WaveSchedule GetItemPrefab()
        {
            return WaveSchedule;
        }

        /// <summary>
        /// Builds the full group behind one row: every train in this wave's station list whose
        /// stations match the item's station by station, the item included. This must run before
        /// base.SetItem, because the row reads the group there.
        /// </summary>
        protected override void SetItem(WaveSchedule panelItem, Train.Train item, bool evenItem)
        {
            // find all the trains that have the exact same schedule as "item" to display the trains with schedule / trains with schedule
            List<Train.Train> trainsWithScheduleDesination = new List<Train.Train>();
            foreach (var train in trainsForStationThisWave)
            {
                if (train.ScheduledVisits.Count != item.ScheduledVisits.Count)
                {
                    continue;
                }

                bool areTheSame = true;
                for (int i = 0; i < train.ScheduledVisits.Count; i++)
                {
                    if (train.ScheduledVisits[i].Station != item.ScheduledVisits[i].Station)
                    {
                        areTheSame = false;
                        break;
                    }
                }
                
                if (areTheSame)
                {
                   trainsWithScheduleDesination.Add(train);
                }
            };
            
            panelItem.trainsWithSchedule = trainsWithScheduleDesination;
        
            base.SetItem(panelItem, item, evenItem);
        }
    }
}
