namespace Game.Context
{
    /// <summary>
    /// Named caps for TimeController.TimeSpeedConstraint, the highest time multiplier allowed.
    /// </summary>
    public enum TimeControllerConstraints
    {
        /// <summary>
        /// Before a shift starts only the pause multiplier (0) is allowed, so every speed button
        /// stays disabled.
        /// </summary>
        PREPARATION_TO_SHIFT = 0
    }
}
