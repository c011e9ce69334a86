/*
 * The three values that IControllers.CurrentMode can report.
 */
namespace Game.Context
{
    public enum GameMode
    {
        Play, Editor, Menu
    }
}
