using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using Game.Story.Tutorial;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CampaignTests : GameTest
    {
        [Fact]
        public void TheTutorialStartsTheCampaignOnItsMap()
        {
            Boot();
            Object.FindObjectOfType<MainMenu>(true).StartTutorial();
            WaitForGame();
            EngineLoop.Run(30);

            Assert.IsType<Campaign.CampaignScript>(Ctx.Deps.LevelController.CurrentLevel.LevelScript);
            Assert.NotNull(Ctx.Deps.StoryController.GetChapter<RegisterEventBasedChaptersChapter>());
            Assert.IsType<IntroductionChapter>(Ctx.Deps.StoryController.ActiveChapter);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
