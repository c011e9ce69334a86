/*
 * Exposes pointer enter, pointer exit and continuous hover as events that can be assigned in the
 * inspector. The enter and exit handlers toggle a flag, and on each UI update the hovering event
 * fires while that flag shows the pointer is still over the object.
 */
using Game.Controller;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UIElements
{
	[System.Serializable]
	public class AssignableEvent : UnityEngine.Events.UnityEvent
	{
		
	}
	
	public class HoverAction : AbstractUiView, IPointerEnterHandler, IPointerExitHandler
	{
		public AssignableEvent OnPointerEnterAction;
		public AssignableEvent OnPointerExitAction;
		public AssignableEvent OnPointerHoveringAction;

		private bool pointerOverObject = false;

		public void OnPointerEnter(PointerEventData eventData)
		{
			OnPointerEnterAction.Invoke();
			pointerOverObject = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			OnPointerExitAction.Invoke();
			pointerOverObject = false;
		}

		protected override void OnUiUpdate()
		{
			base.OnUiUpdate();
			if (pointerOverObject)
			{
				OnPointerHoveringAction.Invoke();
			}
		}
	}
}
