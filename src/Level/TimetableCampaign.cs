/*
 * Level whose script, when started, logs and registers a WakefieldChapter with the story
 * controller, which then carries the campaign.
 */
using Game.Context;
using Game.Story.Tutorial;

namespace Game.Level
{
    public class TimetableCampaign : Level
    {
        public TimetableCampaign()
        {
            this.LevelScript = new TimetableCampaignScript();
        }

        public class TimetableCampaignScript : LevelScript
        {
            protected override void Start()
            {
                UnityEngine.Debug.Log("Starting the timetable campaign");

                Ctx.Deps.StoryController.RegisterChapter(new WakefieldChapter());
            }
        }
    }
}
