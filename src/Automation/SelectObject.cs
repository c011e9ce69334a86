/*
 * A UI control that lets the player pick a semaphore node or a station, or run custom callbacks,
 * and shows the result as its label. Clicking toggles a selecting mode. Select raises
 * SelectStarted so other instances leave that mode, then passes OnNodeSelected or
 * OnStationSelected to the routing input controller. When the controller calls back, the control
 * stores the pick, refreshes Text and the label, leaves the mode and raises OnSelection plus a
 * SelectObjectSelected event. Hovering highlights the picked object's bounds on the board.
 */
using System;
using DG.Tweening;
using Game.Board;
using Game.Context;
using Game.Hud;
using Game.Railroad;
using JetBrains.Annotations;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using Utils;

namespace Game.Automation
{
    public class SelectObject : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public Blinker Blinker;
        public MultiTargetToggle Button;
        public Button ComponentButton;
        public Colors Colors;
        public TextMeshProUGUI Name;
        public UnityEvent OnCustomSelect;
        public UnityEvent OnCustomDeselect;
        public UnityEvent OnCustomReset;
        public string SelectingText;
        public LocalizedString LocalizedSelectingText;
        public SelectType Type;

        /// <summary>
        /// True from Select until Deselect or a selection callback. It drives ToggleSelect and the
        /// cleanup in OnDisable.
        /// </summary>
        private bool selecting;
        public UnityEvent OnSelection;
        public Node SelectedNode;
        public Station SelectedStation;
        /// <summary>
        /// The label shown when not selecting. Empty or whitespace falls back to SelectingText.
        /// </summary>
        public string Text = "";

        private void Awake()
        {
            // Any Colors set in the inspector is replaced by the main controller's colors before
            // Blinker is given the Name text to colour.
            Colors = MainControllerHolder.Current.GetColors();

            Blinker.Colorable = new ColorableText(Name, Colors);
        }

        private void OnEnable()
        {
            // Subscribes only when a localized string is set, keeping SelectingText in the current
            // language. OnDisable mirrors the same check when it unsubscribes.
            if (!LocalizedSelectingText.IsEmpty) LocalizedSelectingText.StringChanged += UpdateSelectingText;

            Ctx.Deps.EventManager.SelectStarted += OnSelectStarted;
        }

        private void OnDisable()
        {
            // Disabling mid-selection hands the routing controller null, so it does not keep this
            // object's callback.
            if (selecting) Deselect();
            if (!LocalizedSelectingText.IsEmpty) LocalizedSelectingText.StringChanged -= UpdateSelectingText;
            Ctx.Deps.EventManager.SelectStarted -= OnSelectStarted;
        }

        private void OnSelectStarted(SelectObject objectStartingSelection)
        {
            // The instance that starts the selection receives its own event and ignores it.
            if (objectStartingSelection != this && selecting) Deselect();
        }

        private void UpdateSelectingText(string value)
        {
            SelectingText = value;
        }

        private void EnsureBlinking()
        {
            Blinker.EnsureBlinking();
        }

        private void EnsureNotBlinking()
        {
            Blinker.EnsureNotBlinking();
        }

        [UsedImplicitly]
        public void SelectButtonClicked()
        {
            ToggleSelect();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks do nothing while the button is not interactable. Left click toggles, right
            // click clears, and other buttons are ignored.
            if (!ComponentButton.interactable) return;

            if (eventData.button == PointerEventData.InputButton.Left) ToggleSelect();

            else if (eventData.button == PointerEventData.InputButton.Right) ClearSelection();
        }

        public void ClearSelection()
        {
            // Clears the pick by passing true as the flag. OnNodeSelected(null, true) then sets
            // SelectedNode to null, shows SelectingText and raises the selected events with null.
            if (Type == SelectType.Semaphore)
            {
                Ctx.Deps.GameControllers.RoutingInputController?.SetSelectingSemaphore(null, true);
                OnNodeSelected(null, true);
            }
            else if (Type == SelectType.Station)
            {
                Ctx.Deps.GameControllers.RoutingInputController?.SetSelectingStation(null, true);
                OnStationSelected(null, true);
            }
            else if (Type == SelectType.Custom)
            {
                OnCustomReset?.Invoke();
            }
        }

        public void ToggleSelect()
        {
            if (selecting)
                Deselect();
            else
                Select();
        }

