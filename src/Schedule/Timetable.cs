/*
 * Holds the level's trains that are still waiting to be prepared, and registers each one with the
 * train repository when it is added or set. The list is kept sorted lazily by PrepareTime, latest
 * first: changes clear the sorted flag, and EnsureSorted re-sorts before each ordered read, so the
 * earliest train sits at the end where it can be popped cheaply.
 * RetrieveAndRemoveNextTrainToPrepare pops due trains one at a time, and RewindToTime drains all
 * that are due. Cancellation helpers also drop trains from the repository, while
 * RemoveSpawnedTrain only takes a train off the schedule. SavedTimetable persists the list as
 * train references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Level;
using Game.Train;
using UnityEngine;

namespace Game.Schedule
{
    public class Timetable : Controller.AbstractController, ITimetable
    {
        private List<Train.Train> scheduledTrains = new List<Train.Train>();
        private TimeSpan? LastDispatched;
        /// <summary>
        /// True only while the list order matches descending PrepareTime. Adding, setting, clearing
        /// and loading all reset it.
        /// </summary>
        private bool sorted;

        /// <summary>
        /// Under rush-hour scoring, the train gets one true flag per wave onset phase, appended to
        /// its existing list or to a new one. With 3 phases, a null list becomes [true, true,
        /// true], and [false] becomes [false, true, true, true].
        /// </summary>
        public void AddTrain(Train.Train train)
        {
            scheduledTrains.Add(train);
            Deps.TrainRepository.AddTrain(train);
            sorted = false;
            if (this.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                train.WaveOnsetPhasePresence ??= new List<bool>();
                for (int i = 1;
                    i <= (this.Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases?.Count ?? 0);
                    i++)
                {
                    train.WaveOnsetPhasePresence.Add(true);
                }
            }
        }

        public void RemoveTrainsByContract(Contract.Contract contract)
        {
            // Matches are gathered into a set first, so RemoveAll does hash lookups and the same
            // set can then be removed from the repository. Trains for the contract that are still
            // waiting at the spawn controller are removed there and from the repository too.
            HashSet<Train.Train> trainsToCancel = new HashSet<Train.Train>(scheduledTrains.Where(train => Equals(train.Contract, contract)));
            scheduledTrains.RemoveAll(trainsToCancel.Contains);
            IEnumerable<Train.Train> trainsToCancelFromSpawn = Deps.GameControllers.TrainSpawnController.RemoveWaitingByContract(contract);
            Deps.TrainRepository.RemoveAll(trainsToCancel);
            Deps.TrainRepository.RemoveAll(trainsToCancelFromSpawn);
        }

        public void RewindToTime(TimeSpan timeOfDay)
        {
            // Discards every train whose prepare time is before timeOfDay, without returning them.
            // The loop stops at the first train that is not yet due.
            Train.Train byPass;
            do
            {
                byPass = RetrieveAndRemoveNextTrainToPrepare(timeOfDay);
            } while (byPass != null);
        }

        public Train.Train RetrieveAndRemoveNextTrainToPrepare(TimeSpan timeOfDay)
        {
            if (scheduledTrains.Count == 0)
                return null;
            
            EnsureSorted();
            Train.Train train = scheduledTrains.Last();
            // The comparison is strict. A train preparing at 08:00 is not returned for timeOfDay
            // 08:00, but it is returned for 08:01.
            if (train.PrepareTime.CompareTo(timeOfDay) >= 0)
                return null;
            
            // The earliest train is the last element, so removing it shifts nothing.
            scheduledTrains.RemoveAt(scheduledTrains.Count - 1);
            return train;
        }

        public IEnumerable<Train.Train> GetNextTrainToPrepare(int num = 3)
        {
            EnsureSorted();
            // Reversed so the earliest trains come first, up to num of them.
            return scheduledTrains.AsEnumerable().Reverse().Take(num);
        }

        public IEnumerable<Train.Train> ByContract(Contract.Contract contract)
        {
            EnsureSorted();
            // Trains without a contract never match.
            return scheduledTrains.Where(scheduledTrain => scheduledTrain.Contract != null && scheduledTrain.Contract.Equals(contract));
        }

        public void Clear()
        {
            scheduledTrains.Clear();
            sorted = false;
        }

        public void SetTrains(IEnumerable<Train.Train> levelScheduledTrains)
        {
            // Copies the given sequence into a new list and registers each train with the
            // repository.
            scheduledTrains = new List<Train.Train>(levelScheduledTrains);
            scheduledTrains.ForEach(Deps.TrainRepository.AddTrain);
            sorted = false;
        }

        private void EnsureSorted()
        {
            if (sorted) return;
            
            scheduledTrains.Sort((t1, t2) => t2.PrepareTime.CompareTo(t1.PrepareTime));
            sorted = true;
        }

        /// <summary>
        /// Sum of still-scheduled trains, trains in the repository that are on board, and trains
        /// waiting at the spawn controller.
        /// </summary>
        public int TrainsToDispatchCount()
        {
            return scheduledTrains.Count + Deps.TrainRepository.Trains.Count(train => train.OnBoard) +
                   Deps.GameControllers.TrainSpawnController.WaitingTrains.Count();
        }

        public List<Train.Train> GetScheduledTrains()
        {
            return new List<Train.Train>(scheduledTrains);
        }
        
        /// <summary>
        /// Returns the live list. Changes made through it do not touch the sorted flag.
        /// </summary>
        public List<Train.Train> GetScheduledTrainsNoCopy()
        {
            return scheduledTrains;
        }

        public int GetScheduledTrainsCount()
        {
            return scheduledTrains.Count;
        }

        public IEnumerable<Train.Train> GetScheduledTrainsEnumerable()
        {
            return scheduledTrains.AsEnumerable();
        }
        
        public void RemoveCancelledTrain(Train.Train train)
        {
            scheduledTrains.Remove(train);
            Deps.TrainRepository.Remove(train);
        }

        /// <summary>
        /// A train with fewer than two scheduled visits is removed as cancelled. The trains are
        /// collected first so the list is not changed while ForEach walks it.
        /// </summary>
        public void RemovePlatformlessTrains()
        {
            List<Train.Train> trainsToRemove = new List<Train.Train>();
            scheduledTrains.ForEach(train =>
            {
                if (train.ScheduledVisits.Count < 2)
                {
                    trainsToRemove.Add(train);
                }
            });
            trainsToRemove.ForEach(train =>
            {
                RemoveCancelledTrain(train);
            });
        }

        public void RemoveSpawnedTrain(Train.Train train)
        {
            scheduledTrains.Remove(train);
        }

        /// <summary>
        /// Clears every visit's platform so trains may use any platform. The Platform setter
        /// refreshes each visit's cached text.
        /// </summary>
        public void ConvertTrainsToWavesSchedule()
        {
            scheduledTrains.ForEach(train =>
            {
                train.ScheduledVisits.ForEach(visit => visit.Platform = null);
            });
        }

        /// <summary>
        /// Span from the earliest first-visit start to the latest last-visit end across all
        /// scheduled trains. With one train at 08:00–09:00 and another at 08:30–10:15, the result
        /// is 2h15m. An empty timetable gives zero.
        /// </summary>
        public TimeSpan Duration()
        {
            if (scheduledTrains.Count == 0) return TimeSpan.Zero;
            TimeSpan? earliest = null;
            TimeSpan? latest = null;
            foreach (var train in scheduledTrains)
            {
                if (earliest == null || earliest > train.FirstScheduled.From) {
                    earliest = train.FirstScheduled.From;
                }

                if (latest == null || latest < train.LastScheduled.To)
                {
                    latest = train.LastScheduled.To;
                }
            }

            return latest.Value - earliest.Value;
        }
        
        [Serializable]
        public class SavedTimetable
        {
            private readonly int dispatchedIdx;
            private readonly List<Train.Train.SavedTrainReference> scheduledTrains;
            private readonly TimeSpan? lastDispatched;

            private SavedTimetable()
            {
            }

            public SavedTimetable(Timetable timetable)
            {
                // Stores references instead of train objects.
                this.scheduledTrains = timetable.scheduledTrains.Select(train => new Train.Train.SavedTrainReference(train)).ToList();
                this.lastDispatched = timetable.LastDispatched;
            }

            public void Load(Timetable timetable)
            {
                // References that load as null are dropped. The list is then sorted straight away
                // so it is ready for ordered reads.
                timetable.scheduledTrains = scheduledTrains.Select(reference => reference.Load()).Where(Utils.ObjectUtils.NotNull).ToList();
                timetable.sorted = false;
                timetable.EnsureSorted();
                timetable.LastDispatched = this.lastDispatched;
            }
        }

    }
}
