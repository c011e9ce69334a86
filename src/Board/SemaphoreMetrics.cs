/*
 * Shared float constants for semaphore elevation and for glow X offsets of the manual and
 * automatic kinds.
 */
namespace Game.Board
{
    public static class SemaphoreMetrics
    {
        public const float SemaphoreElevation = 0.15f;
        public const float GlowOffsetXManual = 22.4f;
        public const float GlowOffsetXAuto = 24.6f;
    }
}
