/*
 * Keeps only one child page on: PageToggled switches off every other child page whose
 * MultiTargetToggle is on, and every child is expected to carry that component.
 */
using UIElements;
using UnityEngine;

namespace Game.Hud.Detail.StationPanel
{
    public class PlatformsPagesHolder : MonoBehaviour
    {
        public void PageToggled(Transform toggledPage)
        {
            foreach (Transform page in transform)
            {
                var pageToggle = page.GetComponent<MultiTargetToggle>();
                if (page != toggledPage && pageToggle.isOn)
                {
                    page.GetComponent<MultiTargetToggle>().isOn = false;
                }
            }
        }
    }
}
