// Stand-in for the Unity engine: VideoPlayer and VideoClip, SpriteAtlas (keep their state; play nothing), PlayableDirector (advances with the frame loop).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4
    }

    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public sealed partial class VideoClip : Object
    {
    }

    public sealed partial class VideoPlayer : Behaviour
    {
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private VideoSource m_Source;
        [SerializeField] private VideoRenderMode m_RenderMode = VideoRenderMode.CameraFarPlane;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_PlaybackSpeed = 1f;
        private bool playing;
        private bool paused;

        public VideoClip clip
        {
            get => m_Clip;
            set
            {
                m_Clip = value;
                m_Source = VideoSource.VideoClip;
                playing = paused = false;
            }
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2
    }

    public partial class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0d;

        internal virtual void StandInPass(PlayableDirector director, double from, double to, bool end)
        {
        }
    }

    public partial class PlayableDirector : Behaviour
    {
        private static readonly List<PlayableDirector> Playing = new List<PlayableDirector>();

        [SerializeField] private PlayableAsset m_PlayableAsset;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private DirectorWrapMode m_WrapMode = DirectorWrapMode.None;
        private bool playing;

        public event Action<PlayableDirector> played;

        public event Action<PlayableDirector> paused;

        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset
        {
            get => m_PlayableAsset;
            set => m_PlayableAsset = value;
        }

        public DirectorWrapMode extrapolationMode
        {
            get => m_WrapMode;
            set => m_WrapMode = value;
        }

        public PlayState state { get; private set; } = PlayState.Paused;

        public double time { get; set; }

        public double initialTime { get; set; }

        public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0d;

        public void Play()
        {
            playing = true;
            state = PlayState.Playing;
            if (!Playing.Contains(this))
            {
                Playing.Add(this);
            }
            played?.Invoke(this);
        }

        public void Pause()
        {
            if (!playing)
            {
                return;
            }
            state = PlayState.Paused;
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (playing && state == PlayState.Paused)
            {
                state = PlayState.Playing;
                played?.Invoke(this);
            }
        }

        public void Stop()
        {
            if (!playing)
            {
                return;
            }
            playing = false;
            Playing.Remove(this);
            state = PlayState.Paused;
            time = initialTime;
            stopped?.Invoke(this);
        }

        internal static void StandInUpdate(float deltaTime)
        {
            Playing.RemoveAll(d => !d);
            foreach (PlayableDirector director in Playing.ToList())
            {
                if (director.state == PlayState.Playing && director.isActiveAndEnabled)
                {
                    director.Advance(deltaTime);
                }
            }
        }

        internal static void StandInReset() => Playing.Clear();

        private void Advance(double deltaTime)
        {
            double from = time;
            bool end = from + deltaTime >= duration;
            time = end ? duration : from + deltaTime;
            m_PlayableAsset?.StandInPass(this, from, time, end);
            // Reaching the end stops the director for both None and Loop, so Loop never wraps back
            // to the start as it does in Unity. Hold keeps it in Playing at duration, so every
            // later frame passes from = to = duration with end true. With no asset, duration is 0
            // and the first frame ends playback at once.
            if (end && playing && extrapolationMode != DirectorWrapMode.Hold)
            {
                Stop();
            }
        }
    }
}

namespace UnityEngine.U2D
{
    public partial class SpriteAtlas : Object
    {
    }
}
