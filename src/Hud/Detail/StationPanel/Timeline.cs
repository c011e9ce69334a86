/*
 * Draws a station's track timeline: a horizontal time axis starting ten minutes before the current
 * game time, one row per track, a bar per scheduled train visit, ten-minute labels, and a list of
 * trains left waiting too long. Setting Station rebuilds the rows and the page buttons that split
 * tracks into groups of eleven. Each frame, Update first moves minTime and the labels in
 * UpdateLabels, then syncs the bars with the train repository in UpdateTrains. Every half second
 * of fixed time it also refreshes the missed list. XPosition maps a time to an offset from
 * minTime, so bars that call it rely on UpdateLabels having run first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Detail.StationPanel {
    public class Timeline : MonoBehaviour {

        /// <summary>
        /// Scale of the axis: TimeToDistance multiplies hours by this and by the 700-unit span
        /// between the label bounds, so at 0.6 one minute is 7 units and the span covers 100
        /// minutes.
        /// </summary>
        public float TimeModifier = 0.6f;
        /// <summary>
        /// Read only in Awake, so changing it afterwards does not widen the fetch window in
        /// UpdateTrains.
        /// </summary>
        public int ShowTrainsForwardMinutes = 20;
        /// <summary>
        /// Left offset added to every XPosition result; labels and lines at or past
        /// TimeLabelMaxPosition are hidden.
        /// </summary>
        public int TimeLabelMinPosition = 45;
        public int TimeLabelMaxPosition = 745;

        public TimelinePlatform TimelinePlatformPrefab;
        public RectTransform PlatformsHolder;
        public TrainVisit TrainVisitPrefab;
        public RectTransform CurrentTimeLine;
        /// <summary>
        /// Indexed by the ten-minute digit of a label's time (0 to 5), so six entries cover an
        /// hour; TimeLabelLines is indexed the same way.
        /// </summary>
        public List<TMPro.TextMeshProUGUI> TimeLabels;
        public List<RectTransform> TimeLabelLines;

        public GameObject MissedTrains;
        public Transform MissedTrainItems;
        public MissedTrain MissedTrainPrefab;

        public PlatformsPagesHolder PlatformsPagesHolder;
        public PlatformsPage PlatformsPagePrefab;

        /// <summary>
        /// At most this many page buttons are created, counting only pages that contain a track.
        /// </summary>
        private const int pagesLimit = 5;
        private const int platformsNumberInPage = 11;
        private readonly List<TrainVisit> displayedVisits = new List<TrainVisit>();
        /// <summary>
        /// Both spans are zero until the first Awake assigns them, and being static they are shared
        /// by every instance.
        /// </summary>
        private static System.TimeSpan oneMinute;

        private static System.TimeSpan tenMinutes;

        public Station Station {
            get => station;

            set {
                // Assigning the same station again does nothing; after Clear the stored station is
                // null, so the next assignment rebuilds.
                if (value == null || value.Equals(station)) {
                    return;
                }

                station = value;
                // Opens on the first page, tracks 1 to 11. It runs after station is stored because
                // RecreatePlatforms reads Station and fills in bars at once.
                RecreatePlatforms(platformsNumberInPage);
                CreatePlatformsPages();
                // Zero makes the next Update refresh the missed-trains list immediately.
                nextUpdate = 0;
            }
        }

        private Station station;

        private System.TimeSpan minTime;

        private float nextUpdate;

        private Dictionary<int, TimelinePlatform> platforms;

        private System.TimeSpan maxMinutesForward;

        private float nextTrainsUpdate;

        private List<Train.Train> missedTrains = new List<Train.Train>();

        private void Awake() {
            oneMinute = System.TimeSpan.FromMinutes(1);
            tenMinutes = System.TimeSpan.FromMinutes(10);
            maxMinutesForward = System.TimeSpan.FromMinutes(ShowTrainsForwardMinutes);
        }

        private void OnEnable() {
            missedTrains = new List<Train.Train>();
        }

        public void Clear() {
            // Bypasses the setter: rows and bars stay in place, but Update stops because Station
            // is null.
            station = null;
        }

        public void Update() {
            if (Station == null || Ctx.Deps.Timetable == null) {
                return;
            }

            // Labels go first because UpdateLabels moves the minTime that XPosition measures from.
            UpdateLabels();
            UpdateTrains();
            if (UnityEngine.Time.fixedTime < nextUpdate) {
                return;
            }

            // Missed trains are recomputed at most twice per second of fixed time.
            nextUpdate = UnityEngine.Time.fixedTime + 0.5f;
            UpdateBadlyDelayed();
        }

        [CanBeNull]
        public TrainVisit GetTrainVisit(string reportingNumber) {
            // Returns the first bar whose train matches; a train with several visits here yields
            // whichever bar was added first.
            foreach (var trainVisit in displayedVisits
                .Where(trainVisit => trainVisit.Train.ReportingNumber == reportingNumber)) {
                return trainVisit;
            }

            return null;
        }

        private void UpdateBadlyDelayed() {
            // A waiting train counts as missed once its PrepareTime is more than ten minutes
            // before the current time; sorting fixes the order for the comparison below.
            var newMissedTrains = Station.WaitingTrains
                .Where(train => train.PrepareTime < MainControllerHolder.Current.GetCurrentTime() - System.TimeSpan.FromMinutes(10))
                .OrderBy(train => train.PrepareTime)
                .ToList();
            if (newMissedTrains.Count > 0) {
                // SequenceEqual is order-sensitive, so the items are rebuilt only when the set or
                // order of missed trains changes.
                if (!missedTrains.SequenceEqual(newMissedTrains)) {
                    missedTrains = newMissedTrains;
                    // Destroy takes effect at the end of the frame, so the children stay
                    // enumerable during this loop.
                    foreach (Transform item in MissedTrainItems.transform) {
                        Destroy(item.gameObject);
                    }

                    foreach (Train.Train train in missedTrains) {
                        Instantiate(MissedTrainPrefab, MissedTrainItems.transform).SetTrain(train);
                    }

                    MissedTrains.SetActive(true);
                }
            } else {
                MissedTrains.SetActive(false);
                missedTrains = newMissedTrains;
            }
        }

        private void CreatePlatformsPages() {
            // Max over the track keys throws when the station has no tracks.
            int maxPlatformNum = station.Tracks.Max(track => track.Key);
            PlatformsPagesHolder.gameObject.SetActive(maxPlatformNum > platformsNumberInPage);
            // Ceiling of max / 11: Clamp01 turns any remainder into 1, so a highest track of 25
            // gives 2 + 1 = 3 pages.
            int numPlatformsPages = maxPlatformNum / platformsNumberInPage +
                                    (int) Mathf.Clamp01(maxPlatformNum % platformsNumberInPage);


            if (PlatformsPagesHolder.transform.childCount > 0) {
                foreach (Transform platformsPage in PlatformsPagesHolder.transform) {
                    Destroy(platformsPage.gameObject);
                }
            }


            // A single page needs no buttons; the holder was already hidden above when the highest
            // track number is 11 or lower.
            if (numPlatformsPages <= 1) {
                return;
            }

            int pagesCount = 0;
            for (int pageNr = 0; pageNr < numPlatformsPages; pageNr++) {
                // Reduces to (pageNr + 1) * 11, so page 2 ends at 33. The clamp leaves the start
                // at pageNr * 11 + 1, giving the title 23-33.
                int endPlatformNum = (pageNr + 2) * platformsNumberInPage - platformsNumberInPage;
                int startPlatformNum = Mathf.Clamp(pageNr * platformsNumberInPage + 1, 1, endPlatformNum);
                // Pages whose range holds no track key are skipped and do not count toward
                // pagesLimit.
                if (!station.Tracks.Keys.Any(key => key >= pageNr * platformsNumberInPage + 1 && key <= (pageNr + 1) * platformsNumberInPage)) {
                    continue;
                }
                var platformsPage = Instantiate(PlatformsPagePrefab, PlatformsPagesHolder.transform);
                platformsPage.MaxPlatformNum = endPlatformNum;
                platformsPage.PageTitle.text = startPlatformNum + "-" + endPlatformNum;
                pagesCount++;
                if (pagesCount == pagesLimit) {
                    break;
                }
            }
        }


        /// <summary>
        /// Destroys the current rows and builds one TimelinePlatform per non-null track, keyed by
        /// track number. It then refills the bars and resizes the vertical lines.
        /// </summary>
        public void RecreatePlatforms(int maxNum) {
            platforms?.Values.ForEach(platform => {
                if (platform != null) {
                    Destroy(platform.gameObject);
                }
            });
            // Cleared so that UpdateTrains treats every visit as new and creates its bar under the
            // new rows.
            displayedVisits.Clear();
            platforms = Station.Tracks
                .Where(track => track.Value != null)
                .OrderByDescending(pair => pair.Value.GridTrackPoints[0].y)
                .Select(pair => {
                    int stationNumber = pair.Key;
                    Game.Railroad.Track track = pair.Value;
                    var platform = Instantiate(TimelinePlatformPrefab, PlatformsHolder.transform, false);
                    // maxNum is the last track number of the shown page; a row stays active only
                    // when maxNum - 11 < number <= maxNum, so 22 shows tracks 12 to 22.
                    if (stationNumber <= maxNum - platformsNumberInPage || stationNumber > maxNum) {
                        platform.gameObject.SetActive(false);
                    }
                    platform.Init(stationNumber, track.Active);
                    return new KeyValuePair<int, TimelinePlatform>(stationNumber, platform);
                })
                .ToDictionary(pair => pair.Key, pair => pair.Value);
            UpdateTrains();
            StartCoroutine(UpdateLineHeight());
            // An index past the last child moves the current-time line to the end of its parent's
            // children, so it draws after its siblings.
            CurrentTimeLine.SetSiblingIndex(CurrentTimeLine.parent.childCount);
        }

        private IEnumerator UpdateLineHeight() {
            // Waits one frame so PlatformsHolder's size reflects the new rows before the lines are
            // stretched 25 units past it.
            yield return null;
            foreach (var labelsLine in TimeLabelLines) {
                labelsLine.sizeDelta = new Vector2(labelsLine.sizeDelta.x, PlatformsHolder.sizeDelta.y + 25);
            }

            CurrentTimeLine.sizeDelta = new Vector2(CurrentTimeLine.sizeDelta.x, PlatformsHolder.sizeDelta.y + 25);
        }

        private void UpdateLabels() {
            minTime = MainControllerHolder.Current.GetCurrentTime() - tenMinutes;
            // Strips the milliseconds so minTime falls on a whole second.
            minTime -= System.TimeSpan.FromMilliseconds(MainControllerHolder.Current.GetCurrentTime().Milliseconds);

            // With defaults the line sits ten minutes (70 units) right of minTime, at x = 115.
            CurrentTimeLine.anchoredPosition = new Vector3(
                XPosition(MainControllerHolder.Current.GetCurrentTime()) + TimeLabelMinPosition,
                CurrentTimeLine.anchoredPosition.y
            );

            // Rounds up to the next ten-minute mark: minTime 12:03:27 gives 12:10:27, then
            // subtracting the seconds gives 12:10:00. At an exact mark such as 12:10:27 it moves
            // on to 12:20:00.
            var time = minTime + System.TimeSpan.FromMinutes(10 - minTime.Minutes % 10);
            time -= System.TimeSpan.FromSeconds(time.Seconds);

            for (int i = 0; i < TimeLabels.Count; i++) {
                // The slot is chosen by the ten-minute digit, so 12:20 always uses TimeLabels[2]
                // and TimeLabelLines[2].
                int index = time.Minutes / 10;
                // 12:10:00 against minTime 12:03:27 is 6.55 minutes, or 45.85 units at the default
                // scale, giving x = 90.85.
                float xPosition = XPosition(time) + TimeLabelMinPosition;
                var label = TimeLabels[index];
                var labelsLine = TimeLabelLines[index];
                label.text = StringUtils.TimeHHMM(time);
                label.rectTransform.anchoredPosition = new Vector3(xPosition, 0);
                labelsLine.anchoredPosition = new Vector3(xPosition, 0);

                // Marks at or beyond TimeLabelMaxPosition fall off the right edge and are hidden.
                label.gameObject.SetActiveWithCheck(xPosition < TimeLabelMaxPosition);
                labelsLine.gameObject.SetActiveWithCheck(xPosition < TimeLabelMaxPosition);
                time += tenMinutes;
            }
        }

        private void UpdateTrains() {
            if (Ctx.Deps.Timetable == null) {
                return;
            }

            // The window runs from one minute before the axis start to one minute past
            // ShowTrainsForwardMinutes ahead: now - 11 min to now + 21 min by default.
            var minTime = MainControllerHolder.Current.GetCurrentTime() - tenMinutes - oneMinute;
            var maxTime = MainControllerHolder.Current.GetCurrentTime() + maxMinutesForward + oneMinute;

            // Only visits at this station with an assigned platform are mapped; if two trains
            // yield the same visit key, the last one wins.
            var visits2Trains = new Dictionary<StationVisit, Train.Train>();

            Ctx.Deps.TrainRepository.GetTrainsByStationAndRange(Station, minTime, maxTime).ForEach(train => {
                train.ScheduledVisits
                    .Where(visit => visit.Station != null && visit.Station.Equals(Station))
                    .Where(visit => visit.Platform != null)
                    .ForEach(visit => {
                        visits2Trains[visit] = train;
                    });
            });

            // Removes bars whose visit left the window or lost its platform. The list is copied
            // first because displayedVisits is modified inside the loop.
            displayedVisits.Where(pair => !visits2Trains.ContainsKey(pair.DisplayedVisit))
                .ToList().ForEach(pair => {
                    displayedVisits.Remove(pair);
                    if (pair.DisplayedVisit == null) {
                        return;
                    }

                    if (pair.gameObject != null) {
                        Destroy(pair.gameObject);
                    }
                });

            // Adds a bar for each newly mapped visit under the row line of its platform; that
            // platform's StationNumber must be a key in platforms.
            visits2Trains
                .Where(visit => !displayedVisits.Any(trainVisit => trainVisit.DisplayedVisit == visit.Key))
                .ForEach(visit => {
                    var rectangle = platforms[visit.Key.Platform.StationNumber].PlatformLine;
                    var trainVisit = Instantiate(TrainVisitPrefab, rectangle.transform, false).GetComponent<TrainVisit>();
                    trainVisit.Init(this, visit.Value, visit.Key);
                    displayedVisits.Add(trainVisit);
                });

            // Bars whose visit moved to another platform are reparented to the new row, keeping
            // their local layout values.
            displayedVisits
                .Where(pair => pair.DisplayedVisit.Platform != null &&
                               pair.transform.parent !=
                               platforms[pair.DisplayedVisit.Platform.StationNumber].PlatformLine.transform)
                .ForEach(pair => {
                    pair.transform.SetParent(platforms[pair.DisplayedVisit.Platform.StationNumber]
                        .PlatformLine.transform, false);
                });
        }

        /// <summary>
        /// Offset from the minTime last set by UpdateLabels; times earlier than minTime give
        /// negative values.
        /// </summary>
        public float XPosition(System.TimeSpan time) {
            return TimeToDistance(time - minTime);
        }

        /// <summary>
        /// One hour maps to TimeModifier * 700 units, which is 420 at the default 0.6.
        /// </summary>
        private float TimeToDistance(System.TimeSpan time) {
            return (float) time.TotalHours * TimeModifier * (TimeLabelMaxPosition - TimeLabelMinPosition);
        }
    }
}
