/*
 * Builds the item list for the train overview: waiting trains first, then trains on the board.
 * When sorting is enabled and researched, on-board trains are ordered by a chain of tie-breaks and
 * waiting trains by their first scheduled time; otherwise each group keeps the order given by
 * TrainSpawnController. CompareStopReasons is the building block for each stop-reason step.
 * Changing SortEnabled starts an asynchronous rebuild.
 */
using Game.Context;
using Game.Train;

namespace Game.Hud.Detail.Overview
{
    using System.Collections.Generic;
    using System.Linq;
    using TMPro;
    using Utils;
    using Level;
    using UnityEngine.Serialization;
    using System;

    public class OverviewTrainList : AbstractListPanel<Train.Train, OverviewTrainItem>
    {
        public TrainSpawnController TrainSpawnController;
        public LevelController LevelController;
        public OverviewTrainItem TrainItem;
        public TextMeshProUGUI ContractsHint;

        private bool sortEnabled;
        public bool SortEnabled
        {
            get => sortEnabled;
            set
            {
                // Rebuilds only on a real change, so repeated writes of the same value from
                // OverviewPanel cost nothing.
                if (value != sortEnabled)
                {
                    sortEnabled = value;
                    UpdateNowAsync();
                }
            }
        }

        protected override void OnShow()
        {
            base.OnShow();

            if (LevelController.CurrentLevel != null)
            {
                // Without a current level the hint keeps its previous visibility.
                ContractsHint.gameObject.SetActive(LevelController.CurrentLevel.LevelDefinition.ContractsEnabled);
            }
        }

        protected override IList<Train.Train> GetItems()
        {
            var l = new List<Train.Train>();

            l.AddRange(TrainSpawnController.WaitingTrains);

            // Copied to a list so the sort does not reorder the controller's own collection.
            var sortedTrains = TrainSpawnController.TrainsOnBoard.ToList();
            
            // The research is checked again here, so a stale SortEnabled cannot sort before the
            // research is done.
            if (SortEnabled && Deps.ResearchController.HasResearched(ResearchController.Research.OverviewSorting))
            {
                sortedTrains.Sort(((trainA, trainB) =>
                {
                    // trains that finished their schedule last
                    if (trainA.FinishedSchedule && !trainB.FinishedSchedule)
                    {
                        return 1;
                    }

                    if (trainB.FinishedSchedule && !trainA.FinishedSchedule)
                    {
                        return -1;
                    }

                    // trains that need attention are displayed first
                    if (trainA.IsAttentionNeeded() && !trainB.IsAttentionNeeded())
                    {
                        return -1;
                    }

                    if (!trainA.IsAttentionNeeded() && trainB.IsAttentionNeeded())
                    {
                        return 1;
                    }

                    // trains that are stopped at the semaphore AND are eligible (<- is not checked here)
                    int compare = CompareStopReasons(trainA, trainB, StopReason.Semaphore,
                        CompareByReportingNumber);
                    if (compare != 0)
                    {
                        return compare;
                    }

                    compare = CompareStopReasons(trainA, trainB, StopReason.AutoBlock, CompareByReportingNumber);
                    if (compare != 0)
                    {
                        return compare;
                    }

                    compare = CompareStopReasons(trainA, trainB, StopReason.TrackEnd, CompareByReportingNumber);
                    if (compare != 0)
                    {
                        return compare;
                    }

                    compare = CompareStopReasons(trainA, trainB, StopReason.IncompleteSchedule,
                        CompareByReportingNumber);
                    if (compare != 0)
                    {
                        return compare;
                    }

                    compare = CompareStopReasons(trainA, trainB, StopReason.UnfinishedTrial,
                        CompareByReportingNumber);
                    if (compare != 0)
                    {
                        return compare;
                    }

                    compare = CompareStopReasons(trainA, trainB, StopReason.DestinationCoachYard,
                        CompareByReportingNumber);
                    if (compare != 0)
                    {
                        return compare;
                    }

                    compare = CompareStopReasons(trainA, trainB, StopReason.Station,
                        (train1, train2) =>
                        {
                            // Within station stops, the earliest scheduled departure from the last
                            // visit comes first; a train with no last visit goes after, and if
                            // both lack one they tie.
                            if (train1.LastVisited == null)
                            {
                                return train2.LastVisited == null ? 0 : 1;
                            }

                            if (train2.LastVisited == null)
                            {
                                return -1;
                            }

                            return TimeSpan.Compare(train1.LastVisited.To, train2.LastVisited.To);
                        });
                    if (compare != 0)
                    {
                        return compare;
                    }

                    // check stop reasons count
                    compare = -trainA.StopReasons.Count.CompareTo(trainB.StopReasons.Count);
                    if (compare != 0)
                    {
                        return compare;
                    }

                    // Final tie-break by reporting number, compared ordinally so the result does
                    // not depend on culture.
                    return String.Compare(trainA.ReportingNumber, trainB.ReportingNumber,
                        StringComparison.Ordinal);
                }));

                // Only waiting trains are sorted here, by their first scheduled arrival, and they
                // stay ahead of every on-board train.
                l.Sort(((trainA, trainB) =>
                    TimeSpan.Compare(trainA.FirstScheduled.From, trainB.FirstScheduled.From)));
            }

            l.AddRange(sortedTrains);

            return l;
        }

        protected override OverviewTrainItem GetItemPrefab()
        {
            return TrainItem;
        }

        private int CompareByReportingNumber(Train.Train trainA, Train.Train trainB)
        {
            return String.Compare(trainA.ReportingNumber, trainB.ReportingNumber,
                StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns -1 when only trainA has the reason, 1 when only trainB has it, and 0 when
        /// neither has it. When both have it, otherCompare decides the order, so a reason shared by
        /// both does not end the chain early.
        /// </summary>
        private int CompareStopReasons(Train.Train trainA, Train.Train trainB, StopReason stopReason,
            Func<Train.Train, Train.Train, int> otherCompare)
        {
            var trainAContains = trainA.StopReasons.Contains(stopReason);
            var trainBContains = trainB.StopReasons.Contains(stopReason);
            if (trainAContains && trainBContains)
            {
                return otherCompare(trainA, trainB);
            }

            if (trainAContains)
            {
                return -1;
            }

            if (trainBContains)
            {
                return 1;
            }

            return 0;
        }
    }
}
