/*
 * Minimal mobile main menu. It shows the welcome modal to returning players who still need the
 * intro. Play Now starts the Timetable level named Daytona with DefaultEndlessSettings, and Exit
 * quits the application.
 */
using Game.Controller;
using Game.Hud.Modals;
using Game.Level;
using UIElements;
using UnityEngine;

namespace Game.Hud.MainMenu
{
    public class MobileMainMenu : AbstractUiView
    {
        public MultiTargetButton PlayNowButton;
        public MultiTargetButton ExitButton;
        public StorageController StorageController;

        private void Start()
        {
            if (!PlayerSettings.IsFirstTimePlayer() && PlayerSettings.ShouldShowIntroText())
            {
                ModalDialogUiController.CreateCustom<MainWelcome>()?.Show();
            }
        }

        public void PlayNowClicked()
        {
            PlayNowButton.Highlight();
            // Reads the Timetable levels from the referenced storage controller and passes on the
            // first one whose Name equals "Daytona".
            var missions = StorageController.GetLevelDefinitions(LevelCategory.Timetable);
            SceneController.Get().StartNewGame(missions.Find(levelDefinition => levelDefinition.Name.Equals("Daytona")), new DefaultEndlessSettings());
        }

        public void ExitClicked()
        {
            Application.Quit();
        }
    }
}