        public void Select()
        {
            // Raised before this object registers its callback. Another selecting object of the
            // same type deselects by passing null to the same controller setter, which would
            // otherwise come after this one.
            Ctx.Deps.EventManager.TriggerSelectStarted(this);
            if (Type == SelectType.Semaphore)
            {
                Ctx.Deps.GameControllers.RoutingInputController?.SetSelectingSemaphore(OnNodeSelected, true);
            }
            else if (Type == SelectType.Station)
            {
                Ctx.Deps.GameControllers.RoutingInputController?.SetSelectingStation(OnStationSelected, true);
            }
            else if (Type == SelectType.Custom)
            {
                OnCustomSelect?.Invoke();
            }

            // While waiting for a pick, the label shows the prompt and blinks.
            Button.Highlight();
            Name.text = SelectingText;
            EnsureBlinking();
            selecting = true;
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.SelectObjectSelecting, this);
        }

        public void Deselect()
        {
            // Releases the controller hook first, then runs the same visual reset used by the
            // callbacks.
            if (Type == SelectType.Semaphore)
            {
                Ctx.Deps.GameControllers.RoutingInputController?.SetSelectingSemaphore(null, true);
            }
            else if (Type == SelectType.Station)
            {
                Ctx.Deps.GameControllers.RoutingInputController?.SetSelectingStation(null, true);
            }
            else if (Type == SelectType.Custom)
            {
                OnCustomDeselect?.Invoke();
            }

            DeselectFromCallback();
        }

        /// <summary>
        /// Resets the toggle, highlight, label and flag only, without touching the controller. This
        /// suits callbacks the controller itself is running.
        /// </summary>
        public void DeselectFromCallback()
        {
            Button.isOn = false;
            Button.ClearHighlight();
            Name.text = StringUtils.IsNullEmptyOrWhiteSpace(Text) ? SelectingText : Text;
            EnsureNotBlinking();
            selecting = false;
        }

        public void OnNodeSelected(Node node, bool useNull = false)
        {
            OnNodeSelected(node, null, useNull);
        }

        public void OnNodeSelected(Node node, string name, bool forceNull = false)
        {
            // A null node without forceNull counts as a cancel. For example, OnNodeSelected(null)
            // keeps the old SelectedNode and only leaves selecting mode.
            if (!forceNull && node == null)
            {
                DeselectFromCallback();
                return;
            }

            SelectedNode = node;
            // A null node shows the prompt; an explicit name takes priority over
            // node.FriendlyName.
            Text = node == null ? SelectingText : name == null ? node.FriendlyName : name;
            // Runs after Text is set so the label shows the new pick, and before OnSelection so
            // listeners see selecting already false.
            DeselectFromCallback();
            OnSelection?.Invoke();
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.SelectObjectSelected, SelectedNode);
        }

        /// <summary>
        /// Clears both picks without raising selection events. Deselect then puts SelectingText
        /// back on the label.
        /// </summary>
        public void Reset()
        {
            SelectedNode = null;
            SelectedStation = null;
            Text = SelectingText;
            Deselect();
        }

        public void OnStationSelected(Station station, bool useNull = false)
        {
            // Same cancel rule as for nodes: null without useNull keeps the previous
            // SelectedStation.
            if (station == null && !useNull)
            {
                DeselectFromCallback();
                return;
            }

            SelectedStation = station;
            Text = station == null ? SelectingText : station.Name;
            DeselectFromCallback();
            OnSelection?.Invoke();
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.SelectObjectSelected, SelectedStation);
        }

        public bool IsSelecting()
        {
            return selecting;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The node's board bounds take priority over the station. Nothing is highlighted if
            // there is no pick or it has no board node or sign.
            if (SelectedNode != null && SelectedNode.GetBoardNode() != null)
            {
                MainControllerHolder.Current.Highlight(SelectedNode.GetBoardNode().GetBounds());
            } else if(SelectedStation != null) {
                if (SelectedStation.StationSign != null)
                {
                    MainControllerHolder.Current.Highlight(SelectedStation.StationSign.GetBounds());
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Clears the highlight on exit even if entering set none.
            MainControllerHolder.Current.ClearHighlight();
        }

        public enum SelectType
        {
            Semaphore,
            Station,
            Custom
        }
    }
}
