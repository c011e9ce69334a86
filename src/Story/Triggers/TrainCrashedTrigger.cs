/*
 * When a train crashes and the trigger has not yet fired, it skips the active story chapter if
 * there is one, clears the task list, and then fires with no payload. The names of the crashed
 * trains are not used.
 */
using Game.Context;
using static IEventManager;

namespace Game.Story.Triggers
{
    public class TrainCrashedTrigger : AbstractChapterTrigger<object>
    {
        public TrainCrashedTrigger() : base(null)
        {
            Ctx.Deps.EventManager.TrainCrashed += OnTrainCrashed;
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.TrainCrashed -= OnTrainCrashed;
        }

        private void OnTrainCrashed(string firstTrainName, string secondTrainName)
        {
            if (HasBeenTriggered())
                return;

            if (Ctx.Deps.StoryController.ActiveChapter != null)
            {
                //Skip the story chapter if a train crashed, because the tutorial is skippable in such a case
                Ctx.Deps.StoryController.SkipActiveChapter();
                // The task list is cleared only when a chapter was skipped. With no active
                // chapter, the trigger still fires.
                Ctx.Deps.GameControllers.TasksController.Clear();
            }
            
            OnEventTriggered();
        }
    }
}
