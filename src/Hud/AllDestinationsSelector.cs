/*
 * Controls the button that stands for a train's whole schedule. It shows the time span from the
 * first scheduled visit's start to the last visit's end. The button turns orange and highlighted
 * while the visit editor is editing all stations. That state is polled every frame, and disabling
 * the component restores the normal colours.
 */
using System.Linq;
using Game.Context;
using Game.Schedule;
using Game.Train;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud {
    public class AllDestinationsSelector : MonoBehaviour {

        public Board.Colors Colors;
        public TextMeshProUGUI Time;
        public MultiTargetButton AllDestinationsButton;
        private ColorBlock buttonColors;
        private ColorBlock buttonColorsEdit;
        
        /// <summary>
        /// Both colour blocks are copies of the button's current colours, and the edit copy changes
        /// only the normal and highlighted colours to the UI orange.
        /// </summary>
        private void OnEnable() {
            Colors = MainControllerHolder.Current.GetColors();
            buttonColors = AllDestinationsButton.colors;
            buttonColorsEdit = AllDestinationsButton.colors;
            buttonColorsEdit.highlightedColor = Colors.UiOrange;
            buttonColorsEdit.normalColor = Colors.UiOrange;
        }

        private void OnDisable() {
            HighlightForEdit(false);
        }

        private void Update() {
            // Polled each frame, so the highlight follows the editor's state with no event wiring.
            HighlightForEdit(Ctx.Deps.DetailPanel.TrainDetail.VisitEditorPanel.EditingAllStations);
        }
        
        public void DisplayTrain(Train.Train train) {
            // Prototype trains and trains with no scheduled visits hide the button.
            if (train.IsPrototype || train.ScheduledVisits.Count == 0) {
                AllDestinationsButton.gameObject.SetActive(false);
                return;
            }
            
            AllDestinationsButton.gameObject.SetActive(true);
            
            // With one visit only the start time is shown followed by a dash. With more, the span
            // runs from the first visit's From to the last visit's To.
            Time.text = train.ScheduledVisits.Count() < 2 ? 
                $"{train.ScheduledVisits.First().From.TimeHHMM()} - " :
                $"{train.ScheduledVisits.First().From.TimeHHMM()} - {train.ScheduledVisits.Last().To.TimeHHMM()}";
        }

        private void HighlightForEdit(bool editingAllStations) {
            if (editingAllStations) {
                AllDestinationsButton.colors = buttonColorsEdit;
                AllDestinationsButton.Highlight();
            } else {
                AllDestinationsButton.colors = buttonColors;
                AllDestinationsButton.ClearHighlight();
            }
        }
    }
}
