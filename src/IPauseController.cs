/*
 * Opens, toggles and closes the pause menu and handles its actions: save, load, exit, options,
 * restart and main menu.
 */
namespace Game
{
    public interface IPauseController
    {
        void TogglePauseMenu();
        void ShowPauseMenu();
        
        bool IsShown();
        
        void ClosePauseMenu(bool isSaveAndExit = false);
        
        void Exit();

        void SaveExit();

        void Save();
        void Load();
        
        void OptionsClicked();
        void Restart();
        void MainMenu();
    }
}
