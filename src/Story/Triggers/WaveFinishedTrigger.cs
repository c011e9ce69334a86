/*
 * Turns every wave-finished event into a trigger firing whose payload pairs the wave ordinal with
 * a flag saying whether the wave failed. It checks neither HasBeenTriggered nor a timer.
 */
using System;
using static IEventManager;

namespace Game.Story.Triggers
{
    public class WaveFinishedTrigger : AbstractChapterTrigger<Tuple<int, bool>>
    {
        public WaveFinishedTrigger() : base(null)
        {
            Game.Context.Ctx.Deps.EventManager.OnWaveFinished += OnWaveFinished;
        }

        public override void Destroy()
        {
            Game.Context.Ctx.Deps.EventManager.OnWaveFinished -= OnWaveFinished;
        }

        private void OnWaveFinished(int waveOrdinal, bool wasFailed)
        {
            OnEventTriggered(new Tuple<int, bool>(waveOrdinal, wasFailed));
        }
    }
}
