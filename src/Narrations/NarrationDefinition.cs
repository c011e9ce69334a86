/*
 * Describes one narration request for the controller: a voiceover ID plus options set through
 * chained methods that mutate and return the same instance. Delay defaults to zero and
 * TimeSpeedConstraint to null, which the controller treats as no limit.
 */
namespace Game.Narrations
{
    public class NarrationDefinition
    {
        public string VoiceoverId { get; }
        public bool PlayImmediately { get; private set; }
        public float Delay { get; private set; }
        public int? TimeSpeedConstraint { get; private set; }

        public NarrationDefinition(string voiceoverId, bool playImmediately = false)
        {
            VoiceoverId = voiceoverId;
            PlayImmediately = playImmediately;
        }

        public NarrationDefinition Immediately()
        {
            PlayImmediately = true;
            return this;
        }

        public NarrationDefinition WithDelay(float delay)
        {
            Delay = delay;
            return this;
        }

        public NarrationDefinition WithTimeSpeedConstraint(int timeSpeedConstraint)
        {
            TimeSpeedConstraint = timeSpeedConstraint;
            return this;
        }
    }
}
