/*
 * Displays a station or station-visit name on a colored background sized to the rendered text.
 * SetStation sets the name, tooltip, font and color and schedules a remeasure. SetStationVisit
 * builds on it with the visit's destination text, and OnUiUpdate rewrites that text when the
 * visit's platform number changes. Showing plays a punch-scale and remeasures if stale. The color
 * follows station color events from Awake until OnDestroy, and ShowUnlockAnimation flashes it into
 * the station color.
 */
using System.Collections;
using DG.Tweening;
using Game.Context;
using Game.Controller;
using Game.Schedule;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;
using Utils;

namespace Game.Hud
{
    public class StationSignUi : AbstractUiView
    {
        public TextMeshProUGUI DestinationText;

        public RectTransform NameBackground;

        public Image NameBackgroundImage;

        public Tooltip FullStationNameTooltip;

        public Color PreUnlockAnimationColor;

        [Header("Platform number")]
        public GameObject PlatformNumber;

        public Image LeftTrackPiece;
        public Image RightTrackPiece;

        [Header("Fonts")]
        public TMP_FontAsset TextNormalFont;
        public TMP_FontAsset TextContrastFont;

        [Header("Localisations")]
        public CachedLocalizedString LSNoStation;

        /// <summary>
        /// Built once with auto-kill off, so every OnShow restarts the same punch instead of
        /// creating a new tween.
        /// </summary>
        private Tweener onShowAnimation;

        private Sequence unlockSequence;

        /// <summary>
        /// False after a station change or a hide, and set by SetSizeDelayed, so the background is
        /// remeasured at most once per show.
        /// </summary>
        private bool sizeUpToDate;

        private Railroad.Station station;
        private StationVisit stationVisit;
        /// <summary>
        /// Platform number the current text was built with; a different number on the visit
        /// triggers a text refresh.
        /// </summary>
        private int? shownPlatformNumber;

        protected override void Awake()
        {
            base.Awake();
            onShowAnimation = transform.DOPunchScale(new Vector3(0.1f, 0.1f ,0.1f), 0.15f, 10, 1f)
                .SetAutoKill(false)
                .OnKill(() => { onShowAnimation = null; });

            Ctx.Deps.EventManager.StationColorChanged += RefreshColor;
        }

        private void OnDestroy()
        {
            onShowAnimation?.Kill();
            unlockSequence?.Kill();
            Ctx.Deps.EventManager.StationColorChanged -= RefreshColor;
        }

        protected override void OnShow()
        {
            // Coroutines need an active object, hence the activeSelf check.
            if (!sizeUpToDate && gameObject.activeSelf)
            {
                StartCoroutine(SetSizeDelayed());
            }

            onShowAnimation.Restart();
        }

        protected override void OnHide()
        {
            sizeUpToDate = false;
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            if(stationVisit == null)
                return;
            
            // For example, shown 2 while the visit now has 3 rebuilds the destination text; equal
            // values skip the work.
            if(shownPlatformNumber == stationVisit.PlatformNumber)
                return;
            
            DestinationText.text = stationVisit.DestinationText();
            shownPlatformNumber = stationVisit.PlatformNumber;
        }

        /// <summary>
        /// Needs a station with a sign, since the sequence reads its default color. It flashes from
        /// the pre-unlock color back to the station color in four steps, about 3.3 s in all with
        /// delays (1 + 0.2, 0.4 + 0.3, 0.2 + 0.2, 0.5 + 0.5).
        /// </summary>
        public void ShowUnlockAnimation()
        {
            NameBackgroundImage.color = PreUnlockAnimationColor;
            gameObject.SetActive(true);
            Show();

            unlockSequence = DOTween.Sequence()
                .Join(NameBackgroundImage.DOColor(station.StationSign.DefaultColor, 0.2f).SetEase(Ease.Flash, 2f, 0f).SetDelay(1f))
                .Append(NameBackgroundImage.DOColor(station.StationSign.DefaultColor, 0.3f).SetEase(Ease.Flash, 4f, 0f).SetDelay(0.4f))
                .Append(NameBackgroundImage.DOColor(station.StationSign.DefaultColor, 0.2f).SetEase(Ease.Flash, 2f, 0f).SetDelay(0.2f))
                .Append(NameBackgroundImage.DOColor(station.StationSign.DefaultColor, 0.5f).SetDelay(0.5f))
                .Play();
        }

        public void SetStationVisit(StationVisit stationVisit)
        {
            // SetStation clears stationVisit, so the visit must be stored after it; the visit's
            // destination text then replaces the plain station name.
            SetStation(stationVisit.Station);
            this.stationVisit = stationVisit;
            DestinationText.color = DestinationText.faceColor;
            DestinationText.text = stationVisit.DestinationText();
            shownPlatformNumber = stationVisit.PlatformNumber;
        }

        public void SetStation(Railroad.Station station)
        {
            this.station = station;
            sizeUpToDate = false;
            DestinationText.text = station?.Name ?? LSNoStation.GetLocalizedString();
            FullStationNameTooltip.Text = station?.Name ?? LSNoStation.GetLocalizedString();
            // Tooltip only for texts longer than 10 characters, e.g. an 11-character name.
            FullStationNameTooltip.enabled = DestinationText.text.Length > 10;
            // Contrast font only for stations whose color requires it; with no station the normal
            // font is used.
            DestinationText.font = station != null
                ? Board.Colors.GetStationColorRequireContrast(station) ? TextContrastFont : TextNormalFont
                : TextNormalFont;
            stationVisit = null;
            
            PlatformNumber.SetActive(false);

            RefreshColor();

            // Remeasures only if this object and its parent, when there is one, are active
            // themselves, since a coroutine cannot start on an inactive object.
            if(gameObject.activeSelf)
                if (transform.parent == null || transform.parent.gameObject.activeSelf)
                    StartCoroutine(SetSizeDelayed());
        }

        private void RefreshColor()
        {
            // Falls back to the global station sign color when no station or no sign is set.
            NameBackgroundImage.color = station?.StationSign?.DefaultColor ?? Ctx.Deps.Colors.StationSignColor;
        }

        private IEnumerator SetSizeDelayed()
        {
            // Set before waiting, so an OnShow during the wait does not start a second
            // measurement.
            sizeUpToDate = true;

            //Width of the label isn't correct until the layout is updated, so we need to wait a frame to calculate size of the label
            yield return new WaitForEndOfFrame();
        
            // Background width is the rendered text width plus 30, e.g. 170 becomes 200; the
            // height is fixed at 60.
            var width = DestinationText.GetRenderedValues().x + 30;
            NameBackground.sizeDelta = new Vector2(width, 60);
            
            yield return null;
        }
    }
}
