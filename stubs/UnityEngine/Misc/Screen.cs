// Stand-in for the Unity engine: Screen (a display with a few usual desktop modes), Resolution, FullScreenMode and Cursor (plain values).
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3,
    }

    public partial struct RefreshRate : IEquatable<RefreshRate>
    {
        public uint numerator;
        public uint denominator;

        public double value => denominator == 0 ? 0.0 : (double)numerator / denominator;

        public bool Equals(RefreshRate other) => numerator == other.numerator && denominator == other.denominator;
        public override bool Equals(object obj) => obj is RefreshRate r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(numerator, denominator);
        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }

    public partial struct Resolution : IEquatable<Resolution>
    {
        private int m_Width;
        private int m_Height;
        private RefreshRate m_RefreshRate;

        public int width { get => m_Width; set => m_Width = value; }
        public int height { get => m_Height; set => m_Height = value; }

        public int refreshRate
        {
            get => (int)Math.Round(m_RefreshRate.value);
            set => m_RefreshRate = new RefreshRate { numerator = (uint)value, denominator = 1 };
        }

        public bool Equals(Resolution other) => m_Width == other.m_Width && m_Height == other.m_Height && m_RefreshRate.Equals(other.m_RefreshRate);
        public override bool Equals(object obj) => obj is Resolution r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(m_Width, m_Height, m_RefreshRate);
        public override string ToString() => m_Width + " x " + m_Height + " @ " + m_RefreshRate.value.ToString(CultureInfo.InvariantCulture) + "Hz";
    }

    public sealed partial class Screen
    {
        private static int screenWidth = 1920;
        private static int screenHeight = 1080;
        private static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        /// <summary>
        /// A fixed list of five 60 Hz modes here; Unity lists the modes the display supports.
        /// </summary>
        private static Resolution[] available = { Mode(1280, 720), Mode(1366, 768), Mode(1600, 900), Mode(1920, 1080), Mode(2560, 1440) };
        private static Rect? safeAreaOverride;

        public static int width
        {
            get => screenWidth;
            set => screenWidth = value;
        }

        public static int height
        {
            get => screenHeight;
            set => screenHeight = value;
        }

        /// <summary>
        /// A fixed 96 in this stub; Unity reports the display's DPI, or 0 when it is unknown.
        /// </summary>
        public static float dpi { get; set; } = 96f;

        public static Resolution currentResolution
        {
            get => current;
            set => current = value;
        }

        public static Resolution[] resolutions
        {
            get => (Resolution[])available.Clone();
            set => available = value;
        }

        private static Resolution Mode(int width, int height) => new Resolution { width = width, height = height, refreshRate = 60 };

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        public static Rect safeArea
        {
            get => safeAreaOverride ?? new Rect(0f, 0f, screenWidth, screenHeight);
            set => safeAreaOverride = value;
        }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static int sleepTimeout { get; set; } = -2;

        public static float brightness { get; set; } = 1f;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // This stub only stores the values, while Unity resizes the window or display on a
            // later frame.
            screenWidth = width;
            screenHeight = height;
            fullScreenMode = fullscreenMode;
            if (fullscreenMode == FullScreenMode.ExclusiveFullScreen)
            {
                current.width = width;
                current.height = height;
            }
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2,
    }

    public partial class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }
}
