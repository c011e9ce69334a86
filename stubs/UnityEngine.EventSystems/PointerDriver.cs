// Stand-in for UnityEngine.EventSystems: stand-in-only API on EventSystem that delivers mouse pointer events at a screen point like an input module.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public partial class EventSystem
    {
        /// <summary>
        /// Drives mouse events without an input module. PointerMove raycasts the point once and
        /// copies the first hit into one cached PointerEventData per button. It then sends move,
        /// enter and exit events for the left button, and drag events for every pressed button.
        /// PointerDown and PointerUp call PointerMove first, then send press, click, drop and
        /// end-drag events. PointerClick is a down followed by an up at the same point. Unity's
        /// EventSystem has none of these members; its input modules do this work each frame.
        /// </summary>
        private static readonly Dictionary<PointerEventData.InputButton, PointerEventData> s_Pointer = new Dictionary<PointerEventData.InputButton, PointerEventData>();
        private static readonly HashSet<PointerEventData.InputButton> s_Pressed = new HashSet<PointerEventData.InputButton>();
        private static readonly List<RaycastResult> s_RaycastCache = new List<RaycastResult>();

        public static Vector2 lastPointerPosition { get; private set; }

        public static PointerEventData GetPointerData(PointerEventData.InputButton button)
        {
            if (!s_Pointer.TryGetValue(button, out var data))
            {
                // Left, Right and Middle are 0, 1 and 2, so they get ids -1, -2 and -3, the ids
                // Unity's mouse input uses.
                data = new PointerEventData(current) { button = button, pointerId = -1 - (int)button };
                s_Pointer[button] = data;
            }
            return data;
        }

        public static GameObject PointerMove(Vector2 screenPosition)
        {
            var left = GetPointerData(PointerEventData.InputButton.Left);
            s_RaycastCache.Clear();
            RaycastAllModules(new PointerEventData(current) { position = screenPosition }, s_RaycastCache);
            var raycast = s_RaycastCache.Count > 0 ? s_RaycastCache[0] : default(RaycastResult);
            s_RaycastCache.Clear();
            foreach (PointerEventData.InputButton button in new[] { PointerEventData.InputButton.Left, PointerEventData.InputButton.Right, PointerEventData.InputButton.Middle })
            {
                var data = GetPointerData(button);
                data.delta = screenPosition - data.position;
                data.position = screenPosition;
                data.scrollDelta = Vector2.zero;
                data.pointerCurrentRaycast = raycast;
            }
            lastPointerPosition = screenPosition;
            var over = raycast.gameObject;
            if (left.delta.sqrMagnitude > 0f)
            {
                foreach (var hovered in left.hovered.ToArray())
                {
                    ExecuteEvents.Execute(hovered, left, ExecuteEvents.pointerMoveHandler);
                }
            }
            // Hover enter and exit are tracked only on the left-button data, so the right and
            // middle data always keep an empty hovered list.
            HandlePointerExitAndEnter(left, over);
            foreach (var button in new List<PointerEventData.InputButton>(s_Pressed))
            {
                ProcessDrag(GetPointerData(button));
            }
            return over;
        }

        public static GameObject PointerDown(Vector2 screenPosition, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            PointerMove(screenPosition);
            var data = GetPointerData(button);
            var over = data.pointerCurrentRaycast.gameObject;
            s_Pressed.Add(button);
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.useDragThreshold = true;
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            data.Reset();
            DeselectIfSelectionChanged(over, data);
            var newPressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
            var newClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (newPressed == null)
            {
                newPressed = newClick;
            }
            var time = Time.unscaledTime;
            if (newPressed != null && newPressed == data.lastPress && time - data.clickTime < 0.3f)
            {
                data.clickCount++;
            }
            else
            {
                data.clickCount = 1;
            }
            data.clickTime = time;
            data.pointerPress = newPressed;
            data.rawPointerPress = over;
            data.pointerClick = newClick;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            if (data.pointerDrag != null)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            }
            return newPressed;
        }

        public static GameObject PointerUp(Vector2 screenPosition, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            PointerMove(screenPosition);
            var data = GetPointerData(button);
            var over = data.pointerCurrentRaycast.gameObject;
            s_Pressed.Remove(button);
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            GameObject clicked = null;
            if (data.pointerClick == clickHandler && data.eligibleForClick && clickHandler != null)
            {
                ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
                clicked = clickHandler;
            }
            else if (data.pointerDrag != null && data.dragging)
            {
                ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);
            }
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            data.pointerClick = null;
            if (data.pointerDrag != null && data.dragging)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            }
            data.dragging = false;
            data.pointerDrag = null;
            return clicked;
        }

        public static GameObject PointerClick(Vector2 screenPosition, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            PointerDown(screenPosition, button);
            return PointerUp(screenPosition, button);
        }

        private static void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
        {
            var system = current;
            if (system == null)
            {
                return;
            }
            var selectHandlerGO = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            if (selectHandlerGO != system.currentSelectedGameObject)
            {
                system.SetSelectedGameObject(null, pointerEvent);
            }
        }

        private static void ProcessDrag(PointerEventData data)
        {
            if (data.pointerDrag == null)
            {
                return;
            }
            if (!data.dragging)
            {
                var threshold = current != null ? current.pixelDragThreshold : 10;
                if (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= threshold * threshold)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                    data.dragging = true;
                }
            }
            if (data.dragging)
            {
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
        }

        private static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null)
            {
                return null;
            }
            for (var t1 = g1.transform; t1 != null; t1 = t1.parent)
            {
                for (var t2 = g2.transform; t2 != null; t2 = t2.parent)
                {
                    if (t1 == t2)
                    {
                        return t1.gameObject;
                    }
                }
            }
            return null;
        }

        private static void HandlePointerExitAndEnter(PointerEventData data, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || data.pointerEnter == null)
            {
                foreach (var hovered in data.hovered.ToArray())
                {
                    ExecuteEvents.Execute(hovered, data, ExecuteEvents.pointerExitHandler);
                }
                data.hovered.Clear();
                if (newEnterTarget == null)
                {
                    data.pointerEnter = null;
                    return;
                }
            }
            if (data.pointerEnter == newEnterTarget)
            {
                return;
            }
            var commonRoot = FindCommonRoot(data.pointerEnter, newEnterTarget);
            if (data.pointerEnter != null)
            {
                for (var t = data.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && commonRoot.transform == t)
                    {
                        break;
                    }
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                    data.hovered.Remove(t.gameObject);
                }
            }
            data.pointerEnter = newEnterTarget;
            for (var t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                data.hovered.Add(t.gameObject);
            }
        }
    }
}
