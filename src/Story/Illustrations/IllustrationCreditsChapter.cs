/*
 * A story chapter that runs the base chapter activation and then asks the illustration controller
 * to start the credits illustration. Its nested save state keeps no fields of its own and rebuilds
 * a new chapter on load.
 */
using Game.Context;

namespace Game.Story.Illustrations
{
    public class IllustrationCreditsChapter : IllustrationChapter
    {

        public override void OnActivate()
        {
            base.OnActivate();

            Ctx.Deps.IllustrationController.StartCreditsIllustration();
        }

        [System.Serializable]
        new public class SavedIllustrationCreditsChapter : IllustrationChapterSaveState
        {
            private SavedIllustrationCreditsChapter()
            {
            }

            public SavedIllustrationCreditsChapter(Chapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                // Nothing from the saved object is passed to the new chapter here; it comes back
                // in its default constructed state.
                return new IllustrationCreditsChapter();
            }
        }

        public override SavedChapterState GetSavedState()
        {
            return new SavedIllustrationCreditsChapter(this);
        }
    }
}
