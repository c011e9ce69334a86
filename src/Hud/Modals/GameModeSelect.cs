/*
 * Offers two game modes, and each choice closes the modal and starts a new game: timetable first
 * raises LevelCompleted for the current level and loads a tutorial with null settings, while
 * endless loads a main map with DefaultSettings.
 */
using Game.Level;

namespace Game.Hud.Modals
{
    public class GameModeSelect : AbstractModal
    {
        public void TimetableSelected()
        {
            Hide();
            Context.Ctx.Deps.EventManager.TriggerEvent(Context.Ctx.Deps.EventManager.LevelCompleted, Context.Ctx.Deps.LevelController.CurrentLevel);
            Context.Ctx.Deps.GameController.StartNewGame(Storage.Tutorial, "automaticRoutingTutorial", null);
        }
        
        public void EndlessSelected()
        {
            Hide();
            Context.Ctx.Deps.GameController.StartNewGame(Storage.Main, "prague", new DefaultSettings());
        }
    }
}
