// Stand-in for the Timeline package: a fixed-length timeline whose marker track emits signals to the signal receivers on its director's object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class SignalAsset : ScriptableObject
    {
    }

    public abstract class Marker : ScriptableObject
    {
        public double time { get; set; }
    }

    public class SignalEmitter : Marker
    {
        public SignalAsset asset { get; set; }
    }

    public class MarkerTrack : ScriptableObject
    {
        private readonly List<Marker> markers = new List<Marker>();

        public T CreateMarker<T>(double time) where T : Marker
        {
            T marker = CreateInstance<T>();
            marker.time = time;
            markers.Add(marker);
            return marker;
        }

        public IEnumerable<Marker> GetMarkers() => markers;
    }

    public class TimelineAsset : PlayableAsset
    {
        public double fixedDuration { get; set; }

        /// <summary>
        /// The duration is always fixedDuration here. Timeline uses a fixed length only in its
        /// fixed-length duration mode and otherwise derives the duration from the clips.
        /// </summary>
        public override double duration => fixedDuration;

        public MarkerTrack markerTrack { get; private set; }

        public void CreateMarkerTrack()
        {
            if (markerTrack == null)
            {
                markerTrack = CreateInstance<MarkerTrack>();
            }
        }

        internal override void StandInPass(PlayableDirector director, double from, double to, bool end)
        {
            var passed = markerTrack?.GetMarkers().OfType<SignalEmitter>()
                .Where(m => m.time >= from && (m.time < to || (end && to > from && m.time <= to)))
                .OrderBy(m => m.time).ToList();
            foreach (SignalEmitter signal in passed ?? new List<SignalEmitter>())
            {
                foreach (SignalReceiver receiver in director.GetComponents<SignalReceiver>())
                {
                    receiver.GetReaction(signal.asset)?.Invoke();
                }
                if (director.state != PlayState.Playing)
                {
                    return;
                }
            }
        }
    }

    public class SignalReceiver : MonoBehaviour
    {
        private readonly Dictionary<SignalAsset, UnityEvent> reactions = new Dictionary<SignalAsset, UnityEvent>();

        public void AddReaction(SignalAsset asset, UnityEvent reaction)
        {
            if (asset == null)
            {
                throw new ArgumentNullException(nameof(asset));
            }
            reactions.Add(asset, reaction);
        }

        public UnityEvent GetReaction(SignalAsset key) => key != null && reactions.TryGetValue(key, out UnityEvent reaction) ? reaction : null;
    }
}
