/*
 * Switches between the VisibilityPanel children found once at Awake: ShowContent hides them all
 * and then shows one view, optionally resizing this panel to that view plus a 100-unit margin on
 * each axis.
 */
using Game.Controller;
using UnityEngine;

namespace Game.Hud.Panels
{
    public class ContentPanel : AbstractUiView
    {
        public bool ControlSizeAutomatically = true;


        private VisibilityPanel[] panels;

        protected override void Awake()
        {
            base.Awake();
            panels = GetComponentsInChildren<VisibilityPanel>();
        }

        public void ShowContent(AbstractUiView content)
        {
            if (ControlSizeAutomatically)
            {
                RectTransform.sizeDelta = content.RectTransform.sizeDelta + new Vector2(100, 100);
            }

            // Hiding runs before content.Show, so a content view that is itself one of these
            // children ends up visible.
            foreach (var panel in panels)
            {
                panel.Hide();
            }

            content.Show();
        }

        public void HideAll()
        {
            foreach (var panel in panels)
            {
                panel.Hide();
            }
        }
    }
}
