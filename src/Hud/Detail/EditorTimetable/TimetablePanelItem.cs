/*
 * Shows one row of the timetable list for a train. SetItem fills in the number, origin,
 * destination and times from the first and last scheduled visits. In the rush-hour scoring model
 * it hides the times and shows an occurrence dropdown instead. Clicks and removals go to the
 * owning TimetablePanel. SetMaximize widens or narrows the wide columns, and a flag keeps repeated
 * calls from stacking.
 */
using Game.Hud.LeftPanel;
using Game.Level;
using Game.Train;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Detail.EditorTimetable {
    public class TimetablePanelItem : AbstractListPanelItem<Train.Train> {
        
        public TextMeshProUGUI Number;
        public TextMeshProUGUI Departure;
        public TextMeshProUGUI Origin;
        public TextMeshProUGUI Destination;
        public TextMeshProUGUI Arrival;
        public TMP_Dropdown OccurrenceDropdown;
        public GameObject OccurrenceDropdownContent;

        public TimetablePanel TimetablePanel;
        
        private LayoutElement[] layoutElements;
        private bool maximized = false;

        protected override void Awake()
        {
            base.Awake();
            // Collected once. Unity's default skips inactive children, so layout elements that are
            // inactive at Awake are never resized.
            layoutElements = GetComponentsInChildren<LayoutElement>();
        }

        public override void SetItem(Train.Train item, bool even)
        {
            base.SetItem(item, even);
            
            Number.text = item.ReportingNumber;
            
            // An origin needs one visit with a station, and a destination needs a second visit, so
            // a single-stop train shows only its origin and departure. Departure comes from the
            // first visit's To and arrival from the last visit's From.
            if (item.ScheduledVisits.Count > 0 && item.FirstScheduled.Station != null)
            {
                Origin.text = item.FirstScheduled.Station.Name;
                Departure.text = StringUtils.TimeHHMM(item.FirstScheduled.To);
                if (item.ScheduledVisits.Count > 1 && item.LastScheduled.Station != null)
                {
                    Destination.text = item.LastScheduled.Station.Name;
                    Arrival.text = StringUtils.TimeHHMM(item.LastScheduled.From);
                }
                else
                {
                    Destination.text = "";
                    Arrival.text = "";
                }
            }
            else
            {
                Origin.text = "";
                Departure.text = "";
                Destination.text = "";
                Arrival.text = "";
            }

            if (Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                Arrival.gameObject.SetActive(false);
                Departure.gameObject.SetActive(false);
                OccurrenceDropdownContent.SetActive(true);
                // The factor is nullable and 1-based, while dropdown indices are 0-based: factor 3
                // selects index 2. A null factor makes the subtraction null, so index 5 is used.
                // OccurrenceChanged applies the inverse.
                OccurrenceDropdown.value = item.WaveOccurrenceFactor - 1 ?? 5;
            }
            else
            {
                Arrival.gameObject.SetActive(true);
                Departure.gameObject.SetActive(true);
                OccurrenceDropdownContent.SetActive(false);
            }
        }

        public void Clicked()
        {
            TimetablePanel.ItemClicked(Item);
        }

        public void RemoveClicked()
        {
            TimetablePanel.RemoveTrain(Item);
        }

        private void Maximize()
        {
            if (maximized)
            {
                return;
            }

            maximized = true;
            
            foreach (LayoutElement element in layoutElements)
            {
                // Only columns wider than 400 change. Doubled widths stay above 400, so Minimize
                // halves exactly the same set, e.g. 500 → 1000 → 500.
                if (element.preferredWidth > 400)
                {
                    element.preferredWidth *= 2;
                }
            }
        }

        private void Minimize()
        {
            if (!maximized)
            {
                return;
            }

            maximized = false;
            
            foreach (LayoutElement element in layoutElements)
            {
                if (element.preferredWidth > 400)
                {
                    element.preferredWidth /= 2;
                }
            }
        }

        public void SetMaximize(bool isMaximized)
        {
            if (isMaximized)
            {
                Maximize();
            }
            else
            {
                Minimize();
            }
        }

        public void OccurrenceChanged()
        {
            Item.WaveOccurrenceFactor = OccurrenceDropdown.value + 1;
        }
    }
}
