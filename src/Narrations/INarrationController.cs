/*
 * Declares narration playback. Play returns a Narration that can later be passed to IsPlaying,
 * PlayIfSilence returns nothing, and several Stop and Clear calls end playback, one of them keyed
 * by a string.
 */
namespace Game.Narrations
{
   public interface INarrationController
   {
      public Narration Play(NarrationDefinition narrationDefinition);
      public void PlayIfSilence(NarrationDefinition narrationDefinition);
      bool IsPlaying(Narration narration);
      public string SubtitlesForPlayingNow { get; }
      public void Clear();
      public void StopPlaying();
      public void StopPlayingAsync(string key);
      public Narration GetNarrationByUuid(string uuid);
      public void StopAllSounds();
   }
}
