/*
 * Enumerates six leaderboard column identifiers, and unlike the other column enums, Position
 * rather than Default is value zero.
 */
namespace Game.Hud.Score{
    public enum LeaderboardColumns{
        Position, Player, WaveTime, TotalTime, Score, Seed,
    }
}
