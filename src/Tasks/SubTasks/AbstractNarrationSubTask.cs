/*
 * Holds narration settings (a narration key, start/repeat/end flags, a localization key and the
 * pause between repeat narrations) in fields that back the SubTask overrides, so subclasses can
 * pass them through the constructor instead of overriding each property. The nested saved state
 * copies the same six values on save and writes them back in LoadBase, so subclasses persist them
 * without listing them again.
 */
using System;

namespace Game.Tasks.SubTasks
{
    public abstract class AbstractNarrationSubTask : SubTask
    {
        protected string narrationKey;
        protected bool hasNarrationStart;
        protected bool hasNarrationRepeat;
        protected bool hasNarrationEnd;
        protected string lsKey = null;
        private float timeBetweenRepeatNarrations;
        
        
        public override string NarrationKey => narrationKey;
        public override bool HasNarrationStart => hasNarrationStart;
        public override bool HasNarrationRepeat => hasNarrationRepeat;
        public override bool HasNarrationEnd => hasNarrationEnd;
        protected override string LsKey => lsKey;
        protected override float TimeBetweenRepeatNarrations => timeBetweenRepeatNarrations;

        /// <summary>
        /// All parameters are optional: with no arguments, narration is off at every stage, both
        /// keys are null and repeat spacing defaults to 5.
        /// </summary>
        protected AbstractNarrationSubTask(string narrationKey = null, bool hasNarrationStart = false, bool hasNarrationRepeat = false, bool hasNarrationEnd = false, string lsKey = null, float timeBetweenRepeatNarrations = 5f)
        {
            this.narrationKey = narrationKey;
            this.lsKey = lsKey;
            this.hasNarrationStart = hasNarrationStart;
            this.hasNarrationRepeat = hasNarrationRepeat;
            this.hasNarrationEnd = hasNarrationEnd;
            this.timeBetweenRepeatNarrations = timeBetweenRepeatNarrations;
        }
        
        [Serializable]
        public abstract new class SavedAbstractNarrationSubTaskState : SavedSubTaskState
        {
            protected string narrationKey;
            protected bool hasNarrationStart;
            protected bool hasNarrationRepeat;
            protected bool hasNarrationEnd;
            /// <summary>
            /// Readonly, so in code only the constructor sets it; LoadBase reads it back into the
            /// sub-task's lsKey.
            /// </summary>
            protected readonly string bjs;
            protected float timeBetweenRepeatNarrations;

            protected SavedAbstractNarrationSubTaskState() { }

            /// <summary>
            /// Field names differ from the sub-task's own; bjs holds lsKey.
            /// </summary>
            public SavedAbstractNarrationSubTaskState(AbstractNarrationSubTask item) : base(item)
            {
                narrationKey = item.narrationKey;
                bjs = item.lsKey;
                hasNarrationStart = item.hasNarrationStart;
                hasNarrationRepeat = item.hasNarrationRepeat;
                hasNarrationEnd = item.hasNarrationEnd;
                timeBetweenRepeatNarrations = item.timeBetweenRepeatNarrations;
            }

            /// <summary>
            /// Overloads the base LoadBase with a narrower parameter. It runs the base restore
            /// first, then overwrites the six narration fields on the freshly built item, so values
            /// a subclass constructor passed in are replaced by the saved ones.
            /// </summary>
            protected void LoadBase(AbstractNarrationSubTask item)
            {
                base.LoadBase(item);
                item.hasNarrationStart = hasNarrationStart;
                item.hasNarrationRepeat = hasNarrationRepeat;
                item.hasNarrationEnd = hasNarrationEnd;
                item.narrationKey = narrationKey;
                item.lsKey = bjs;
                item.timeBetweenRepeatNarrations = timeBetweenRepeatNarrations;
            }
        } 
    }
}
