/*
 * Keeps a time-speed button in step with the time controller's speed limit on every frame, and
 * shows selection with a border and a highlight.
 */
using UIElements;
using Game.Context;
using UnityEngine;
using UnityEngine.UI;
#nullable enable
namespace Game.Time
{
    public class TimeButton : MonoBehaviour
    {
        public Image Border;
        public MultiTargetButton Button;

        [Header("Tooltips")] public Hud.Tooltip PrimaryTooltip;
        public Hud.Tooltip DisabledBySpeedConstraintTooltip;

        [Header("Config")] public int TimeMultiplier;

        private void Update()
        {
            var speedConstraint = Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint;
            // With no constraint every button is enabled. With a limit of 2, a button whose
            // multiplier is 4 is disabled and shows the other tooltip.
            var enabled = speedConstraint == null || speedConstraint >= TimeMultiplier;
            Button.interactable = enabled;
            PrimaryTooltip.enabled = enabled;
            DisabledBySpeedConstraintTooltip.enabled = !enabled;
        }

        public void Select()
        {
            Border.enabled = true;
            Button.Highlight();
        }

        public void Deselect()
        {
            Button.ClearHighlight();
            Border.enabled = false;
        }
    }
}
