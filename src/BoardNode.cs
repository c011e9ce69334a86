/*
 * Base behaviour for clickable elements of the track board: subclasses supply the underlying
 * railroad Node, bounds and position, and redraw themselves in Refresh, which is empty here. The
 * class keeps a VisualState that the pointer handlers and the public highlight and select methods
 * move between, each change followed by Refresh. CurrentColor turns that state plus the node's
 * allocation and active flags into a colour from the shared palette. It also tracks build mode,
 * editor mode and, through the event manager, whether the track speed tool is selected, and owns a
 * reusable punch-scale tween.
 */
using DG.Tweening;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Controller;
using Game.LevelEditor;
using Game.Railroad;
using UnityEngine;
using UnityEngine.EventSystems;
using FMODUnity;
using static Game.Context.Ctx;

namespace Game
{
    public abstract class BoardNode : MonoBehaviour, Highlightable, IPointerEnterHandler, IPointerExitHandler, IFocusable
    {
        /// <summary>
        /// Current display state; setters below change it and then call Refresh so subclasses can
        /// redraw.
        /// </summary>
        public VisualState State { get; set; }
        public abstract Node GetNodeForVisualState();
        public abstract Bounds GetBounds();
        public abstract Vector3 GetPosition();
        public StudioEventEmitter HoverAudio;

        public ScrollText ScrollTextPrefab;
        public EventReference LockedClick;

        protected Colors Colors;
        /// <summary>
        /// Detail selection is only offered while the secondary modifier key is held, and is off
        /// unless a subclass enables it.
        /// </summary>
        protected virtual bool CanBeSelectedForDetail => false;
        /// <summary>
        /// Gates the normal hover highlight in OnPointerEnter.
        /// </summary>
        protected virtual bool CanBeSelected => true;

        protected IGameControllers GameControllers;
        protected bool InBuildMode = false;
        protected bool InEditor = false;
        protected bool changingTrackSpeed = false;

        /// <summary>
        /// True while the precision key is held, in build mode, or in the editor.
        /// </summary>
        protected bool IsPrecisionRequired =>
            Context.Ctx.Deps.InputController.PrecessionKeyPressed()
            || InBuildMode || InEditor;

        /// <summary>
        /// Kept so the same tween can be replayed; set to null once the tween is killed.
        /// </summary>
        private DG.Tweening.Tweener punchScale;

        protected virtual void Awake()
        {
            Colors = Context.Ctx.Deps.Colors;
            GameControllers = Context.Ctx.Deps.GameControllers;

            // Punches the scale by 0.1 on each axis over 0.15 s with 10 vibrations and elasticity
            // 1. Auto-kill is off so the tween survives after playing and PunchScale can restart
            // it; OnKill clears the field.
            this.punchScale = base.transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.15f, 10, 1f)
                .SetAutoKill(false)
                .OnKill(() => this.punchScale = null);
        }

        private void OnDestroy()
        {
            // With auto-kill off the tween is not released when it finishes, so it is killed with
            // the object.
            this.punchScale?.Kill();
        }

        /// <summary>
        /// Build mode is only switched on here, and only when Awake found the game controllers; it
        /// is never switched off on enable. InEditor is recomputed on each enable from the current
        /// main controller.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (GameControllers != null)
            {
                var gameMode = Context.Ctx.Deps.GameController.CurrentGameMode;
                if (gameMode == GameController.GameMode.Building)
                {
                    BuildModeOn();
                }
            }

            InEditor = MainControllerHolder.Current is EditorController;

