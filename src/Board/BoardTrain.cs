/*
 * Draws one train on the board as a row of pooled vehicle sprites, one per entry of its track
 * overlay, and keeps the label, headlight and highlight in step with the train. Refresh has the
 * overlay rebuild itself and moves the root. If only the position moved, it shifts the cached
 * bounds; otherwise Redraw grows or shrinks the car list and places every car. Setting
 * IsHighlighted or IsSelected forces the next Refresh into a full redraw. Handlers registered in
 * OnEnable hide the holder while track speed changes are being built, and replay the arrival
 * animation when this train's detail is shown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Game.Context;
using Game.Hud.Notification;

using DG.Tweening;

using Game.Board.Build;
using Game.Railroad;

using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.EventSystems;

using Utils;
using Game.Board;
using FMODUnity;
using Game.Schedule;

namespace Game.Board
{
    public class BoardTrain : MonoBehaviour, IFocusable, IPointerEnterHandler, IPointerExitHandler
    {
        public BoardVehicle BoardVehiclePrefab;

        public GameObject Holder;

        public TrainAlerts TrainAlerts;

        public TrainLabel TrainLabel;
        public Transform LightHolder;
        public Light2D Light;

        public TrackOverlay TrackOverlay;

        public Sprite NumberHighlightSprite;
        public Sprite NumberNormalSprite;
        public StudioEventEmitter ArrivalSound;
        public StudioEventEmitter HoverSound;

        /// <summary>
        /// The setter also initializes TrainAlerts with the new train, so TrainAlerts must already
        /// be assigned when a train is set.
        /// </summary>
        public Game.Train.Train Train
        {
            get { return train; }
            set
            {
                train = value;
                TrainAlerts.Init(train);
            }
        }

        /// <summary>
        /// Cars currently drawn, in overlay order: index i shows overlay entry i, and Redraw keeps
        /// this count equal to the overlay count.
        /// </summary>
        readonly List<BoardVehicle> boardVehicles = new List<BoardVehicle>();

        /// <summary>
        /// Off-screen spot the root is parked at when the overlay has a position but is not on the
        /// board.
        /// </summary>
        readonly Vector3 nonVisibleTrainPosition = new Vector3(-1000, -1000);

        bool isHighlighted;
        bool isSelected;

        /// <summary>
        /// Set by ForceRedraw and cleared by Refresh just before a full Redraw; while it is set,
        /// the position-only shortcut in Refresh is skipped.
        /// </summary>
        bool forceRedraw;

        /// <summary>
        /// Cached union of the aligned cars' bounds from the last Redraw, shifted by the position
        /// delta on position-only refreshes.
        /// </summary>
        Bounds boardVehiclesBounds;

        Game.Train.Train train;

        /// <summary>
        /// Stays false until the first full redraw, so the first Refresh can never take the
        /// position-only shortcut.
        /// </summary>
        bool firstPass;

        float nextLabelUpdate;

        public void OnEnable()
        {
            Ctx.Deps.EventManager.SettingsChanged += UpdateSettings;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.BuildPlaceableItemSelected, TypeToBuildChanged);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainDetailShown, TrainDetailShown);
            // Applies the current light setting right away, so the light matches the settings
            // without waiting for a change event.
            UpdateSettings();
        }


        private void OnDisable()
        {
            Ctx.Deps.EventManager.SettingsChanged -= UpdateSettings;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.BuildPlaceableItemSelected, TypeToBuildChanged);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainDetailShown, TrainDetailShown);
        }

        private void TrainDetailShown(object[] arg0)
        {
            // Only the train whose detail was shown replays the arrival animation, with a
            // near-zero gap between cars.
            if (((Game.Train.Train)arg0[0]).Equals(Train))
            {
                StartCoroutine(ArriveAnimation(0.001f));
            }
        }

        private void TypeToBuildChanged(object[] args)
        {
            // The whole train holder is hidden while track speed changes are the selected build
            // item, and shown again for any other item.
            if ((GameGrid.TypeToBuild)args[0] == GameGrid.TypeToBuild.TrackSpeedChange)
            {
                Holder.SetActive(false);
            }
            else
            {
                Holder.SetActive(true);
            }
        }

        private void UpdateSettings()
        {
            Light.enabled = PlayerSettings.Get2dLights();
        }


        void RefreshLightVisibility()
        {
            // The headlamp is on only when the train has a head that is visible and the precession
            // key is not pressed.
            bool isLampLightOn = this.Train.Head != null && this.Train.HeadIsVisible && !Ctx.Deps.InputController.PrecessionKeyPressed();

            // Skips SetActive when nothing would change, since this runs every frame from Update.
            if (isLampLightOn == LightHolder.gameObject.activeSelf) return;

            LightHolder.gameObject.SetActive(isLampLightOn);
        }

        /// <summary>
        /// Specifies whether this BoardTrain should be visualized as a highlighted one; highlighted
        /// trains are bigger and attract attention better than the standard ones.
        /// </summary>
        public bool IsHighlighted
        {
            get { return isHighlighted; }
            set
            {
                // Unity's overridden Equals treats a destroyed object as equal to null, so setting
                // this on a destroyed train does nothing.
                if (this.Equals(null)) return;

                isHighlighted = value;
                // ForceRedraw has to come before Refresh, so the car highlight is reapplied even
                // when the train has not moved.
                ForceRedraw();
                Refresh();
            }
        }

        /// <summary>
        /// Specifies whether a BoardTrain should be selected; selected trains
        /// are behaving the same a  highlighted ones.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (this.Equals(null)) return;

                isSelected = value;
                ForceRedraw();
                Refresh();
            }
        }

        /// <summary>
        /// Null when the train is off the board. At a head node that is not a track, the node
        /// derives the heading from the side the train backs from. Otherwise the overlay heading
        /// gives West for negative x and East for any other value; a null overlay also yields East,
        /// because the lifted comparison is false.
        /// </summary>
        public RailroadDirection? Direction
        {
            get
            {
                if (!Train.OnBoard)
                    return null;
                Connection head = Train.Head;
                if (head != null && !(Train.Head is Track))
                    return head.HeadingFrom(Train.BacksFrom);
                else
                    return TrackOverlay?.Heading.x < 0 ? RailroadDirection.West : RailroadDirection.East;
            }
        }

        public void ForceRedraw()
        {
            forceRedraw = true;
        }

        void Awake()
        {
           // Each train gets its own overlay, which Refresh rebuilds from the train's state.
           TrackOverlay = new TrackOverlay();
        }

        void Update()
        {
            if (Train == null) return; // Unity's Update() can be invoked even before the system start
            RefreshLightVisibility();

            // The label text is refreshed every frame only while the label is active; Refresh
            // decides when it is shown.
            if (!TrainLabel.isActiveAndEnabled) return;

            TrainLabel.UpdateTrainText(this);
        }

        public void Refresh()
        {

            // A head position of zero means nothing is drawn, and the train keeps its previous
            // placement.
            if (Train.HeadPosition == 0) return;

            Vector3? oldPosition = TrackOverlay.Position;
            // The old position is captured before the rebuild so that the shortcut below can
            // compute the delta. ConstructTrainOverlay returns whether a full redraw is needed.
            bool needsRedraw = TrackOverlay.ConstructTrainOverlay();

            if (TrackOverlay.Position != null)
            {
                // A z of -5 places the train in front of the board plane. An overlay that is not
                // on the board parks the train at the hidden position instead.
                transform.localPosition = TrackOverlay.OnBoard
                    ? new Vector3(TrackOverlay.Position.Value.x, TrackOverlay.Position.Value.y, -5f)
                    : nonVisibleTrainPosition;
            }


            // Example: an old position of (10,0) and a new one of (14,0) move the bounds center by
            // (4,0) and keep its extents. If the new position is null, control falls through to a
            // full redraw.
            if (!needsRedraw && !forceRedraw && firstPass && oldPosition != null)
            {
                // The only parameter that has changed is the position. We should only adjust it and do not perform a full redraw.
                if (TrackOverlay.Position != null)
                {
                    boardVehiclesBounds = new Bounds(
                        boardVehiclesBounds.center + TrackOverlay.Position.Value - oldPosition.Value,
                        boardVehiclesBounds.extents);
                    return;
                }
            }

            // Marks the first full pass as done and consumes the force flag before redrawing, so
            // the next Refresh can use the shortcut again.
            firstPass = true;

            forceRedraw = false;

            Bounds? bounds = Redraw();
            // With drawn cars and a visible head, the full label goes at the train's leading end,
            // and the headlight is turned from Vector3.left toward the overlay heading.
            if (bounds != null && Train.HeadIsVisible)
            {
                TrainLabel.gameObject.SetActiveWithCheck(true);
                TrainLabel.UpdatePosition(TextLabelPosition(), true);
                TrainLabel.ShowShortVersion = false;
                if (TrackOverlay.OnBoard)
                {
                    Vector3 direction = TrackOverlay.Heading;
                    Quaternion xRotation = Quaternion.FromToRotation(Vector3.left, direction);
                    LightHolder.transform.rotation = xRotation;
                }
            }
            else
            {
                // Otherwise the head node may supply a short-label position; Vector3.zero, which
                // is also used when there is no head, hides the label.
                Vector3 position = Vector3.zero;
                if (Train.Head != null)
                    position = Train.Head.TrainLabelPosition(Train);

                if (position.Equals(Vector3.zero))
                    TrainLabel.gameObject.SetActiveWithCheck(false);
                else
                {
                    TrainLabel.gameObject.SetActiveWithCheck(true);
                    TrainLabel.UpdatePosition(position, false);
                    TrainLabel.ShowShortVersion = true;
                }
            }
        }

        private Vector3 TextLabelPosition()
        {
            // An empty overlay gives Vector3.zero. A heading with x >= 0 uses the start of the
            // first car, and a west heading uses the end of the last car.
            if (TrackOverlay.Count == 0)
            {
                return Vector3.zero;
            }
            if (!(TrackOverlay.Heading.x < 0))
            {
                return TrackOverlay.VehicleOverlayStart(0);
            }
            return TrackOverlay.VehicleOverlayEnd(TrackOverlay.Count - 1);
        }

        private Bounds? Redraw()
        {
            // Clean up any excess boardVehicles if necessary.
            while (TrackOverlay.Count < boardVehicles.Count)
            {
                // Removes from the end, so each kept car still sits at the index of its overlay
                // entry.
                int last = boardVehicles.Count - 1;
                boardVehicles[last].Clear();
                boardVehicles.RemoveAt(last);
            }

            // Make sure we have enough boardVehicles.
            for (int i = boardVehicles.Count; TrackOverlay.Count > i; i++)
            {
                // Create new boardVehicle from the prefab.
                BoardVehicle boardVehicle = BoardVehiclePrefab.GetPooledInstance<BoardVehicle>(transform);
                // Cars come from a pool under this transform; each is linked back to this train
                // and named by its index, e.g. Car:0.
                boardVehicle.ParentTrain = this;
                boardVehicle.name = $"Car:{i}";
                boardVehicles.Add(boardVehicle);
            }

            // Make sure we have the right boardVehicles and the right color, then move/rotate it to where we need to be; compute bounds.
            Bounds boardVehiclesBounds = new Bounds(Vector3.zero, Vector3.zero);
            // Bounds cover cars only up to the first gap: once a car's start differs from the
            // previous car's end, this flag stays set and later cars are left out.
            bool boardVehiclesNotAligned = false;
            bool boardVehiclesBoundsInitialized = false;
            Vector3? previousTrackEnd = null;
            for (int i = 0; i < TrackOverlay.Count; i++)
            {
                BoardVehicle boardVehicle = boardVehicles[i];

                // Every car takes its prototype, highlight and operation mode again on each full
                // redraw.
                boardVehicle.Prototype = TrackOverlay.Prototypes[i];
                boardVehicle.Highlight = (IsHighlighted || IsSelected);
                boardVehicle.TrainOperationMode = Train.OperationMode;

                // The center is the midpoint of the car's segment: a start of (0,0) and an end of
                // (40,0) give (20,0).
                boardVehicle.Center = (TrackOverlay.VehicleOverlayStart(i) + TrackOverlay.VehicleOverlayEnd(i)) / 2;
                boardVehicle.Head = TrackOverlay.VehicleOverlayStart(i);

                boardVehicle.RedrawIfNeeded();

                if (previousTrackEnd != null)
                {
                    if (!previousTrackEnd.Value.Equals(TrackOverlay.VehicleOverlayStart(i)))
                    {
                        boardVehiclesNotAligned = true;
                    }
                }

                if (!boardVehiclesNotAligned)
                {
                    Bounds bounds = boardVehicle.GetBounds();
                    if (!boardVehiclesBoundsInitialized)
                    {
                        boardVehiclesBounds = bounds;
                        boardVehiclesBoundsInitialized = true;
                    }
                    else
                    {
                        boardVehiclesBounds.Encapsulate(bounds);
                    }
                }

                previousTrackEnd = TrackOverlay.VehicleOverlayEnd(i);
            }

            // Null only for an empty overlay, because the first car is always measured; Refresh
            // then takes the short-label branch.
            if (!boardVehiclesBoundsInitialized)
            {
                return null;
            }

            // Stores the result in the field that the position shortcut shifts.
            this.boardVehiclesBounds = boardVehiclesBounds;
            return boardVehiclesBounds;
        }

        /// <summary>
        /// Destroys this train
        /// </summary>
        public void Clear()
        {
            foreach (BoardVehicle boardVehicle in boardVehicles)
            {
                boardVehicle.Clear();
            }

            Destroy(gameObject);
        }

        public void TrainStoppedAtStation(StationVisit stationVisit)
        {
            // Non-stop visits skip the sound and the animation, but every car is still forced to
            // redraw.
            if (!stationVisit.NonStop)
            {
                ArrivalSound.Play();

                StartCoroutine(ArriveAnimation());
            }

            foreach (BoardVehicle boardVehicle in boardVehicles)
                boardVehicle.ForceRedraw();
        }

        IEnumerator ArriveAnimation(float waitTime = 0.05f)
        {
            // Iterates over a copy, because Redraw can change boardVehicles while this coroutine
            // waits between cars; entries failing ObjectUtils.NotNull are skipped.
            List<BoardVehicle> boardVehiclesShallow = new List<BoardVehicle>(boardVehicles);

            foreach (BoardVehicle boardVehicle in boardVehiclesShallow.Where(ObjectUtils.NotNull))
            {
                boardVehicle.Arrive();
                // Cars arrive waitTime seconds apart: with the default of 0.05 s, four cars start
                // at 0, 0.05, 0.10 and 0.15 s.
                yield return new WaitForSeconds(waitTime);
            }
        }

        public Bounds GetBounds()
        {
            // A head that exists but is hidden uses its board node's bounds; when the head is a
            // tunnel, the node it heads towards is used instead.
            if (Train.Head != null && !Train.HeadIsVisible && Train.Head.GetBoardNode() != null)
            {
                if (Train.Head is Tunnel)
                {
                    return Train.HeadsTowards.GetBoardNode().GetBounds();
                }
                return Train.Head.GetBoardNode().GetBounds();
            }
            else
            {
                // With no cars drawn yet, the bounds collapse to the train's own position.
                if (boardVehicles.Count == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                // Starts from the first car's bounds rather than an empty Bounds, which would also
                // pull in the origin.
                Bounds bounds = boardVehicles[0].SpriteRenderer.bounds;
                foreach (BoardVehicle boardVehicle in boardVehicles)
                {
                    bounds.Encapsulate(boardVehicle.SpriteRenderer.bounds);
                }

                return bounds;
            }
        }

        /// <summary>
        /// Hovering highlights through IsHighlighted, which forces a full redraw, and plays the
        /// hover sound; leaving clears the highlight silently.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            IsHighlighted = true;
            HoverSound.Play();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IsHighlighted = false;
        }
    }
}
