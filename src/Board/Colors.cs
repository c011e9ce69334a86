/*
 * Holds the game's palette as colors set in the inspector. The track speed, timeline, station sign
 * and station pool colors are read and written through player preferences, with the inspector
 * values passed as fallbacks. Setting a speed color stores the preference and rebuilds the
 * SpeedColors array; the timeline and sign setters only store the preference. Awake copies the
 * inspector station pool as defaults and builds the speed cache. The static helpers read the
 * instance reached through Ctx.Deps and pick a station's color and contrast flag from the
 * station's color index.
 */
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Board
{
    public class Colors : MonoBehaviour
    {
        [Header("Uncategorised")]
        public Color DefaultColor;
        public Color FreeTrackColor;
        public Color PossibleColor;
        public Color HighlightedColor;
        public Color OccupiedColor;
        public Color PreallocatedColor;
        public Color AllocatedColor;
        public Color AllocatedColorDark;
        public Color ShuntingColor;
        public Color SemaphoreSelectedColor;
        public Color NonActiveColor;
        public Color PossibleBuildColor;
        public Color Lod2Adjustment;
        public Color BackgroundColor;
        public Color HoverColorAdjustment;

        [Header("Trains")]
        public Color LocomotiveColor;
        public Color PassangerCarColor;
        public Color CargoCarColor;

        [Header("Track speed")]
        [SerializeField] private Color DefaultSpeed0Color;
        [SerializeField] private Color DefaultSpeed1Color;
        [SerializeField] private Color DefaultSpeed2Color;
        [SerializeField] private Color DefaultSpeed3Color;
        /// <summary>
        /// The getter reads the preference on every access, but SpeedColors is a snapshot that only
        /// these setters and Awake refresh.
        /// </summary>
        public Color Speed0Color
        {
            get => GetOverrideOrDefaultColor(DefaultSpeed0Color, "Speed0Color");
            set
            {
                PlayerSettings.SetColorPreference("Speed0Color", value);
                CacheSpeedColors();
            }
        }
        public Color Speed1Color
        {
            get => GetOverrideOrDefaultColor(DefaultSpeed1Color, "Speed1Color");
            set
            {
                PlayerSettings.SetColorPreference("Speed1Color", value);
                CacheSpeedColors();
            }
        }
        public Color Speed2Color
        {
            get => GetOverrideOrDefaultColor(DefaultSpeed2Color, "Speed2Color");
            set
            {
                PlayerSettings.SetColorPreference("Speed2Color", value);
                CacheSpeedColors();
            }
        }
        public Color Speed3Color
        {
            get => GetOverrideOrDefaultColor(DefaultSpeed3Color, "Speed3Color");
            set
            {
                PlayerSettings.SetColorPreference("Speed3Color", value);
                CacheSpeedColors();
            }
        }
        /// <summary>
        /// Null until Awake runs. Slots 0 to 3 hold Speed0Color through Speed3Color in that order.
        /// </summary>
        public Color[] SpeedColors { get; private set; }

        [Header("Diamonds")]
        public Color DiamondsDefaultColor;
        public Color DiamondsHoverColor;

        [Header("UI")]
        public Color UiSecondaryColor;
        public Color UiHighlightColor;
        public Color UiDisabledColor;
        public Color UiTableColor;
        public Color UiTableAlternateColor;
        public Color UiTableHighlightColor;
        [Space]
        public Color UiRed;
        public Color UiOrange;
        public Color UiGreen;
        public Color UiLight;

        [Header("Timeline")]
        [SerializeField] private Color DefaultTimelineBlinkingColor;
        [SerializeField] private Color DefaultTimelineStoppingColor;
        [SerializeField] private Color DefaultTimelinePassingColor;
        [SerializeField] private Color DefaultTimelinePastColor;
        public Color TimelineBlinkingColor
        {
            get => GetOverrideOrDefaultColor(DefaultTimelineBlinkingColor, "TimelineBlinkingColor");
            // No cache depends on timeline colors, so storing the preference is enough; the
            // getters read it again on each access.
            set => PlayerSettings.SetColorPreference("TimelineBlinkingColor", value);
        }
        public Color TimelineStoppingColor
        {
            get => GetOverrideOrDefaultColor(DefaultTimelineStoppingColor, "TimelineStoppingColor");
            set => PlayerSettings.SetColorPreference("TimelineStoppingColor", value);
        }
        public Color TimelinePassingColor
        {
            get => GetOverrideOrDefaultColor(DefaultTimelinePassingColor, "TimelinePassingColor");
            set => PlayerSettings.SetColorPreference("TimelinePassingColor", value);
        }
        public Color TimelinePastColor
        {
            get => GetOverrideOrDefaultColor(DefaultTimelinePastColor, "TimelinePastColor");
            set => PlayerSettings.SetColorPreference("TimelinePastColor", value);
        }

        /// <summary>
        /// Looks up the preference stored under colorName and passes the inspector value as the
        /// fallback.
        /// </summary>
        private Color GetOverrideOrDefaultColor(Color defaultColor, string colorName)
        {
            return PlayerSettings.GetColorPreference(colorName, defaultColor);
        }

        [Header("Stations")]
        [SerializeField] private Color DefaultStationSignColor;
        /// <summary>
        /// Kept separate from StationColorPool so that writes made by SetStationColorPool do not
        /// change the fallbacks used by GetOverrideOrDefaultColorFromStationPool.
        /// </summary>
        private Color[] defaultStationColorPool;
        public Color[] StationColorPool;
        public bool[] StationColorRequireContrastMaterial;

        public Color StationSignColor
        {
            get => GetOverrideOrDefaultColor(DefaultStationSignColor, "StationSignColor2");
            set => PlayerSettings.SetColorPreference("StationSignColor2", value);
        }

        private void Awake()
        {
            // Color is a struct, so copying element by element gives an independent snapshot of
            // the inspector pool.
            defaultStationColorPool = new Color[StationColorPool.Length];
            for (int i = 0; i < StationColorPool.Length; i++)
            {
                defaultStationColorPool[i] = StationColorPool[i];
            }

            CacheSpeedColors();
        }

        private void CacheSpeedColors()
        {
            SpeedColors = new[] { Speed0Color, Speed1Color, Speed2Color, Speed3Color };
        }

        /// <summary>
        /// colorIndex must fall inside the pool length captured in Awake. The key embeds the index,
        /// so index 3 reads "StationSignPoolColor3".
        /// </summary>
        public Color GetOverrideOrDefaultColorFromStationPool(int colorIndex)
        {
            return PlayerSettings.GetColorPreference($"StationSignPoolColor{colorIndex}", defaultStationColorPool[colorIndex]);
        }

        public void SetStationColorPool(Color[] colors)
        {
            // The loop is bounded by the pool length of the Ctx.Deps.Colors instance, not by
            // colors.Length, so colors needs at least that many entries. Both the pool and the
            // preferences are written on that instance rather than on this one.
            for (int i = 0; i < Ctx.Deps.Colors.StationColorPool.Length; i++)
            {
                Ctx.Deps.Colors.StationColorPool[i] = colors[i];
                PlayerSettings.SetColorPreference($"StationSignPoolColor{i}", colors[i]);
            }
            // Fired once, after every slot is stored, so listeners see the complete new pool.
            Ctx.Deps.EventManager.TriggerStationColorChanged();
        }

        public static Color GetStationColor(Station station)
        {
            // With colored signs off, every station uses slot 0. With them on, the index wraps
            // around the pool length: index 7 in a 5-color pool gives slot 2.
            return Ctx.Deps.Colors.StationColorPool[(!Ctx.Deps.InterfaceController.ColoredStationSigns) ? 0 : (station.StationColorIndex % Ctx.Deps.Colors.StationColorPool.Length)];
        }

        public static bool GetStationColorRequireContrast(Station station)
        {
            // With colored signs off this reads slot 2, not 0. With them on, the index wraps
            // around the length of the contrast array itself.
            return Ctx.Deps.Colors.StationColorRequireContrastMaterial[(!Ctx.Deps.InterfaceController.ColoredStationSigns) ? 2 : (station.StationColorIndex % Ctx.Deps.Colors.StationColorRequireContrastMaterial.Length)];
        }
    }
}
