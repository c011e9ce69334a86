/*
 * Shows a scrolling row of Destination entries for a running train, a prototype train or a
 * contract. A private Viewable turns each of these sources into a sequence of visit viewables.
 * DisplayTrain or DisplayContract picks the Viewable and rebuilds the rows, reusing Destination
 * children already under DestinationHolder before taking pooled instances. Every Update moves the
 * viewable's highlight, picks the row to scroll to and starts a smooth horizontal scroll when that
 * row changes. It also copies the focus station and rebuilds the rows when the viewable reports a
 * change. Clear returns the rows to the pool and forgets the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Railroad;
using Game.Schedule;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class Destinations : MonoBehaviour
    {

        /// <summary>
        /// Template for extra rows when the holder has fewer Destination children than there are
        /// visits.
        /// </summary>
        public Destination DestinationLinePrefab;

        public RectTransform DestinationHolder;

        public ScrollRect ScrollRect;

        public GameObject StopsAtEveryStationInfo;

        /// <summary>
        /// Copied from the viewable on every rebuild and every Update; null while nothing is
        /// displayed.
        /// </summary>
        public Station StationToFocus;

        /// <summary>
        /// Rows currently bound to visits, in display order; children deactivated during a rebuild
        /// are not in it.
        /// </summary>
        private readonly List<Destination> destinationList = new List<Destination>();
        /// <summary>
        /// Row the last scroll was started for, so an unchanged target does not restart the scroll
        /// every frame.
        /// </summary>
        private Destination scrolledDestination;

        private Viewable viewable;
        /// <summary>
        /// Scroll target picked in Update: the row just before the first highlighted one, or that
        /// row itself when it comes first.
        /// </summary>
        private Destination scrollTo;
        private bool scrollToFound;
        /// <summary>
        /// Kept so a new scroll or a clear can stop the running one before both move the holder.
        /// </summary>
        private Coroutine scrollingCoroutine;

        /// <summary>
        /// Subscribes only while enabled so a language change rewrites the current rows; OnDisable
        /// removes the handler so re-enabling does not add it twice.
        /// </summary>
        private void OnEnable()
        {
            Ctx.Deps.EventManager.LocalizationChanged += UpdateManualLocalizedTexts;
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.LocalizationChanged -= UpdateManualLocalizedTexts;
        }

        private void UpdateManualLocalizedTexts()
        {
            UpdateDestinationsDestination();
            UpdateDestinationsTime();
        }

        /// <summary>
        /// Source for a running train: one visit viewable per scheduled visit, built once, with the
        /// Highlighted flag kept on the stop the train is at or heading to.
        /// </summary>
        private class TrainViewable : Viewable
        {
            private readonly Train.Train train;
            private readonly List<Destination.StationVisitViewable> viewables;
            private StationVisit highlighted;

            public TrainViewable(Train.Train train)
            {
                this.train = train;

                // Later changes to ScheduledVisits are not picked up, since RecreateOnUpdate is
                // false; a new DisplayTrain builds a new list.
                this.viewables = train.ScheduledVisits
                    .Select(visit => new Destination.StationVisitViewable(visit, train, false))
                    .ToList();
            }

            public string Origin => train.Origin;
            public IEnumerable<Destination.Viewable> StationVisits => viewables;

            /// <summary>
            /// Computes the highlight on first read, so the focus is known when rows are built
            /// before any Update has run.
            /// </summary>
            public Station StationToFocus
            {
                get
                {
                    if (highlighted == null)
                    {
                        UpdateHighlight();
                    }

                    return highlighted?.Station;
                }
            }

            public string Destination => train.Destination;
            public bool RecreateOnUpdate => false;
            public bool StopsAtEveryStation => false;

            /// <summary>
            /// Moves the Highlighted flag from the previous visit's viewable to the one matched by
            /// StationVisit equality; an unchanged target touches nothing.
            /// </summary>
            public void UpdateHighlight()
            {
                var toHighlight = ToHighlight();

                if (highlighted == toHighlight)
                {
                    return;
                }

                if (highlighted != null)
                {
                    viewables.First(visitViewable => visitViewable.StationVisit.Equals(highlighted)).Highlighted = false;
                }

                if (toHighlight != null)
                {
                    viewables.First(visitViewable => visitViewable.StationVisit.Equals(toHighlight)).Highlighted = true;
                }

                highlighted = toHighlight;
            }

            /// <summary>
            /// While the train stands at its last visited stop, the visit from
            /// LastStationBySchedule is highlighted; once it departs, or before any stop, the next
            /// scheduled visit is.
            /// </summary>
            private StationVisit ToHighlight()
            {
                var lastVisited = train.LastVisited;

                if (lastVisited != null && lastVisited.Departed == false)
                {
                    return train.LastStationBySchedule();
                }

                return train.NextStationVisit();
            }
        }

        /// <summary>
        /// Source for a contract: origin, the mandatory stop when set, one combined row for urban
        /// trains, then the destination, so an urban contract with a mandatory stop gives four
        /// rows; the list is fixed and nothing is highlighted.
        /// </summary>
        private class ContractViewable : Viewable
        {
            private readonly Contract.Contract contract;
            private readonly List<Destination.Viewable> stationVisits;

            public ContractViewable(Contract.Contract contract)
            {
                this.contract = contract;
                this.stationVisits = new List<Destination.Viewable>();

                // first platform is expected to be set
                stationVisits.Add(new Destination.ContractedStationVisitViewable(contract.Origin, contract, null));
                if (contract.MandatoryStop != null)
                {
                    stationVisits.Add(new Destination.ContractedStationVisitViewable(contract.MandatoryStop, contract, null));
                }

                if (contract.TrainType == TrainType.URBAN)
                {
                    stationVisits.Add(new Destination.ContractedMultipleStationVisitsViewable(contract));
                }
                stationVisits.Add(new Destination.ContractedStationVisitViewable(contract.Destination, contract, null));
            }

            public string Origin => null;
            public IEnumerable<Destination.Viewable> StationVisits => stationVisits;

            public string Destination => null;
            public Station StationToFocus => contract.Origin.Station;
            public bool RecreateOnUpdate => false;
            public bool StopsAtEveryStation => contract.StopsAtEveryStation;

            public void UpdateHighlight()
            {
            }
        }

        /// <summary>
        /// Source for a prototype train: one row per actual visit, then the contracted stops not
        /// yet reached in order, rebuilt when the visit count or the last visit's departure state
        /// changes.
        /// </summary>
        private class PrototypeViewable : Viewable
        {
            private readonly Train.Train train;
            /// <summary>
            /// Visit count at the last RecreateOnUpdate check.
            /// </summary>
            private int realStopCount;
            /// <summary>
            /// Departure state of the last visit at the last check; null until a check sees visits.
            /// </summary>
            private bool? lastDeparted;
            private Destination.Viewable highlighted;
            private Destination.Viewable toHighlight;

            public PrototypeViewable(Train.Train train)
            {
                this.train = train;

                realStopCount = train.ActualVisits.Count;
            }

            public string Origin => null;

            /// <summary>
            /// Builds fresh viewables on every read and recomputes StationToFocus and the pending
            /// highlight as a side effect, so the highlight lands on a shown row only when rows are
            /// bound to the latest read.
            /// </summary>
            public IEnumerable<Destination.Viewable> StationVisits
            {
                get
                {
                    var stationVisits = new List<Destination.Viewable>(
                        train.ActualVisits.Select(visit => new Destination.StationVisitViewable(visit, train, false)).ToList()
                    );

                    ResetFocusHighlight();
                    // A train standing at its latest stop focuses and highlights that row;
                    // SetFocusHighlight keeps the first value set, so this outranks any contracted
                    // stop below.
                    if (train.ActualVisits.Count > 0 && !train.LastVisited.Departed)
                    {
                        SetFocusHighlight(stationVisits.Last());
                    }

                    var contract = train.Contract;

                    if (contract == null)
                    {
                        return stationVisits;
                    }

                    // Walks origin, mandatory stop and destination in order, each searched after
                    // the previous match, and drops those already reached. Example: visited A, X,
                    // B with contract A, B, C: A matches at 0, B at 2, then the visits are
                    // exhausted, so only C stays pending. A stop not found ends the walk, leaving
                    // it and all later stops pending.
                    var stations = train.ActualVisits.Select(visit => visit.Station).ToList();
                    var viewableContractedStationVisits = new List<ContractedStationVisit>
                    {
                        contract.Origin, contract.MandatoryStop, contract.Destination
                    };

                    var index = -1;
                    // Iterates a copy because matched stops are removed from the list itself.
                    foreach (var stationVisit in viewableContractedStationVisits.ToList())
                    {
                        if (stationVisit == null)
                        {
                            continue;
                        }

                        if (index == stations.Count - 1)
                        {
                            break;
                        }

                        var position = stations.IndexOf(stationVisit.Station, index + 1);
                        if (position == -1)
                        {
                            break;
                        }

                        viewableContractedStationVisits.Remove(stationVisit);
                        index = position;
                    }

                    var usedFocusHighlight = false;
                    // Each pending stop becomes a contracted row; the first takes focus and
                    // highlight unless a standing train already set them.
                    foreach (var stationVisit in viewableContractedStationVisits)
                    {
                        if (stationVisit == null)
                        {
                            continue;
                        }

                        stationVisits.Add(new Destination.ContractedStationVisitViewable(stationVisit, contract, null));

                        if (usedFocusHighlight)
                        {
                            continue;
                        }

                        SetFocusHighlight(stationVisits.Last());
                        usedFocusHighlight = true;
                    }

                    // The combined urban row goes before the last row, so the example above ends
                    // with B, the combined row, then C.
                    if (contract.TrainType == TrainType.URBAN && stationVisits.OfType<Destination.ContractedStationVisitViewable>().Any())
                    {
                        stationVisits.Insert(stationVisits.Count - 1,
                            new Destination.ContractedMultipleStationVisitsViewable(contract));
                    }

                    return stationVisits;
                }
            }

            public string Destination => null;
            public Station StationToFocus { get; private set; }

            /// <summary>
            /// Changes state when read and is polled once per Update: true when the visit count
            /// changed, recording the new count, or when the last visit's departure state differs
            /// from the recorded one. With visits present at construction, the first check sees
            /// lastDeparted null, records the state and returns true once.
            /// </summary>
            public bool RecreateOnUpdate
            {
                get
                {
                    if (realStopCount != train.ActualVisits.Count)
                    {
                        realStopCount = train.ActualVisits.Count;
                        return true;
                    }

                    switch (train.ActualVisits.Count)
                    {
                        case 0 when lastDeparted == null:
                            return false;
                        case > 0 when lastDeparted == train.LastVisited.Departed:
                            return false;
                    }

                    lastDeparted = train.ActualVisits.Count > 0 && train.LastVisited.Departed;
                    return true;
                }
            }

            public bool StopsAtEveryStation => train.Contract?.StopsAtEveryStation ?? false;

            /// <summary>
            /// Moves the Highlighted flag to the viewable picked by the latest StationVisits read,
            /// clearing the one set before.
            /// </summary>
            public void UpdateHighlight()
            {
                if (highlighted == toHighlight)
                {
                    return;
                }

                if (highlighted != null)
                {
                    highlighted.Highlighted = false;
                }

                if (toHighlight != null)
                {
                    toHighlight.Highlighted = true;
                }

                highlighted = toHighlight;
            }

            private void ResetFocusHighlight()
            {
                StationToFocus = null;
                toHighlight = null;
            }

            /// <summary>
            /// Only fills what is still null since the last reset, so the first focus and highlight
            /// set win.
            /// </summary>
            private void SetFocusHighlight(Destination.Viewable toHighlight)
            {
                if (StationToFocus == null)
                {
                    StationToFocus = toHighlight.Station;
                }

                if (this.toHighlight == null)
                {
                    this.toHighlight = toHighlight;
                }
            }
        }

        /// <summary>
        /// Prototype trains show actual visits plus pending contracted stops; other trains show
        /// their schedule.
        /// </summary>
        public void DisplayTrain(Train.Train train)
        {
            if (train.IsPrototype)
            {
                viewable = new PrototypeViewable(train);
            }
            else
            {
                viewable = new TrainViewable(train);
            }

            RecreateDestinations();
        }

        public void DisplayContract(Contract.Contract contract)
        {
            viewable = new ContractViewable(contract);

            RecreateDestinations();
        }

        /// <summary>
        /// The viewable sets its Highlighted flags first, so rows refresh their highlight and are
        /// scanned for a scroll target against this frame's flags.
        /// </summary>
        public void Update()
        {
            viewable?.UpdateHighlight();
            HighlightDestination();

            scrollTo = null;
            scrollToFound = false;

            // Example: rows A, B, C with C highlighted give B; with A highlighted give A; with
            // none highlighted no scroll starts.
            foreach (Destination cListItem in destinationList)
            {
                if (cListItem.Highlighted)
                {
                    if (scrollTo == null)
                    {
                        scrollTo = cListItem;
                    }

                    scrollToFound = true;

                    break;
                }

                scrollTo = cListItem;
            }

            if (!scrollToFound)
            {
                scrollTo = null;
            }

            ScrollToDestination();
            StationToFocus = viewable?.StationToFocus;

            // Rebuilding after the scroll step leaves the new rows to be highlighted and scrolled
            // on the next frame.
            if (viewable?.RecreateOnUpdate == true)
            {
                RecreateDestinations();
            }

            if (!(StopsAtEveryStationInfo is null) && viewable != null)
            {
                StopsAtEveryStationInfo.SetActive(viewable.StopsAtEveryStation);
            }

            UpdateDestinationsTime(false);
        }

        public void UpdateDestinationsTime(bool force = true)
        {
            foreach (Destination dListItem in destinationList)
                dListItem.UpdateDisplayedTime(force);
        }

        public void UpdateEditingHighlight()
        {
            foreach (Destination dListItem in destinationList)
                dListItem.UpdateEditingHighlight();
        }

        public void HighlightDestination()
        {
            foreach (Destination dListItem in destinationList)
                dListItem.HighlightDestination();
        }

        public void UpdateDestinationsDestination()
        {
            foreach (Destination dListItem in destinationList)
                dListItem.UpdateDisplayedDestination();
        }

        /// <summary>
        /// Starts only for a new target when a ScrollRect is set, stopping any running scroll
        /// first.
        /// </summary>
        private void ScrollToDestination()
        {
            if (scrollTo != null && scrollTo != scrolledDestination && ScrollRect != null)
            {
                if (scrollingCoroutine != null)
                {
                    StopCoroutine(scrollingCoroutine);
                }
                scrolledDestination = scrollTo;
                scrollingCoroutine = StartCoroutine(SlowScrollToDestination(scrollTo));
            }
        }

        private IEnumerator SlowScrollToDestination(Destination destination)
        {
            if (scrollTo != null)
            {
                // Clamped movement keeps the content inside the scroll bounds while code moves it.
                ScrollRect.movementType = ScrollRect.MovementType.Clamped;
                Canvas.ForceUpdateCanvases();
                // wait to recalculate position
                yield return new WaitForEndOfFrame();
                // Target is the holder's position relative to the row, both measured in the
                // ScrollRect's local space.
                Vector2 targetPost = (Vector2)ScrollRect.transform.InverseTransformPoint(DestinationHolder.position) -
                                     (Vector2)ScrollRect.transform.InverseTransformPoint(scrollTo.transform.position);
                Vector2 newPos = DestinationHolder.anchoredPosition;

                // Moves only x, by a tenth of the remaining distance per frame: from 0 toward -300
                // it goes to -30, then -57, and stops once within 25 units.
                do
                {
                    // 0.1 is move speed
                    newPos = Vector2.Lerp(newPos, targetPost, 0.1f);
                    DestinationHolder.anchoredPosition = new Vector2(newPos.x, DestinationHolder.anchoredPosition.y);

                    yield return new WaitForEndOfFrame();
                } while ((Vector2.Distance(DestinationHolder.anchoredPosition, targetPost) > 25f) &&
                         (Math.Abs(1 - ScrollRect.normalizedPosition.x) > 0.01f)); // is needed because horizontalNormalizedPosition stop increasing at the end and cicle has no end 
            }
        }

        /// <summary>
        /// Returns every bound row to the pool and drops the source, leaving Update no rows or
        /// source to work on.
        /// </summary>
        public void Clear()
        {
            viewable = null;

            foreach (var destination in destinationList)
            {
                destination.ReturnToPool();
            }

            ClearDestinations();
        }

        /// <summary>
        /// Only forgets the rows; during a rebuild they are still under the holder and the child
        /// loop reuses or deactivates them. Resetting scrolledDestination lets the next target
        /// scroll again.
        /// </summary>
        private void ClearDestinations()
        {
            if (scrollingCoroutine != null)
            {
                StopCoroutine(scrollingCoroutine);
            }

            scrollTo = null;
            scrolledDestination = null;
            destinationList.Clear();
        }

        private void RecreateDestinations()
        {
            // This read also computes StationToFocus for a prototype source, which is why the
            // focus is copied only after it.
            if (viewable?.StationVisits == null)
            {
                return;
            }

            ClearDestinations();
            StationToFocus = viewable?.StationToFocus;

            // Children are filled first, and a child left without a visit or given a null visit is
            // deactivated; leftover visits get pooled rows. Example: 3 children and 5 visits bind
            // all 3 and pool 2; 3 children and 2 visits hide the third.
            var stationVisits = viewable.StationVisits.GetEnumerator();

            foreach (Transform destinationHolderChild in DestinationHolder)
            {
                var destination = destinationHolderChild.GetComponent<Destination>();
                if (destination == null)
                {
                    continue;
                }

                if (stationVisits.MoveNext() && stationVisits.Current != null)
                {
                    destination.gameObject.SetActiveWithCheck(true);
                    destination.SetDestination(stationVisits.Current);

                    destinationList.Add(destination);
                }
                else
                {
                    destination.gameObject.SetActiveWithCheck(false);
                }
            }

            while (stationVisits.MoveNext())
            {
                Destination destination = DestinationLinePrefab.GetPooledInstance<Destination>(DestinationHolder);

                destination.SetDestination(stationVisits.Current);

                destinationList.Add(destination);
            }

            stationVisits.Dispose();

            if (destinationList.Count > 0)
            {
                destinationList.First().FirstDestination();
                destinationList.Last().LastDestination();
            }
        }

        /// <summary>
        /// A source of rows for the panel; RecreateOnUpdate is read once per Update and may change
        /// the source's state.
        /// </summary>
        private interface Viewable
        {
            string Origin { get; }
            IEnumerable<Destination.Viewable> StationVisits { get; }
            string Destination { get; }
            Station StationToFocus { get; }
            bool RecreateOnUpdate { get; }
            bool StopsAtEveryStation { get; }
            void UpdateHighlight();
        }
    }
}
