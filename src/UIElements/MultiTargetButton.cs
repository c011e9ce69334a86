/*
 * Extends the standard button so that each state transition tints a whole array of graphics
 * instead of one, and adds a right-click event. State colors come from the button's color block,
 * scaled by its multiplier. A selected flag set by Highlight replaces them with the highlighted
 * color until ClearHighlight. Left clicks go through the base button; right clicks raise
 * onRightClick only when the button is active and interactable.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace UIElements
{
	/// <summary>
	/// Rapidly apply graphic changes to multiple graphical components in each mode
	/// </summary>
	public class MultiTargetButton : Button, IPointerClickHandler
	{
		[SerializeField] public Graphic[] m_TargetGraphics;
		private bool selected;
		
		// Event delegates triggered on right click.
		[FormerlySerializedAs("onRightClick")]
		[SerializeField]
		private ButtonClickedEvent m_OnRightClick = new ButtonClickedEvent();
		
		public ButtonClickedEvent onRightClick
		{
			get { return m_OnRightClick; }
			set { m_OnRightClick = value; }
		}
		
		public override void OnPointerClick(PointerEventData eventData)
		{
			// The base handles the left button and ignores other buttons, so only a right click
			// goes on to AltPress.
			base.OnPointerClick(eventData);

			if (eventData.button != PointerEventData.InputButton.Right)
				return;

			AltPress();
		}

		private void AltPress()
		{
			if (!IsActive() || !IsInteractable())
				return;

			UISystemProfilerApi.AddMarker("Button.onRightClick", this);
			m_OnRightClick.Invoke();
		}

		protected override void DoStateTransition(Selectable.SelectionState state, bool instant)
		{
			if (!gameObject.activeInHierarchy)
				return;

			Color tintColor;
			switch (state)
			{
				case Selectable.SelectionState.Normal:
					tintColor = this.colors.normalColor;
					break;
				case Selectable.SelectionState.Highlighted:
					tintColor = this.colors.highlightedColor;
					break;
				case Selectable.SelectionState.Pressed:
					tintColor = this.colors.pressedColor;
					break;
				case Selectable.SelectionState.Selected:
					tintColor = this.colors.selectedColor;
					break;
				case Selectable.SelectionState.Disabled:
					tintColor = this.colors.disabledColor;
					break;
				default:
					tintColor = Color.black;
					break;
			}
			// Replaces any state color, so a highlighted button looks the same whether normal,
			// pressed or disabled.
			if (selected)
				tintColor = colors.highlightedColor;
			
			StartColorTween(tintColor * this.colors.colorMultiplier, instant);
		}

		private void StartColorTween(Color targetColor, bool instant)
		{
			if (m_TargetGraphics == null || m_TargetGraphics.Length == 0)
				return;

			foreach (var currentGraphic in m_TargetGraphics)
			{
				// The duration is zero when instant; the two true flags ignore time scale and
				// include alpha in the fade.
				currentGraphic.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, true, true);
			}
		}

		/// <summary>
		/// Visually selected button (clicked, but pointer is over another control). Default (non-selected) otherwise.
		/// </summary>
		public void Highlight()
		{
			if (!IsInteractable())
				return;
			selected = true;
			DoStateTransition(currentSelectionState, true);
		}

		public void ClearHighlight()
		{
			selected = false;
			DoStateTransition(currentSelectionState, true);
		}

		public bool IsSelected()
		{
			return selected;
		}
	}
}