            Deps.EventManager.StartListening(
                Deps.EventManager.BuildPlaceableItemSelected, TypeToBuildChanged);
        }

        protected virtual void OnDisable()
        {
            Deps.EventManager.StopListening(
                Deps.EventManager.BuildPlaceableItemSelected, TypeToBuildChanged);
        }

        /// <summary>
        /// Selecting the track speed tool sets the flag and redraws; switching to any other tool
        /// redraws once while the flag is still true and then clears it, and other tool changes do
        /// nothing.
        /// </summary>
        private void TypeToBuildChanged(object[] args)
        {
            var typeToBuild = (GameGrid.TypeToBuild)args[0];
            if (typeToBuild == GameGrid.TypeToBuild.TrackSpeedChange)
            {
                changingTrackSpeed = true;
                Refresh();
            }
            else if (changingTrackSpeed)
            {
                Refresh();
                changingTrackSpeed = false;
            }
        }

        public virtual void PunchScale()
        {
            // Replays the punch from the start, including any delay; this needs the tween created
            // in Awake and not yet killed.
            punchScale.Restart(true);
        }

        /// <summary>
        /// Colour order: white without a palette, the free colour when hidden or without a node,
        /// then the allocation colour, then overrides by State, and finally the non-active colour
        /// for an inactive node unless the state cleared isActive. An inactive node in
        /// PossibleToBuy gives PossibleBuildColor, an inactive node in Normal gives NonActiveColor,
        /// and an active occupied node in Normal gives OccupiedColor.
        /// </summary>
        public Color CurrentColor
        {
            get
            {
                if (Colors == null)
                {
                    return Color.white;
                }

                var result = Colors.FreeTrackColor;
                if (State == VisualState.Hidden)
                {
                    return result;
                }

                var isActive = true;
                var node = GetNodeForVisualState();
                if (node == null)
                {
                    return Colors.FreeTrackColor;
                }

                switch (node.AllocationState)
                {
                    case Node.State.Allocated:
                        result = Colors.AllocatedColor;
                        break;
                    case Node.State.Free:
                        result = Colors.FreeTrackColor;
                        break;
                    case Node.State.Occupied:
                        result = Colors.OccupiedColor;
                        break;
                    case Node.State.Shunting:
                        result = Colors.ShuntingColor;
                        break;
                }

                switch (State)
                {
                    case VisualState.PossibleToBuy:
                        if (!node.Active)
                        {
                            isActive = false;
                            result = Colors.PossibleBuildColor;
                        }
                        break;
                    case VisualState.Selected:
                        result = Colors.SemaphoreSelectedColor;
                        break;

                    case VisualState.BySpeed:
                        // && binds tighter than ||, so speed colouring applies when the grid
                        // exists with the speed tool selected, or when the node is free.
                        if (Context.Ctx.Deps.GameGrid != null
                            && Context.Ctx.Deps.GameGrid.CurrentTypeToBuild == GameGrid.TypeToBuild.TrackSpeedChange
                            || node.AllocationState == Node.State.Free)
                        {
                            result = GetBySpeedColor();
                        }
                        break;
                    case VisualState.PossibleRouteDestination:
                        result = Colors.PossibleColor;
                        break;
                    case VisualState.HighlightedForSelection:
                    case VisualState.HighlightedBySpeed:
                    case VisualState.HighlightedForRouteDestination:
                    case VisualState.HighlightedForBuy:
                        result = Colors.HighlightedColor;
                        break;
                    case VisualState.HighlightedForRouteThrough:
                        result = Colors.PreallocatedColor;
                        break;
                    case VisualState.Hidden:
                        result = Colors.NonActiveColor;
                        isActive = false;
                        break;
                }

                if (isActive && !node.Active)
                {
                    return Colors.NonActiveColor;
                }

                return result;
            }
        }

        /// <summary>
        /// Empty here; every state change calls it so subclasses can repaint.
        /// </summary>
        public virtual void Refresh()
        {
        }

        /// <summary>
        /// Removing a board node destroys its whole game object.
        /// </summary>
        public virtual void Clear()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Default speed colour; subclasses can return a colour for the track speed.
        /// </summary>
        public virtual Color GetBySpeedColor()
        {
            return Colors.FreeTrackColor;
        }

        /// <summary>
        /// With the secondary modifier held only the detail highlight is tried, and the method
        /// returns. Otherwise an active, unoccupied node in Normal gets the selection highlight, a
        /// route destination gets the route highlight and a purchasable node gets the buy
        /// highlight, each with the hover sound if one is set. GetNodeForVisualState must not
        /// return null here.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (Context.Ctx.Deps.InputController.SecondaryModifKeyPressed())
            {
                if (CanBeSelectedForDetail && State != VisualState.BySpeed)
                {
                    HighlightForSelection();
                    if (HoverAudio != null)
                    {
                        HoverAudio.Play();
                    }
                }

                return;
            }

            if (CanBeSelected && GetNodeForVisualState().Active && State == VisualState.Normal
                && GetNodeForVisualState().AllocationState != Node.State.Occupied)
            {
                HighlightForSelection();
                if (HoverAudio != null)
                {
                    HoverAudio.Play();
                }
            }

            if (GetNodeForVisualState().Active && State == VisualState.PossibleRouteDestination)
            {
                HighlightForRouteTo();
                if (HoverAudio != null)
                {
                    HoverAudio.Play();
                }
            }
            else if (State == VisualState.PossibleToBuy)
            {
                HighlightForBuy();
                if (HoverAudio != null)
                {
                    HoverAudio.Play();
                }
            }
        }

        /// <summary>
        /// Undoes only the highlight states: selection goes back to Normal, route highlights to a
        /// possible destination, and the buy highlight to PossibleToBuy.
        /// </summary>
        public virtual void OnPointerExit(PointerEventData eventData)
        {
            switch (State)
            {
                case VisualState.HighlightedForSelection:
                    Deselect();
                    break;
                case VisualState.HighlightedForRouteDestination:
                case VisualState.HighlightedForRouteThrough:
                    PossibleToRouteTo();
                    break;
                case VisualState.HighlightedForBuy:
                    PossibleToBuy();
                    break;
            }
        }

        public virtual void Hide()
        {
            State = VisualState.Hidden;
            Refresh();
        }

        /// <summary>
        /// Only refreshes; State is left as it is here.
        /// </summary>
        public virtual void PossibleToBuy()
        {
            Refresh();
        }

        public virtual void PossibleToRouteTo()
        {
            // The guard skips the redraw when the state is already set.
            if (State != VisualState.PossibleRouteDestination)
            {
                State = VisualState.PossibleRouteDestination;
                Refresh();
            }
        }

        public virtual void HighlightForRouteTo()
        {
            State = VisualState.HighlightedForRouteDestination;
            Refresh();
        }

        public void HighlightForRouteThrough()
        {
            if (State != VisualState.HighlightedForRouteThrough)
            {
                State = VisualState.HighlightedForRouteThrough;
                Refresh();
            }
        }

        public virtual void HighlightForSelection()
        {
            State = VisualState.HighlightedForSelection;
            Refresh();
        }

        public virtual void HighlightForBuy()
        {
            State = VisualState.HighlightedForBuy;
            Refresh();
        }

        public virtual void Deselect()
        {
            State = VisualState.Normal;
            Refresh();
        }

        public virtual void Select()
        {
            State = VisualState.Selected;
            Refresh();
        }

        /// <summary>
        /// Only the route-destination highlight counts as highlighted here.
        /// </summary>
        public virtual bool IsHighlighted()
        {
            return State == VisualState.HighlightedForRouteDestination;
        }

        public void SetName(string nodeName)
        {
            name = nodeName;
        }

        /// <summary>
        /// Flags used by IsPrecisionRequired; subclasses may also redraw.
        /// </summary>
        public virtual void BuildModeOn()
        {
            InBuildMode = true;
        }

        public virtual void BuildModeOff()
        {
            InBuildMode = false;
        }
    }
}
