/*
 * Page button for the station timeline's platform view. When its toggle turns on, it asks the
 * pages holder to switch off the other pages and rebuilds the timeline's platforms up to
 * MaxPlatformNum; turning it off does nothing.
 */
using Game.Context;
using TMPro;
using UIElements;
using UnityEngine;

namespace Game.Hud.Detail.StationPanel
{
    public class PlatformsPage : MonoBehaviour
    {
        public int MaxPlatformNum { get;  set; }

        public TextMeshProUGUI PageTitle;

        private MultiTargetToggle multiTargetToggle;
        
        private void Start()
        {
            multiTargetToggle = GetComponent<MultiTargetToggle>();
        }

        public void ShowPageClicked()
        {
            if (multiTargetToggle.isOn)
            {
                Ctx.Deps.DetailPanel.StationDetail.Timeline.PlatformsPagesHolder.PageToggled(transform);
                Ctx.Deps.DetailPanel.StationDetail.Timeline.RecreatePlatforms(MaxPlatformNum);
            }
        }
    }
}
