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
        public double length { get; set; }

        public uint width { get; set; }

        public uint height { get; set; }

        public double frameRate { get; set; }

        public ulong frameCount { get; set; }

        public string originalPath { get; set; }
    }

    public sealed partial class VideoPlayer : Behaviour
    {
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private string m_Url;
        [SerializeField] private VideoSource m_Source;
        [SerializeField] private VideoRenderMode m_RenderMode = VideoRenderMode.CameraFarPlane;
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Looping;
        [SerializeField] private float m_PlaybackSpeed = 1f;
        private bool playing;
        private bool paused;

        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;

        public event EventHandler started;

        public event EventHandler loopPointReached;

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

        public string url
        {
            get => m_Url;
            set
            {
                m_Url = value;
                m_Source = VideoSource.Url;
                playing = paused = false;
            }
        }

        public VideoSource source
        {
            get => m_Source;
            set => m_Source = value;
        }

        public VideoRenderMode renderMode
        {
            get => m_RenderMode;
            set => m_RenderMode = value;
        }

        public RenderTexture targetTexture
        {
            get => m_TargetTexture;
            set => m_TargetTexture = value;
        }

        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
        }

        public bool isLooping
        {
            get => m_Looping;
            set => m_Looping = value;
        }

        public float playbackSpeed
        {
            get => m_PlaybackSpeed;
            set => m_PlaybackSpeed = value;
        }

        public bool isPrepared { get; private set; }

        public bool isPlaying => playing && !paused;

        public bool isPaused => paused;

        public double time { get; set; }

        public double length => m_Clip != null ? m_Clip.length : 0d;

        private bool HasSource => m_Source == VideoSource.VideoClip ? m_Clip != null : !string.IsNullOrEmpty(m_Url);

        public void Prepare()
        {
            if (HasSource && !isPrepared)
            {
                isPrepared = true;
                prepareCompleted?.Invoke(this);
            }
        }

        public void Play()
        {
            if (!HasSource)
            {
                return;
            }
            Prepare();
            bool wasPlaying = playing;
            playing = true;
            paused = false;
            if (!wasPlaying)
            {
                started?.Invoke(this);
            }
        }

        public void Pause() => paused = playing;

        public void Stop()
        {
            playing = paused = false;
            isPrepared = false;
            time = 0d;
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

        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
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

        public void Play(PlayableAsset asset)
        {
            m_PlayableAsset = asset;
            Play();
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
            if (end && playing && extrapolationMode != DirectorWrapMode.Hold)
            {
                Stop();
            }
        }

        public void Evaluate()
        {
        }

        public void RebuildGraph()
        {
        }
    }
}

namespace UnityEngine.U2D
{
    public partial class SpriteAtlas : Object
    {
        private readonly List<Sprite> sprites = new List<Sprite>();

        public int spriteCount => sprites.Count;

        public bool isVariant => false;

        public string tag { get; set; }

        public void Add(params Sprite[] sprites) => this.sprites.AddRange(sprites.Where(s => s != null));

        public Sprite GetSprite(string name)
        {
            Sprite found = sprites.FirstOrDefault(s => s.name == name);
            return found != null ? Object.Instantiate(found) : null;
        }

        public int GetSprites(Sprite[] sprites)
        {
            int n = Math.Min(sprites.Length, this.sprites.Count);
            for (int i = 0; i < n; i++)
            {
                sprites[i] = Object.Instantiate(this.sprites[i]);
            }
            return n;
        }

        public bool CanBindTo(Sprite sprite) => sprites.Contains(sprite);
    }
}
