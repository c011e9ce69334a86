/*
 * Enumerates six level list column identifiers, and Default is value zero.
 */
namespace Game.Hud.MainMenu{
    public enum LevelDefinitionColumns{
        Default, Name, Duration, Difficulty, Trains, Stations
    }
}
