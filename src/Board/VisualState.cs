namespace Game.Board
{
    /// <summary>
    /// Display states of a board element.
    /// </summary>
    public enum VisualState
    {
        Normal,
        Selected,
        PossibleRouteDestination,
        PossibleToBuy,
        /// <summary>
        /// Signals when station is clicked through speed when manual routing is enabled
        /// </summary>
        BySpeed,
        // Hover targets for the next action
        HighlightedForSelection,
        /// <summary>
        /// The Highlighted states are hover previews of the states above them.
        /// </summary>
        HighlightedBySpeed,
        HighlightedForRouteDestination,
        HighlightedForRouteThrough,
        HighlightedForBuy,
        Hidden,
        HighlightedForRouteConstruction,
        HighlightedForRouteRemoval,
        ConstructionLocked,
        RemovalLocked,
        HighlightedForRouteOrigin,
        DerailmentLocked,
        HighlightedForWaiting,
        HighlightedForSignal,
        HighlightedForStop,
        HighlightedForHelp,
        SelectedForSignal,
        HighlightedForPoints,
        AllowedBySpeed,
        DisallowedBySpeed
    }
}
