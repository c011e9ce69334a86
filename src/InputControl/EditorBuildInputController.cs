/*
 * Adapts build-mode input for the level editor. It keeps the base speed upgrades, announces track
 * clicks through an editor event and opens the tunnel detail after a portal click. It also scrolls
 * the stations list on station clicks when that list is open, and turns train clicks off.
 */
using System.Collections;
using Game.Board;
using Game.Context;
using Game.Hud.Detail;
using Game.Hud.LeftPanel;
using Game.LevelEditor;
using UnityEngine;

namespace InputControl
{
    public class EditorBuildInputController : BuildInputController
    {
        /// <summary>
        /// Event name raised with the clicked track right after its speed is upgraded.
        /// </summary>
        public const string TrackClickedEvent = "trackClickedEditor";
        public StationsPanel StationsPanel;
        public EditorGameButtons EditorGameButtons;

        public override void TrainLeftClicked(Game.Train.Train train, MonoBehaviour source = null)
        {
            // disabled in editor
        }

        public override bool TrackLeftClicked(BoardTrack boardTrack)
        {
            base.TrackLeftClicked(boardTrack);
            Deps.EventManager.TriggerEvent(TrackClickedEvent, boardTrack.Track);
            return true;
        }

        public override void TunnelPortalLeftClicked(BoardTunnelPortal boardTunnelPortal)
        {
            base.TunnelPortalLeftClicked(boardTunnelPortal);
            DetailPanel.ShowTunnel(boardTunnelPortal.TunnelPortal.Tunnel);
        }

        /// <summary>
        /// Scrolls the stations list only when it is already open, then shows the station with the
        /// first flag false where the base passes true.
        /// </summary>
        public override void StationSignClicked(Game.Railroad.Station station)
        {
            if (EditorGameButtons.StationsPanel.gameObject.activeSelf)
            {
                StationsPanel.ScrollToStation(station);
            }
            DetailPanel.ShowStation(station, false, false);
        }

        private IEnumerator ScrollToStation(Game.Railroad.Station station)
        {
            if (!EditorGameButtons.StationsPanel.gameObject.activeSelf)
            {
                EditorGameButtons.ShowStations();
                yield return new WaitForEndOfFrame();
            }
            StationsPanel.ScrollToStation(station);
        }
    }
}
