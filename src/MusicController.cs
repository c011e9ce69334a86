/*
 * Plays background music through FMOD as a scene-persistent singleton, choosing tracks at random
 * from AvailableTracks with pauses between them. Update drives the cycle. While a track plays, it
 * waits for the track to end; StopPlaying then records it as lastTrack and the next check is
 * scheduled. While idle, it either replays lastTrack when looping or, after the scheduled time,
 * lets ChooseRandomTrack pick a track. Intensity can follow game calls through SetIntensity, or be
 * pinned by an override that lasts until it is cleared or the track stops.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Game.Context;
using UnityEngine;

namespace Game
{
    public class MusicController : MonoBehaviour, IMusicController
    {
        /// <summary>
        /// Singleton set in Awake; any later instance destroys itself.
        /// </summary>
        public static MusicController Instance;
        
        /// <summary>
        /// Seconds to wait before looking again when no track can be played.
        /// </summary>
        private const int PauseBetweenCheck = 10;
        public List<Music.MusicTrack> AvailableTracks;
        private Music.MusicTrack currentTrack;
        private Music.MusicTrack lastTrack;
        private bool playing;
        private bool intensityOverride;
        private float nextCheckForTrack;
        public bool DoNotStopOnClear { get; set; }
        private bool paused ;

        private FMOD.Studio.PARAMETER_ID reverbParameterID;

        public float Intensity => currentTrack != null ? currentTrack.Intensity : 0;

        /// <summary>
        /// Zero seconds unless the current level uses the Economy scoring model, then 480 seconds
        /// (eight minutes).
        /// </summary>
        public int PauseBetweenTracks => Ctx.Deps.LevelController?.CurrentLevel == null ||
                                         Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel !=
                                         Level.ScoringModel.Economy
            ? 0
            : 8 * 60;

        public bool LoopCurrentTrack { get; set; }

        protected void Awake() 
        {
            if (Instance == null) {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (Instance != this) {
                Destroy(gameObject);
                return;
            }
            
            FMOD.Studio.PARAMETER_DESCRIPTION parameterDescription;
            // The reverb parameter ID is looked up once here and reused by SetReverb.
            RuntimeManager.StudioSystem.getParameterDescriptionByName("reverb", out parameterDescription);
            reverbParameterID = parameterDescription.id;

            if (!PlayerSettings.HasStoryStarted()) {
                PlayByName("Recollection");
            }
        }

        private void Update()
        {
            // Nothing advances while the music is paused or before the context exists.
            if (Ctx.Deps == null || paused)
                return;

            // check whether a track stopped playing
            if (playing) {
                if (!currentTrack.IsPlaying()) {
                    StopPlaying();
                    // The next check falls between half the pause and the whole pause, for example
                    // 240 to 480 seconds in Economy levels and 0 outside them.
                    nextCheckForTrack = UnityEngine.Time.time +
                                        UnityEngine.Random.Range(PauseBetweenTracks / 2f, PauseBetweenTracks);
                }
            }
            else {  // check whether it's time to play a new track
                if (LoopCurrentTrack && lastTrack != null) {
                    PlayByName(lastTrack.TrackName);
                    return;
                }

                if (UnityEngine.Time.time > nextCheckForTrack)
                    ChooseRandomTrack();
            }
        }

        private void ChooseRandomTrack()
        {
            // A just-finished track is cleared and forgotten first, and this call returns; a new
            // track is picked on a later pass.
            if (lastTrack != null) {
                nextCheckForTrack = Random.Range(0, PauseBetweenTracks);
                lastTrack.Clear();
                lastTrack = null;
                return;
            }
            
            var chooseFrom = AvailableTracks
                .Where(track => track.CanBePlayed)
                .ToList();

            // With no playable track, the check is retried after PauseBetweenCheck seconds.
            if (chooseFrom.Count == 0) {
                nextCheckForTrack = UnityEngine.Time.time + PauseBetweenCheck;
                return;
            }

            var trackIndex = UnityEngine.Random.Range(0, chooseFrom.Count);
            Play(trackIndex);
        }

        public string GetRandomTrackName()
        {
            return AvailableTracks[UnityEngine.Random.Range(0, AvailableTracks.Count)].TrackName;
        }

        public void PlayByName(string trackName, float trackLevel = 0)
        {
            // An unknown name falls back to the first track. Because trackLevel always has a value
            // here, a request for the track already playing only changes its intensity.
            var idx = AvailableTracks.FirstOrDefault(track => track.TrackName.Equals(trackName));
            Play(idx == null ? 0 : AvailableTracks.IndexOf(idx), trackLevel);
        }

        private void Play(int trackIndex, float? trackLevel = null)
        {
            // Out-of-range indexes are ignored.
            if (trackIndex >= AvailableTracks.Count)
                return;

            var track = AvailableTracks[trackIndex];

            // Switching tracks stops the current one fully and moves it to lastTrack before the
            // new one starts.
            if (playing) {
                if (currentTrack.Equals(track) && trackLevel.HasValue) {
                    currentTrack.Intensity = trackLevel.Value;
                    return;
                }
                else {
                    currentTrack.StopAll();
                    StopPlaying();
                }
            }

            SetPlaying(track);
            if (trackLevel.HasValue) {
                track.Play(trackLevel.Value);
            }
            else {
                track.Play(0);
            }
        }

        private void SetPlaying(Music.MusicTrack musicTrack)
        {
            playing = true;
            currentTrack = musicTrack;
        }

        private void StopPlaying()
        {
            Debug.Log($"Stopping the music track: {currentTrack.TrackName}");
            lastTrack = currentTrack;
            currentTrack = null;
            intensityOverride = false;
            playing = false;
        }

        private void OnDestroy()
        {
            Clear();
        }

        public void Clear()
        {
            // Only resets reverb to 0 and leaves playback untouched; it also runs from OnDestroy.
            SetReverb(0);
        }

        public void PauseMusic()
        {
            if (currentTrack == null)
                return;

            paused = true;
            currentTrack.Pause();
        }
        
        public void ResumeMusic()
        {
            if (currentTrack == null)
                return;

            paused = false;
            currentTrack.Resume();
        }

        public void SetIntensity(float intensity)
        {
            // Ignored while nothing plays or an override is pinned. IncreaseIntensity and
            // DecreaseIntensity step by 1 through here, so they obey the same rule.
            if (!playing || intensityOverride)
                return;

            currentTrack.Intensity = intensity;
        }

        public void SetReverb(float reverb)
        {
            RuntimeManager.StudioSystem.setParameterByID(reverbParameterID, reverb);
        }

        public void IncreaseIntensity()
        {
            if (currentTrack == null)
                return;

            SetIntensity(currentTrack.Intensity + 1);
        }

        public void DecreaseIntensity()
        {
            if (currentTrack == null)
                return;

            SetIntensity(currentTrack.Intensity - 1);
        }

        public void SetIntensityOverride(float intensity)
        {
            if (!playing)
                return;

            intensityOverride = true;
            currentTrack.Intensity = intensity;
        }

        public void ClearIntensityOverride()
        {
            intensityOverride = false;
        }
    }
}
