namespace Game.Board
{
    /// <summary>
    /// Layout constants for board tiles.
    /// </summary>
    public static class TilesMetrics
    {
        public const float TileSize = 64f;
    }
}
