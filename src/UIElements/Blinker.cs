/*
 * Makes a UI element alternate between a highlight color and its default color at a fixed
 * interval, using a coroutine that drives either a Colorable or a Graphic. EnsureBlinking and
 * EnsureNotBlinking can be called repeatedly, since isBlinking guards both. OnDisable stops
 * blinking and remembers that it was on, and OnEnable reloads the highlight color from the main
 * controller's colors and resumes. When both Colorable and TargetGraphic are set, Colorable wins.
 */
using System.Collections;
using Game;
using Game.Board;
using UnityEngine;
using UnityEngine.UI;

namespace UIElements
{
	public class Blinker : MonoBehaviour
	{
		/// <summary>
		/// Seconds each color is held; with 0.5 one full default-to-highlight cycle takes 1 second.
		/// </summary>
		public float Interval = 0.5f;
		[System.Obsolete("use TargetGraphic instead")] 
		public Colorable Colorable;
		public Graphic TargetGraphic;

		private Color highlightColor;
		private Colors colors;
		private Color defaultColor;
		private bool isBlinking;
		/// <summary>
		/// Set only by OnDisable so the next OnEnable restarts blinking; any explicit
		/// EnsureNotBlinking clears it.
		/// </summary>
		private bool resumeBlinking;
		public bool IsBlinking => isBlinking;

		private void OnEnable()
		{
			colors = MainControllerHolder.Current.GetColors();
			// Runs on every enable, so a color given to EnsureBlinking(Color) is replaced by the
			// shared highlight color once the object is re-enabled.
			highlightColor = colors.HighlightedColor;
			if (resumeBlinking)
				EnsureBlinking();
		}

		private void OnDisable()
		{
			// Deactivation stops the coroutines, so the blinking state and color are reset here,
			// and blinking starts again on the next enable.
			bool wasBlinking = isBlinking;
			EnsureNotBlinking();
			// Restored after EnsureNotBlinking because that call clears resumeBlinking.
			resumeBlinking = wasBlinking;
		}
		
		private IEnumerator Blink() {
			if (TargetGraphic == null)
			{
				yield return null;
			}

			while (true)
			{
				// If the graphic already shows the highlight, switch to the default first;
				// otherwise the loop goes straight to the highlight.
				if (TargetGraphic.color == highlightColor)
				{
					TargetGraphic.color = defaultColor;
					yield return new WaitForSeconds(Interval);
				}

				TargetGraphic.color = highlightColor;
				yield return new WaitForSeconds(Interval);
			}
		}

		private IEnumerator BlinkColorable()
		{
			while (true)
			{
				if (Colorable.CurrentColor == Colorable.AlternativeColor)
				{
					Colorable.CurrentColor = Colorable.DefaultColor;
					yield return new WaitForSeconds(Interval);				
				}
				Colorable.CurrentColor = Colorable.AlternativeColor;
				yield return new WaitForSeconds(Interval);
			}
		}

		public void EnsureBlinking(Color highlightColor)
		{
			if (isBlinking) return;
			// defaultColor is captured only here, so the parameterless overload restores whatever
			// color was last captured.
			if (TargetGraphic != null)
				defaultColor = TargetGraphic.color;
			this.highlightColor = highlightColor;
			EnsureBlinking();
		}

		public void EnsureBlinking()
		{
			if (isBlinking)
				return;
			// StartCoroutine needs an active object; returning here leaves isBlinking false so a
			// later call can try again.
			if (!gameObject.activeInHierarchy)
				return;
			// Stops any earlier loop so two coroutines never compete over the color.
			StopAllCoroutines();
			if (Colorable != null)
			{
				StartCoroutine(BlinkColorable());
			}
			else if (TargetGraphic != null)
			{
				StartCoroutine(Blink());
			}
			isBlinking = true;
		}

		public void EnsureNotBlinking()
		{
			resumeBlinking = false;
			if (!isBlinking)
				return;
			StopAllCoroutines();
			isBlinking = false;
			if (Colorable != null)
			{
				Colorable.CurrentColor = Colorable.DefaultColor;	
			}
			else if (TargetGraphic != null)
			{
				TargetGraphic.color = defaultColor;
			}
		}
	}
}
