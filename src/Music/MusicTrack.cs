/*
 * Wraps one FMOD Studio music event as a Unity component whose playback is driven by an intensity
 * level from 0 to MaxLevel. Play creates a fresh event instance and sets the shared
 * music_intensity parameter, PlayAgain picks the next level from the last one, and Update polls
 * FMOD each frame to notice when the event ends. The stopped flag is shared by Update, Pause,
 * Resume and StopAll, and stoppedAt records when the track last ended on its own.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using Random = UnityEngine.Random;

namespace Game.Music
{
    public class MusicTrack : MonoBehaviour
    {
        public const int MaxLevel = 5;

        public EventReference FmodTrackDefinition;
        public EventInstance FmodTrack;

        public string TrackName;

        private float intensity;
        private float lastIntensity;
        private bool stopped;
        private float stoppedAt;
        private int timesPlayed;

        private PARAMETER_ID intensityParamID;
        private PLAYBACK_STATE playbackState;

        /// <summary>
        /// stoppedAt is set when FMOD reports the track stopped, so the track becomes playable
        /// again from the next frame.
        /// </summary>
        public bool CanBePlayed => UnityEngine.Time.time > stoppedAt;

        public float Intensity
        {
            get => intensity;
            set
            {
                // Clamps into 0..MaxLevel before reaching FMOD, so 7 becomes 5 and -1 becomes 0;
                // the parameter is set on the studio system, not on FmodTrack.
                if (value > MaxLevel)
                {
                    value = MaxLevel;
                }

                if (value < 0)
                {
                    value = 0;
                }

                FMODUnity.RuntimeManager.StudioSystem.setParameterByID(intensityParamID, value);

                intensity = value;
            }
        }

        private void Awake()
        {
            // Awake looks up the parameter ID once; the Intensity setter depends on it being
            // resolved first.
            FMODUnity.RuntimeManager.StudioSystem.getParameterDescriptionByName("music_intensity", out PARAMETER_DESCRIPTION parameterDescription);
            intensityParamID = parameterDescription.id;
        }

        private void Update()
        {
            // Skipped while paused or stopped, and before Play has created a valid instance.
            if (stopped || !FmodTrack.isValid())
            {
                return;
            }

            FmodTrack.getPlaybackState(out playbackState);
            if (playbackState == PLAYBACK_STATE.STOPPED)
            {
                // On a natural end this releases the instance and starts the CanBePlayed timer.
                StopAll();
                stoppedAt = UnityEngine.Time.time;
            }
        }

        public void StopAll()
        {
            FmodTrack.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            FmodTrack.release();
            stopped = true;
            Intensity = 0;
        }

        public bool IsPlaying()
        {
            return !stopped;
        }

        public void Pause()
        {
            stopped = true;
            FmodTrack.setPaused(true);
        }

        public void Resume()
        {
            stopped = false;
            FmodTrack.setPaused(false);
        }

        public void Play(float level)
        {
            Debug.Log("Playing track " + TrackName + ", level: " + level);

            FmodTrack = FMODUnity.RuntimeManager.CreateInstance(FmodTrackDefinition);
            FmodTrack.setProperty(EVENT_PROPERTY.SCHEDULE_DELAY, 5000);
            FmodTrack.start();
            // lastIntensity keeps the requested level unclamped, so after a last level of 5,
            // PlayAgain(true) stores 6 here while Intensity stays 5.
            lastIntensity = level;
            timesPlayed++;

            Intensity = level;
            stopped = false;
        }

        private float GetLevelByRandom(float minLevel, float maxLevel)
        {
            return Random.Range(minLevel, maxLevel > MaxLevel ? MaxLevel : maxLevel);
        }

        public void PlayAgain(bool nextLevel = false)
        {
            float level;

            if (nextLevel)
            {
                level = lastIntensity + 1;
            }
            else
            {
                // A random float between one above the last level and MaxLevel; after level 1 it
                // falls in 2..5.
                level = GetLevelByRandom(lastIntensity + 1, MaxLevel);
            }

            Play(level);
        }

        public void Clear()
        {
            StopAll();
            lastIntensity = 0;
            timesPlayed = 0;
        }

        /// <summary>
        /// Equal only when base equality holds and the track names match; the object overload first
        /// rejects null and any other runtime type.
        /// </summary>
        protected bool Equals(MusicTrack other)
        {
            return base.Equals(other) && TrackName == other.TrackName;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((MusicTrack)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply wrap on overflow instead of throwing.
            unchecked
            {
                return (base.GetHashCode() * 397) ^ (TrackName != null ? TrackName.GetHashCode() : 0);
            }
        }

        public static bool operator ==(MusicTrack left, MusicTrack right)
        {
            // Static object.Equals handles null operands before calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(MusicTrack left, MusicTrack right)
        {
            return !Equals(left, right);
        }
    }
}
