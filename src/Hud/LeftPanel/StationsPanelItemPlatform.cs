/*
 * One platform row under a station row. It labels the platform with a localized prefix and its
 * number, and holds the platform's track, read lazily from the station's Tracks while unset. Its
 * buttons remove the platform, start placing it on the grid, or focus the camera on it. The west
 * and east sink toggles exclude each other. With a placed track they switch the matching end point
 * between a semaphore and a sink, and while the grid is in platform build mode they redo the build
 * with the new settings.
 */
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.LevelEditor;
using Game.Railroad;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.LeftPanel
{
    public class StationsPanelItemPlatform : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
    {
        public TextMeshProUGUI Name;
        public Toggle EastSinkToggle;
        public Toggle WestSinkToggle;
        private GameGrid gameGrid;
        private Station station;
        private int num;
        private Track platform;
        private Track Platform
        {
            get
            {
                // A null field is looked up in the station again on every read, so a track placed
                // after the row was built becomes visible. A non-null track stays cached.
                if (platform == null && station.Tracks.ContainsKey(num))
                {
                    platform = station.Tracks[num];
                }

                return platform;
            }
            set
            {
                platform = value;
            }
        }

        private StationsPanelItem panelItem;
        public CachedLocalizedString LsPlatform;

        private void Awake()
        {
            LsPlatform.GetLocalizedString();
        }

        private void OnEnable()
        {
            // Requires the editor controller, and the grid is fetched again on each enable.
            gameGrid = ((EditorController)MainControllerHolder.Current).GameGrid;
        }

        public void SetPlatform(Station station, int num, Track track, StationsPanelItem panelItem)
        {
            this.station = station;
            this.num = num;
            this.panelItem = panelItem;
            Name.text = string.Format("{0} {1:D}", LsPlatform.GetLocalizedString(), num);
            // Setting null lets the getter fall back to the station's track for this number.
            Platform = track;
            if (Platform == null)
            {
                WestSinkToggle.isOn = false;
                EastSinkToggle.isOn = false;
            }
            else
            {
                // End point 0 is the west end and end point 1 the east end, matching the grid
                // directions used in the toggle handlers.
                WestSinkToggle.isOn = Platform.EndPoints[0] is SinkEntry;
                EastSinkToggle.isOn = Platform.EndPoints[1] is SinkEntry;
            }
        }

        [UsedImplicitly]
        public void RemoveClicked()
        {
            station.Tracks.Remove(num);
            gameGrid.SetTypeToBuild(GameGrid.TypeToBuild.Nothing);
            RemovePlatform(station, Platform);
            OnPointerExit(null);
            panelItem.RemovePlatformPanelState(num);
            // UpdatePlatforms destroys this row along with its siblings, so it runs last.
            panelItem.UpdatePlatforms();
        }

        [UsedImplicitly]
        public void PlaceClicked()
        {
            panelItem.UpdatePlatformPanelState(num);
            // Any existing track is removed from the grid before placement starts, and the cached
            // value is dropped so the getter reads it again after placement.
            RemovePlatform(station, Platform);
            Platform = null;
            gameGrid.BuildPlatform(station, num, EastSinkToggle.isOn, WestSinkToggle.isOn);
        }

        [UsedImplicitly]
        public void LabelClicked()
        {
            if (Platform == null)
            {
                return;
            }

            Ctx.Deps.CameraController.FocusToBounds(Platform.GetBoardNode().GetBounds(), false, false, false);
        }

        public static void RemovePlatform(Station station, Track track)
        {
            // A platform that was never placed has no track and nothing to remove.
            if (track == null)
            {
                return;
            }

            ((EditorController)MainControllerHolder.Current).GameGrid.RemovePlatform(station, track);
            track.GetBoardNode().Clear();
            // Listeners receive the station and the removed track after its board node has been
            // cleared.
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.PlatformRemoved, station, track);
        }

        [UsedImplicitly]
        public void OnWestSinkToggleChanged()
        {
            // In platform build mode, the pending build is redone with the current toggle states.
            if (gameGrid != null && gameGrid.CurrentTypeToBuild == GameGrid.TypeToBuild.Platform)
            {
                gameGrid.BuildPlatform(station, num, EastSinkToggle.isOn, WestSinkToggle.isOn);
            }

            // Only one end can be a sink, so turning west on turns east off.
            if (WestSinkToggle.isOn && EastSinkToggle.isOn)
            {
                EastSinkToggle.isOn = false;
            }

            // Update world state
            if (Platform == null)
            {
                return;
            }

            if (WestSinkToggle.isOn)
            {
                if (!(Platform.EndPoints[0] is Semaphore semaphore))
                {
                    return;
                }

                // Only a semaphore with exactly one connection is replaced. Otherwise the toggle
                // switches back off and the board stays as it is.
                if (semaphore.Connections.Count != 1)
                {
                    WestSinkToggle.isOn = false;
                    return;
                }

                ((EditorController)MainControllerHolder.Current).GameGrid.ReplaceSemaphoreWithSink(semaphore.BoardSemaphore);
            }
            else
            {
                // Turning the toggle off restores a west-facing semaphore, but only if the west
                // end point is currently a sink.
                if (!(Platform.EndPoints[0] as SinkEntry is SinkEntry sink))
                {
                    return;
                }

                ((EditorController)MainControllerHolder.Current).GameGrid.ReplaceSinkWithSemaphore(sink.BoardSinkEntry, GridDirection.W);
            }
        }

        [UsedImplicitly]
        public void OnEastSinkToggleChanged()
        {
            if (gameGrid != null && gameGrid.CurrentTypeToBuild == GameGrid.TypeToBuild.Platform)
            {
                gameGrid.BuildPlatform(station, num, EastSinkToggle.isOn, WestSinkToggle.isOn);
            }

            // Mirror of the west handler, using end point 1 and the east direction.
            if (EastSinkToggle.isOn && WestSinkToggle.isOn)
            {
                WestSinkToggle.isOn = false;
            }

            // Update world state
            if (Platform == null)
            {
                return;
            }

            if (EastSinkToggle.isOn)
            {
                if (!(Platform.EndPoints[1] is Semaphore semaphore))
                {
                    return;
                }

                if (semaphore.Connections.Count != 1)
                {
                    EastSinkToggle.isOn = false;
                    return;
                }

                ((EditorController)MainControllerHolder.Current).GameGrid.ReplaceSemaphoreWithSink(semaphore.BoardSemaphore);
            }
            else
            {
                if (!(Platform.EndPoints[1] is SinkEntry sink))
                {
                    return;
                }

                ((EditorController)MainControllerHolder.Current).GameGrid.ReplaceSinkWithSemaphore(sink.BoardSinkEntry, GridDirection.E);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Platform == null)
            {
                return;
            }

            MainControllerHolder.Current.Highlight(Platform.GetBoardNode().GetBounds(), BoardTrack.FocusExtends);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            MainControllerHolder.Current.ClearHighlight();
        }
    }
}
