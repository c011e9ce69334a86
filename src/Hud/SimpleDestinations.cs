/*
 * Lists the displayed train's scheduled visits as SimpleDestination rows under a holder and keeps
 * their states current. DisplayTrain, or a change of the colored station sign setting, marks the
 * view dirty. The next OnUiUpdate then rebinds the rows, reusing existing children before spawning
 * pooled ones. Every update, each row gets a state from its index relative to the next visit and
 * the next dispatching visit. Clear returns the rows to the pool.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Controller;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class SimpleDestinations : AbstractUiView
    {
        public SimpleDestination SimpleDestinationPrefab;

        public RectTransform SimpleDestinationHolder;

        private readonly List<SimpleDestination> simpleDestinationList = new List<SimpleDestination>();
        private Train.Train displayedTrain;
        /// <summary>
        /// Set when the train or the colored-sign setting changes; the next UI update rebuilds the
        /// rows and clears it.
        /// </summary>
        private bool dirty;
        
        /// <summary>
        /// When true, middle rows far from the dispatching position are hidden, and the ones two
        /// steps away become Omitted markers.
        /// </summary>
        private bool showMinimalSchedule = true;
        private bool coloredBackground;

        protected override void OnEnable()
        {
            base.OnEnable();
            Deps.EventManager.InterfaceConfigurationChanged += InterfaceConfigurationChanged;
            InterfaceConfigurationChanged();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Deps.EventManager.InterfaceConfigurationChanged -= InterfaceConfigurationChanged;
        }

        /// <summary>
        /// Called once on enable to sync and then on each configuration event. Only a real change
        /// forces a rebuild, e.g. false to true; a repeated true does nothing.
        /// </summary>
        private void InterfaceConfigurationChanged()
        {
            bool oldValue = coloredBackground;
            coloredBackground = Deps.InterfaceController.ColoredStationSigns;
            if (oldValue != coloredBackground)
            {
                dirty = true;
            }
        }

        /// <summary>
        /// The same train is ignored, so calling this every frame causes no rebuild. Null is
        /// stored, but OnUiUpdate then skips all work.
        /// </summary>
        public void DisplayTrain(Train.Train train)
        {
            if (displayedTrain == train)
            {
                return;
            }
            displayedTrain = train;
            dirty = true;
        }

        /// <summary>
        /// Rebuilds before assigning states, so states land on rows bound to the current schedule.
        /// </summary>
        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            if (displayedTrain == null)
            {
                return;
            }
            if (dirty)
            {
                RecreateDestinations();
                dirty = false;
            }
            UpdateDestinationState();
        }

        private void UpdateDestinationState()
        {
            var scheduledVisitsEnumerator = displayedTrain.ScheduledVisits.GetEnumerator();
            var nextVisit = displayedTrain.NextStationVisit();
            var nextVisitForDispatching = displayedTrain.NextStationVisitForDispatching();
            // With no next visit the index is Count, one past the end. For example, with 5 visits
            // it is 5, so no row matches it and row 4 becomes Current or Previous.
            int nextVisitIdx = nextVisit == null ? displayedTrain.ScheduledVisits.Count : displayedTrain.ScheduledVisits.IndexOf(nextVisit);
            int nextVisitForDispatchingIdx = nextVisitForDispatching == null ? displayedTrain.ScheduledVisits.Count : displayedTrain.ScheduledVisits.IndexOf(nextVisitForDispatching);

            // True only when a last actual visit exists and has not departed; no actual visits
            // gives false.
            bool inStation = displayedTrain.ActualVisits.LastOrDefault()?.Departed == false;
            int idx = -1;
            
            foreach (Transform childTransform in SimpleDestinationHolder)
            {
                // Counts every child, including ones without a SimpleDestination, so such children
                // shift the indexes of the rows after them.
                idx++;
                
                SimpleDestination destination = childTransform.GetComponent<SimpleDestination>();
                if (destination == null)
                {
                    continue;
                }
                scheduledVisitsEnumerator.MoveNext();

                // The first matching check wins. Rows past the schedule end are hidden, the
                // next-visit row and the one before it show the train's position, and the first
                // and last rows stay General. Middle rows depend on the window around the
                // dispatching index; with that index at 5, rows 4 to 6 are General, rows 3 and 7
                // Omitted, and the others Hidden.
                void SetState()
                {
                    //hidden in case of extending schedule by another station visit and even as a nonintelligent train
                    if (idx >= displayedTrain.ScheduledVisits.Count())
                    {
                        destination.State = SimpleDestination.DestinationState.Hidden;
                        return;
                    }
                    
                    if (idx == nextVisitIdx)
                    {
                        // In a station the row before is Current, so the next row stays plain;
                        // while the train travels, it is marked Next.
                        destination.State =  inStation ? SimpleDestination.DestinationState.General : SimpleDestination.DestinationState.Next;
                        return;
                    }
                    if (idx == nextVisitIdx - 1)
                    {
                        destination.State =  inStation ? SimpleDestination.DestinationState.Current : SimpleDestination.DestinationState.Previous;
                        return;
                    }
                    if (idx == 0)
                    {
                        destination.State = SimpleDestination.DestinationState.General;
                        return;
                    }
                    if (idx == displayedTrain.ScheduledVisits.Count - 1)
                    {
                        destination.State = SimpleDestination.DestinationState.General;
                        return;
                    }

                    if (showMinimalSchedule)
                    {
                        if (idx > nextVisitForDispatchingIdx - 2 && idx < nextVisitForDispatchingIdx + 2)
                        {
                            destination.State = SimpleDestination.DestinationState.General;
                            return;
                        }
                        if (idx == nextVisitForDispatchingIdx - 2)
                        {
                            destination.State = SimpleDestination.DestinationState.Omitted;
                            return;
                        }
                        if (idx == nextVisitForDispatchingIdx + 2)
                        {
                            destination.State = SimpleDestination.DestinationState.Omitted;
                            return;
                        }
                    }
                     // Outside the window a middle row is hidden under the minimal schedule;
                     // otherwise every middle row is General.
                     destination.State = showMinimalSchedule ? SimpleDestination.DestinationState.Hidden : SimpleDestination.DestinationState.General;
                }
                SetState();
                destination.RefreshByState();
            }
        }

        /// <summary>
        /// Binds rows to visits in order, reusing holder children first and spawning pooled rows
        /// only for the visits left over. One enumerator is shared by both loops, so spawning
        /// resumes at the first visit no existing child took. Children beyond the schedule are
        /// deactivated, not destroyed, so they can be reused.
        /// </summary>
        private void RecreateDestinations()
        {
            if (displayedTrain == null)
            {
                return;
            }
            // Only forgets the tracked list; the children stay under the holder and are picked up
            // by the reuse loop below.
            ClearDestinations();

            IEnumerator<StationVisit> scheduledVisitsEnumerator = displayedTrain.ScheduledVisits.GetEnumerator();

            // Reuse existing simple destinations
            foreach (Transform childTransform in SimpleDestinationHolder)
            {
                SimpleDestination simpleDestination = childTransform.GetComponent<SimpleDestination>();
                if (simpleDestination == null)
                {
                    continue;
                }

                if (scheduledVisitsEnumerator.MoveNext() && scheduledVisitsEnumerator.Current != null)
                {
                    simpleDestination.gameObject.SetActiveWithCheck(true);
                    simpleDestination.SetDestination(scheduledVisitsEnumerator.Current, displayedTrain);
                    simpleDestinationList.Add(simpleDestination);
                }
                else
                {
                    simpleDestination.gameObject.SetActiveWithCheck(false);
                }
            }

            // If we need more simple destinations, spawn them
            while (scheduledVisitsEnumerator.MoveNext())
            {
                SimpleDestination newDestination = 
                    SimpleDestinationPrefab.GetPooledInstance<SimpleDestination>(SimpleDestinationHolder);
                newDestination.SetDestination(scheduledVisitsEnumerator.Current, displayedTrain);
                simpleDestinationList.Add(newDestination);
            }
            scheduledVisitsEnumerator.Dispose();
        }

        /// <summary>
        /// Forgets the train as well, so a later DisplayTrain with any train, even the same one,
        /// marks the view dirty again.
        /// </summary>
        public void Clear()
        {
            displayedTrain = null;
            foreach(var item in simpleDestinationList)
            {
                item.ReturnToPool();
            }
            ClearDestinations();
        }

        private void ClearDestinations()
        {
            simpleDestinationList.Clear();
        }
    }
}
