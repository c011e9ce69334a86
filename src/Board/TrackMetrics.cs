/*
 * Shared float constants for track width, plain and scaled track line widths, and label offsets
 * for platforms and auto blocks.
 */
namespace Game.Board
{
    public static class TrackMetrics
    {
        public const float TrackWidth = 8f;
        public const float TrackLineWidth = 26f;
        public const float TrackLineWidthScaled = 35f;
        public const float PlatformTextOffset = 20f;
        public const float AutoBlockTextOffset = 36f;
    }
}
