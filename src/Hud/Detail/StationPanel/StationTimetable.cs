/*
 * Modal that shows one station's timetable: Show(station) sets the title and the timeline's
 * station before opening the modal. Awake subscribes to CloseAllPanels, whose handler deactivates
 * the game object, and OnDestroy removes that subscription.
 */
using Game.Context;
using Game.Controller;
using Game.Hud.Modals;
using Game.Railroad;
using TMPro;
using UnityEngine;

namespace Game.Hud.Detail.StationPanel
{
    public class StationTimetable : AbstractModal
    {
        public TextMeshProUGUI Title;
        public Timeline Timeline;

        protected override void Awake()
        {
            base.Awake();
            Ctx.Deps.EventManager.CloseAllPanels += Deactivate;
        }

        public void Show(Station station)
        {
            Title.text = station.Name;
            Timeline.Station = station;
            Show();
        }

        private void Deactivate()
        {
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            Ctx.Deps.EventManager.CloseAllPanels -= Deactivate;
        }
    }
}
