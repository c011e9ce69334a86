/*
 * Lists the tasks that TasksController currently displays, and raises the sorting order of its
 * canvas while the pointer is over it. Awake records the original order, pointer entry sets it to
 * 20, and pointer exit or the ClosePanel input action restores it. The input handler is attached
 * in OnShow and removed in OnHide.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Hud;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Game.Tasks.Visuals
{
    public class TaskPanel : AbstractListPanel<Task, TaskPanelItem>, IPointerEnterHandler, IPointerExitHandler
    {
        public TaskPanelItem TaskPanelItem;
        public Canvas TaskPanelCanvas;

        private const int sortOrderOnTop = 20;
        private int sortOrderNormal;
        protected override bool ManualLayout => false;

        private readonly List<Task> empty = new List<Task>();

        private void Awake()
        {
            sortOrderNormal = TaskPanelCanvas.sortingOrder;
        }

        protected override void OnShow()
        {
            base.OnShow();
            Deps.InputActions.UiControls.ClosePanel.performed += OnClosePanel;
        }

        protected override void OnHide()
        {
            base.OnHide();
            Deps.InputActions.UiControls.ClosePanel.performed -= OnClosePanel;
        }

        protected override IList<Task> GetItems()
        {
            // Before GameControllers exist, the panel gets an empty list; otherwise ToList copies
            // DisplayedTasks into a snapshot.
            if (Deps.GameControllers == null)
                return empty;

            return Deps.GameControllers.TasksController.DisplayedTasks.ToList();
        }

        protected override TaskPanelItem GetItemPrefab()
        {
            return TaskPanelItem;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            TaskPanelCanvas.sortingOrder = sortOrderOnTop;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            TaskPanelCanvas.sortingOrder = sortOrderNormal;
        }
        
        public void OnClosePanel(InputAction.CallbackContext callbackContext)
        {
            // Restores the normal order even while the pointer is still over the panel.
            TaskPanelCanvas.sortingOrder = sortOrderNormal;
        }
    }
}
