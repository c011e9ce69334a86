/*
 * Controls music playback. It covers looping, whether music stops on clear, pause and resume, and
 * playing a named or random track. Intensity can be set directly, stepped up or down, or
 * overridden until the override is cleared.
 */
namespace Game
{
    public interface IMusicController
    {
        bool LoopCurrentTrack { get; set; }
        bool DoNotStopOnClear { get; set; }

        float Intensity { get; }
        
        int PauseBetweenTracks { get; }
        
        void PauseMusic();
        void ResumeMusic();

        string GetRandomTrackName();
        void PlayByName(string trackName, float trackLevel = 0.0f);
        
        void SetIntensity(float intensity); //Value from 0 to 5. 5=max intensity.
        void SetReverb(float reverb); //Value from 0 to 1. 1=max reverb.
        
        void SetIntensityOverride(float intensity);
        void ClearIntensityOverride();
        void IncreaseIntensity();
        void DecreaseIntensity();
        
        void Clear();
    }
}
