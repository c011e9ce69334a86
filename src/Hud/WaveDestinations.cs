/*
 * Lists one WaveDestination row per scheduled visit of the displayed train. DisplayTrain stores
 * the train and rebuilds; rows already under the holder are reused first and pooled rows cover the
 * rest. Rows are built only on DisplayTrain; Clear returns them to the pool and drops the train.
 */
using System.Collections.Generic;
using Game.Train;
using UnityEngine;
using Game.Schedule;

namespace Game.Hud
{
    public class WaveDestinations : MonoBehaviour
    {

        public WaveDestination WaveDestinationPrefab;
        public RectTransform WaveDestinationHolder;

        private readonly List<WaveDestination> waveDestinationList = new List<WaveDestination>();

        private Train.Train displayedTrain;

        public void DisplayTrain(Train.Train train)
        {
            this.displayedTrain = train;
            RecreateDestinations();
        }

        private void RecreateDestinations()
        {
            if (displayedTrain == null)
            {
                return;
            }

            ClearDestinations();
            // Example: 4 children and 6 visits bind all 4 and take 2 pooled rows; 4 children and 2
            // visits deactivate the other 2. A null visit also leaves its child inactive.
            var stationVisits = displayedTrain.ScheduledVisits.GetEnumerator();

            foreach (Transform destinationHolderChild in WaveDestinationHolder)
            {
                var waveDestination = destinationHolderChild.GetComponent<WaveDestination>();
                if (waveDestination == null)
                {
                    continue;
                }

                if (stationVisits.MoveNext() && stationVisits.Current != null)
                {
                    waveDestination.gameObject.SetActiveWithCheck(true);
                    waveDestination.SetDestination(stationVisits.Current, displayedTrain);

                    waveDestinationList.Add(waveDestination);
                }
                else
                {
                    waveDestination.gameObject.SetActiveWithCheck(false);
                }
            }

            while (stationVisits.MoveNext())
            {
                WaveDestination destination = WaveDestinationPrefab.GetPooledInstance<WaveDestination>(WaveDestinationHolder);

                destination.SetDestination(stationVisits.Current, displayedTrain);

                waveDestinationList.Add(destination);
            }

            stationVisits.Dispose();
        }

        public void Clear()
        {
            this.displayedTrain = null;

            foreach (var destination in waveDestinationList)
            {
                destination.ReturnToPool();
            }

            ClearDestinations();
        }

        /// <summary>
        /// Only forgets the rows; during a rebuild they are still under the holder and the child
        /// loop finds them again.
        /// </summary>
        private void ClearDestinations()
        {
            waveDestinationList.Clear();
        }
    }
}
