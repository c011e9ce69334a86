/*
 * Switches the editor's detail area between the timetable list and one train's timetable detail,
 * hiding one panel while showing the other. Enabling the object always returns to the list and
 * refreshes its field visibility.
 */
using Game.Hud.Detail.EditorTimetable;
using UnityEngine;
using Train = Game.Train.Train;

namespace Game.Hud.Detail
{
    public class EditorDetailPanel : MonoBehaviour
    {
        public TimetablePanel TimetablePanel;
        public TimetableDetailPanel TimetableDetailPanel;

        private void OnEnable()
        {
            ShowTimetable();
            TimetablePanel.UpdateFieldVisibility();
        }

        public void ShowTimetable()
        {
            TimetableDetailPanel.Hide();
            TimetablePanel.Show();
        }

        public void ShowDetail(Train.Train train)
        {
            TimetablePanel.Hide();
            TimetableDetailPanel.Show();
            TimetableDetailPanel.SetItem(train);
        }
    }
}
