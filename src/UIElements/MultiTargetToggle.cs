/*
 * Toggle counterpart of MultiTargetButton that tints an array of graphics for each selection
 * state. With IsButton set, a toggle that is on is drawn in the highlighted color, like a held
 * button, and a toggle that is off returns to the normal color. SetIsOnWithoutNotify and
 * ValueChanged refresh the tint when the value changes without a state transition.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIElements
{
	/// <summary>
	/// Rapidly apply graphic changes to multiple graphical components in each mode
	/// </summary>
	public class MultiTargetToggle : Toggle
	{
		[SerializeField] public Graphic[] m_TargetGraphics;
		private bool selected;
		public bool IsButton;
		
		/// <summary>
		/// Hides the base method rather than overriding it, so calls through a Toggle reference
		/// skip this tint refresh.
		/// </summary>
		public void SetIsOnWithoutNotify(bool value)
		{
			var prevState = isOn;
			base.SetIsOnWithoutNotify(value);
			if (prevState != value)
			{
				ValueChanged();
			}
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
			if (selected || IsButton && isOn)
				tintColor = colors.highlightedColor;
			
			StartColorTween(tintColor * this.colors.colorMultiplier, instant);
		}

		private void StartColorTween(Color targetColor, bool instant)
		{
			if (m_TargetGraphics == null || m_TargetGraphics.Length == 0)
				return;

			foreach (var currentGraphic in m_TargetGraphics)
			{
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
			// While disabled the toggle receives no pointer events, so hovering another control
			// cannot change the highlight until ClearHighlight enables it again.
			enabled = false;
			DoStateTransition(currentSelectionState, true);
		}

		public void ClearHighlight()
		{
			selected = false;
			enabled = true;
			DoStateTransition(currentSelectionState, true);
		}

		public void ValueChanged()
		{
			// Forcing Normal stops an IsButton toggle that is off from keeping the pressed or
			// selected tint it had when clicked.
			DoStateTransition(IsButton && !isOn ? SelectionState.Normal : currentSelectionState, true);
		}
	}
}
